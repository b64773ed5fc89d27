/*
 * Drives one ball-shaped player on the client. It eases its transform toward targets set by
 * SetPosition, turns and rolls the mesh from the movement between frames, and re-scales the body,
 * the trail and, for the local player, the camera distance after each radius change. It reacts to
 * its PlayerData events: a landing can spawn a ground burst, and reaching the mass threshold stops
 * acceleration. For the local player it sends acceleration control packets and updates the HUD
 * mass. For remote players it owns a pooled nickname label, taken in OnPoolSpawn and released in
 * OnPoolRecycle. Buffs are swapped one IBuffEffect at a time.
 */
using DG.Tweening;
using Game.Buffs;
using Game.Components;
using Game.Entity;
using Game.Managers;
using Game.Match;
using Game.Network.RuntimeData;
using Game.Network.SerializableData;
using Game.Vfx;
using Garmerel.Network;
using Garmerel.Utils;
using System;
using UnityEngine;
using Utils.Delegates.Shared;
using Utils.Optimizations;

namespace Game.Actors
{
	public class Player : MonoBehaviour
	{
		public Transform ball;
		/// <summary>
		/// Holds radius, mass, ground state and whether this is the local player; its events are
		/// wired in Awake.
		/// </summary>
		public PlayerData data = new PlayerData();
		public GameObject body;
		public LocalReflection localReflection;
		public GestureController GestureController { get; set; }

		[HideInInspector] public float turnMagnitude;
		[HideInInspector] public bool isTilt;

		/// <see cref="_syncEndPos"/>
		public Vector3 SyncEndPos
		{
			get { return _syncEndPos; }
		}

		#region Movement params

		public float containerRotationSpeed = 10f;
		public float maxTilt = 20f;
		public float tiltSpeed = 0.25f;

		#endregion

		#region UI

		[Header("UI")]

		#endregion

		#region Visual

		[Header("Visual")]

		public MeshRenderer bodyRenderer;
		public TrailRenderer trailMiddle;

		private const string MASS_FORMAT = "0.00";

		[HideInInspector] public UINicknameItem uiNicknameItem;
		public MagnetBeamFx magnetBeamFx;

		#endregion

		#region Buffs

		[Header("Buffs")]

		[SerializeField] private ShieldEffect _shieldBuff;
		[SerializeField] private SpikesEffect _spikesBuff;
		[SerializeField] private MagnetEffect _magnetBuff;
		[SerializeField] private MassEffect _massBuff;
		[SerializeField] private StealthEffect _stealthBuff;

		/// <summary>
		/// Buff lengths come from remote control data, read once in the constructor, so each
		/// instance keeps the values present when it was created.
		/// </summary>
		public readonly float BUFF_SPIKES_DURATION;
		public readonly float BUFF_STEALTH_DURATION;
		public readonly float BUFF_MAGNET_DURATION;
		public readonly float BUFF_SHIELD_DURATION;
		#endregion

		/// <summary>
		/// The single active effect; ApplyBuff unapplies it before applying a new non-None buff.
		/// </summary>
		private IBuffEffect<Player> _lastEffect;
		private Vector3 _prevPosition;
		private Vector3 _direction;
		private GPControl _gpControl;
		private NetPacket _cachedControlGP;
		private SphereCollider _ballCollider;
		private Transform _cachedTransform;
		private EBuff _currentBuff = EBuff.None;
		private Color _bodyColor;
		private float _prevVelocity;
		private float _distancePerScale;
		/// <summary>
		/// Highest y reached while airborne, compared on landing with the last recorded height to
		/// decide on the ground burst.
		/// </summary>
		private float _jumpY = 0;
		private float _targetYAngle;
		private float _lastGroundHeight;

		// variables for deviation.
		private Vector3 _syncEndPos = Vector3.zero;
		private Vector3 _delta = Vector3.zero;
		private Vector3 _vectorZero = Vector3.zero;

		private const float GROUND_FX_BOUND = 1f;
		private const float SERVER_FPS = 20f;
		/// <summary>
		/// Fraction of the remaining gap to the sync target that Update closes each frame.
		/// </summary>
		private const float NICE_LERP = 1f / 3f;

		/// <summary>
		/// Latest target set by SetPosition; until the first call it is default, so the target is
		/// the world origin.
		/// </summary>
		private State _nextState;

		public EBuff CurrentBuff
		{
			get { return _currentBuff; }
		}

		public Player() {
			BUFF_SPIKES_DURATION = RemoteMutableData.controlData.response.control.client.boostDurations.rock;
			BUFF_STEALTH_DURATION = RemoteMutableData.controlData.response.control.client.boostDurations.stealth;
			BUFF_MAGNET_DURATION = RemoteMutableData.controlData.response.control.client.boostDurations.magnet;
			BUFF_SHIELD_DURATION = RemoteMutableData.controlData.response.control.client.boostDurations.shield;
		}

		public Vector3 Direction
		{
			get { return _direction; }
		}

		public float TargetYAngle
		{
			get { return _targetYAngle; }
			set {
				_targetYAngle = value;
				// Setting the angle also turns the level's additional camera object to the same
				// yaw, keeping the two in step.
				FastSingleton<GMatch>.Instance.levelController.additionalCamGo.rotation = Quaternion.Euler(0f, _targetYAngle, 0f);
			}
		}

		#region MonoBehaviour

		private void Awake() {
			_cachedTransform = GetComponent<Transform>();
			// These subscriptions are paired with removals in OnDestroy, so the data object holds
			// no handler to a destroyed player.
			data.OnGroundPropertyChanged += OnGroundPropertyChanged;
			data.OnMassThresholdReached += OnMassThresholdReached;
		}

		private void Start() {
			_gpControl = new GPControl();
			_cachedControlGP = NetPool.Instance.CreatePacket();
			_prevPosition = _cachedTransform.position;
			_ballCollider = ball.GetComponent<SphereCollider>();
			_syncEndPos = _cachedTransform.position;
		}

		private void Update() {
			// Rotation runs before the lerp, so it measures the movement made in the previous
			// frame.
			UpdateRotation();
			// Each frame closes one third of the gap, whatever the frame time; e.g. 9 units away
			// becomes 6, then 4.
			_cachedTransform.position = Vector3.Lerp(_cachedTransform.position, _nextState.syncPos, NICE_LERP);
			UpdateNicknameColor();

			if (!data.IsGround)
			{
				if (_cachedTransform.position.y > _jumpY)
				{
					_jumpY = _cachedTransform.position.y;
				}
			}

			// Recorded every frame, so on landing it holds the height from the frame before the
			// ground event.
			_lastGroundHeight = _cachedTransform.position.y;
		}

		private void OnDestroy() {
			data.OnGroundPropertyChanged -= OnGroundPropertyChanged;
			data.OnMassThresholdReached -= OnMassThresholdReached;
		}

		#endregion

		#region Event handlers

		private void OnGroundPropertyChanged(bool flag) {
			// flag true means grounded; the burst needs a peak more than GROUND_FX_BOUND above the
			// last height, e.g. peak 3.5 over 2 passes.
			if (flag && _jumpY - _lastGroundHeight > GROUND_FX_BOUND)
			{
				// The peak is reset on every landing, shown or hidden.
				_jumpY = 0;
				// A stealthed remote player shows no burst, but the local player always sees its
				// own.
				if (CurrentBuff != EBuff.Stealth || data.isLocal)
				{
					// Scale doubles as radius, so subtracting localScale.y puts the effect at the
					// bottom of the ball.
					var pos = new Vector3(transform.position.x, transform.position.y - transform.localScale.y, transform.position.z);
					var tileGo = ObjectPool.Spawn(FastSingleton<GMatch>.Instance.levelController.groundBoomFx, pos, Quaternion.Euler(-90f, 0f, 0f));
					var tile = tileGo.GetComponent<GroundBoomFx>();
					tile.SetColor(_bodyColor);
					tile.Play(transform.localScale.x);

					if (data.isLocal)
					{
						Singleton<AudioManager>.Instance.PlaySfx("clash_floor", false, null, 0.75f);
					}
				}
			}
		}

		private void OnMassThresholdReached() {
			StopAcceleration();
		}

		#endregion

		#region Misc

		public void SetPosition(Vector3 pos, bool isUpdatePrevPos = false) {
			// isUpdatePrevPos is not read; every call replaces the target position.
			_syncEndPos = pos;
			_nextState = new State() {
				syncPos = pos,
				timestamp = Time.time,
			};
		}

		public void SetRadius(float val) {
			if (Math.Abs(_distancePerScale) < 0.001f) {
				// Captured only on the first call, while it is near zero, as camera distance per
				// unit of scale; e.g. distance 12 at scale 2 stores 6.
				_distancePerScale = FastSingleton<GMatch>.Instance.levelController.camController.distance / val; //init on first set scale
			}
			data.radius = val;
			// Camera and trail update only when the 0.2 s scale tween completes.
			_cachedTransform.DOScale(val, .2f).SetEase(Ease.Linear)
				.OnComplete(OnSetRadiusComplete); // 한 프레임으로 크기가 변하면 서버와 클라이언트의 질량 계산 불일치
		}

		public void SetMass(float val) {
			data.Mass = val;
			if (data.isLocal) {
				// Shown as rounded hundredths: mass 0.537 becomes 53.7, displayed as "54".
				FastSingleton<GMatch>.Instance.levelController.uiGameController.SetHudMass(Mathf.RoundToInt(data.Mass * 100).ToString());
			}
		}

		/// <summary>
		/// Target position from the latest SetPosition and the Time.time at which it was set.
		/// </summary>
		private struct State {
			public Vector3 syncPos;
			public float timestamp;
		}
		private void OnSetRadiusComplete() {
			if (data.isLocal) {
				UpdateLocalCamera();
			}
			UpdateTrail();
		}

		/// <summary>
		/// 트레일은 스케일에 비례하게 표현함.
		/// </summary>
		public void UpdateTrail() {
			// Above scale 1.4 the trail is hidden; on the frame it is turned off, the return
			// leaves the widths unchanged.
			if (_cachedTransform.localScale.x > 1.4f) {
				if (trailMiddle.enabled) {
					trailMiddle.enabled = false;
					return;
				}
			} else {
				// Re-enabled only when not stealthed, so the trail stays hidden while stealth is
				// active.
				if (!trailMiddle.enabled && CurrentBuff != EBuff.Stealth) {
					trailMiddle.enabled = true;
				}
			}

			// Width follows scale: scale 0.6 gives start width 1.2 and end width 1.1.
			trailMiddle.startWidth = _cachedTransform.localScale.x * 2f;
			trailMiddle.endWidth = trailMiddle.startWidth - 0.1f;
		}

		/// <summary>
		/// 카메라 거리 조정함.
		/// </summary>
		private void UpdateLocalCamera() {
			// The multiplier steps with scale; e.g. scale 1.8 picks 3, so the target is 5.4 plus
			// the remote orbit distance, tweened over 0.4 s.
			var camTarget = 1f;
			if (_cachedTransform.localScale.x > 0.7f) camTarget = 2f;
			if (_cachedTransform.localScale.x > 1.5f) camTarget = 3f;
			if (_cachedTransform.localScale.x > 2f) camTarget = 4f;

			DOTween.To(() => FastSingleton<GMatch>.Instance.levelController.camController.distance,
				x => FastSingleton<GMatch>.Instance.levelController.camController.distance = x,
				_cachedTransform.localScale.x * camTarget + RemoteMutableData.controlData.response.control.client.orbitCamDistance, 0.4f).SetEase(Ease.Linear);
		}

		public void UpdateNicknameColor() {
			if (data.isLocal) {
				return;
			}
			// Green when the local player outweighs this one, red otherwise, including equal mass;
			// needs the label set in OnPoolSpawn.
			uiNicknameItem.SetColor(FastSingleton<GMatch>.Instance.levelController.LocalPlayer.data.Mass > data.Mass ? Color.green : Color.red);
		}

		public void PlayRimAnimation() {
			Sequence seq = DOTween.Sequence();
			// Intensity rises to 3 while fresnel goes to 2 from 0 s. Intensity falls back to 0
			// from 0.04 s, and fresnel goes to 5 at 0.2 s, so the sequence ends at 0.24 s.
			seq.Append(bodyRenderer.material.DOFloat(3f, "_RimIntensity", 0.04f));
			seq.Insert(0f, bodyRenderer.material.DOFloat(2, "_RimFresnel", 0.04f));
			seq.Append(bodyRenderer.material.DOFloat(0, "_RimIntensity", 0.04f));
			seq.Insert(0.2f, bodyRenderer.material.DOFloat(5, "_RimFresnel", 0.04f));
			seq.Play();
		}

		public void SetVisibilityParams(PlayerVisibilityController visibilityController, Canvas nicknameCanvas) {
			visibilityController.Initialize(this, nicknameCanvas, uiNicknameItem.GetComponent<RectTransform>());
		}

		public void UpdateRotation(bool emulateTilt = false) {
			var currentPosition = _cachedTransform.position;
			// Direction and ball spin come from the position change since the last call, not from
			// physics.
			var delta = currentPosition - _prevPosition;
			var currentGeometricVelocity = delta.magnitude / Time.deltaTime;
			if (delta != Vector3.zero) {
				var magnitude = delta.magnitude;
				_direction = delta / magnitude;

				#region Smooth Rotation

				var targetRotation = Quaternion.LookRotation(_direction);
				_cachedTransform.rotation = Quaternion.Lerp(_cachedTransform.rotation, targetRotation, Time.deltaTime * containerRotationSpeed);

				#endregion

				#region Ball Rotation

				var ballScale = transform.localScale.x;
				// Rolling without slipping: the angle in radians is distance over radius, with
				// scale as the radius; moving 0.5 at scale 1 turns about 28.6 degrees.
				ball.transform.Rotate(0, 0, (magnitude / ballScale) * Mathf.Rad2Deg);

				#endregion
			}

			_prevPosition = currentPosition;
			_prevVelocity = currentGeometricVelocity;
		}

		public void StartAcceleration() {
			// The gate checks the local player's mass, not this instance's; at 0.54 or less the
			// call does nothing.
			if (FastSingleton<GMatch>.Instance.levelController.LocalPlayer.data.Mass <= 0.54f) {
				return;
			}
			UpdateAccelerationState(true);
			Camera.main.DOFieldOfView(100f, 1f);
			Singleton<AudioManager>.Instance.PlaySfx("acceleration_loop", true, null, 0.75f);
			if (Singleton<TutorialManager>.Instance.TutorialAvailable) {
				Singleton<EventManager>.Instance.CallOnPlayerStartAccelerate();
			}
		}

		public void StopAcceleration() {
			Camera.main.DOFieldOfView(80f, 1f);
			UpdateAccelerationState(false);
			Singleton<AudioManager>.Instance.StopSfx("acceleration_loop");
		}

		private void UpdateAccelerationState(bool flag) {
			// Only the local player sends control packets; remote instances return here.
			if (!data.isLocal) {
				return;
			}
			if (flag) {
				// Bit value 16 marks acceleration and is ORed in, while stopping clears the whole
				// mask to 0.
				_gpControl.mask |= 16;
			} else {
				_gpControl.mask = 0;
			}
			Singleton<NetworkClientManager>.Instance.GameServer.Send(_gpControl.ToPacket());
		}

		public void SetSkin(int skinId, Color bodyColor) {
			if (skinId == 0) {
				Debug.LogError("WARNING!!! skin id = 0"); // set to first skin without network request
				// A zero id is logged and replaced with 9 before the material lookup.
				skinId = 9;
			}
			_bodyColor = bodyColor;
			bodyRenderer.material = FastSingleton<GMatch>.Instance.levelController.GetSkinMaterial(GetSystemName(skinId));
			// Emission and rim take the body colour, and rim intensity starts at 0 for
			// PlayRimAnimation to raise; _bodyColor is reused for ground bursts.
			bodyRenderer.material.SetColor("_EmissionColor", bodyColor);
			bodyRenderer.material.SetFloat("_RimIntensity", 0);
			bodyRenderer.material.SetColor("_RimColor", bodyColor);
		}

		private string GetSystemName(int skinId) {
			var systemName = string.Empty;

			// Linear search for the first skin with this id; if none matches, the empty name is
			// returned.
			for (int i = 0; i < RemoteMutableData.skinData.response.skin.Length; i++) {
				if (skinId == RemoteMutableData.skinData.response.skin[i].id) {
					systemName = RemoteMutableData.skinData.response.skin[i].systemName;
					break;
				}
			}

			return systemName;
		}

		public void SetTrailsColor(Color bottomColor, Color middleColor) {
			trailMiddle.material.SetColor("_TintColor", middleColor);
		}

		public void ApplyBuff(EBuff buff) {
			_currentBuff = buff;

			// Only a non-None buff unapplies the previous effect, so None clears the reference
			// without calling Unapply. Reapplying the same buff runs Unapply, then Apply with the
			// full duration.
			if (buff != EBuff.None) {
				if (_lastEffect != null) {
					_lastEffect.Unapply();
					_lastEffect = null;
				}
			}
			float duration = 0f;
			switch (buff) {
				case EBuff.None:
					_lastEffect = null;
					break;
				case EBuff.Mass:
					// Mass has no duration entry, so it is applied with 0.
					_lastEffect = _massBuff;
					break;
				case EBuff.Magnet:
					_lastEffect = _magnetBuff;
					duration = BUFF_MAGNET_DURATION;
					break;
				case EBuff.Spikes:
					_lastEffect = _spikesBuff;
					duration = BUFF_SPIKES_DURATION;
					break;
				case EBuff.Shield:
					_lastEffect = _shieldBuff;
					duration = BUFF_SHIELD_DURATION;
					break;
				case EBuff.Stealth:
					_lastEffect = _stealthBuff;
					duration = BUFF_STEALTH_DURATION;
					break;
			}
			if (_lastEffect != null) {
				_lastEffect.Apply(this, duration);
			}
		}

		#endregion
		
		#region Pool

		public void OnPoolSpawn() {
			// Local players have no nickname label, so the pooling steps are skipped for them.
			if (data.isLocal) {
				return;
			}
			GameObject uiNickItemGo = ObjectPool.Spawn(FastSingleton<GMatch>.Instance.levelController.uiNicknameItemPrefab, Vector3.zero, Quaternion.identity);
			// setting as far away as possible to be invisible, then after key info update change to proper position.
			uiNickItemGo.transform.position = new Vector3(9999, 9999, 9999);
			uiNicknameItem = uiNickItemGo.GetComponent<UINicknameItem>();
			uiNicknameItem.transform.SetParent(FastSingleton<GMatch>.Instance.levelController.uiGameController.nicknameCanvas.transform, false);
		
			var visibilityController = body.GetComponent<PlayerVisibilityController>();
			SetVisibilityParams(visibilityController, FastSingleton<GMatch>.Instance.levelController.uiGameController.nicknameCanvas);
		}

		public void OnPoolRecycle() {
			if (data.isLocal) {
				return;
			}
			// Clearing the name before recycling keeps a reused label from showing this player's
			// name.
			uiNicknameItem.SetName(string.Empty);
			ObjectPool.Recycle(uiNicknameItem.gameObject);
			if (magnetBeamFx != null) {
				ObjectPool.Recycle(magnetBeamFx);
			}
		}

		#endregion
	}
}
