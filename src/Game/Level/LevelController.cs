/*
 * Runs the client side of an arena match. Start builds a four-state level FSM, fills object pools
 * for players, meals, effects and map markers, and starts a leaderboard loop. ExecuteCmd reads a
 * one-byte command from each network packet and dispatches it to handlers that create, move,
 * resize, buff or remove pooled Player and Meal objects. Those objects are kept in two
 * dictionaries keyed by server id. Server coordinates (x, y, z) are placed in Unity as (x, z, y),
 * and every packet goes back to NetPool afterwards. The first TCP packet starts a watchdog
 * coroutine, and the stats response decides between a round-complete popup and a return to the
 * menu scene.
 */
using DentedPixel;
using DentedPixelPerformance;
using DG.Tweening;
using Game.Actors;
using Game.Components;
using Game.Fsms;
using Game.Managers;
using Game.Network.Binding;
using Game.Network.RuntimeData;
using Game.Network.SerializableData;
using Game.Pawns;
using Game.UI;
using Game.User;
using Game.Vfx;
using Garmerel.Network;
using Garmerel.Utils;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityStandardAssets.ImageEffects;
using Utils.Optimizations;

namespace Game.Level
{
	public class LevelController : MonoBehaviour
	{
		/// <summary>
		/// Follows the local player once LoadCameraSettings runs; its camera rotation also orients
		/// every visible meal each frame.
		/// </summary>
		public OrbitCamera camController;

		public Transform additionalCamGo;

		public UIGameController uiGameController;

		[Header("Debug")]
		public FPSGraphC fpsCounter;

		public int nicknamePoolAmount = 10;

		[Header("Pool Objects")]
		public GameObject uiNicknameItemPrefab;

		public GameObject playerPrefab;

		/// <summary>
		/// Pool sizes used by PreparePool; sparksFxAmount sizes both the sparks and the
		/// floor-sparks pools.
		/// </summary>
		public int groundBoomFxAmount = 50;

		public int magnetBeamFxAmount = 50;

		public int sparksFxAmount = 50;

		[Header("VFX")]
		public GameObject groundBoomFx;

		public GameObject magnetBeamFx;

		public GameObject sparksFx;

		public GameObject sparksFloorFx;

		[Header("Meals")]
		public GameObject energyPrefab;

		public GameObject giriaPrefab;

		public GameObject magnetPrefab;

		public GameObject firePrefab;

		public GameObject shieldPrefab;

		public GameObject stealthPrefab;

		[Header("Minimap")]
		public int mapMarkerAmount = 40;

		public GameObject mapMarkerPrefab;

		/// <summary>
		/// Handed to each player's localReflection when that player is created.
		/// </summary>
		[HideInInspector]
		public GameObject reflectionBox;

		public BloomOptimized bloom;

		public Bloom bloomApple;

		private LevelFsm _levelFsm;

		private bool _isLevelLoaded;

		/// <summary>
		/// Every spawned player, local one included, keyed by server player id; LeaveRoom removes
		/// entries.
		/// </summary>
		private readonly Dictionary<int, Player> _availablePlayers = new Dictionary<int, Player>();

		/// <summary>
		/// A meal stays here until its eat animation finishes or HideMeal recycles it, so a create
		/// packet for an id still present is ignored.
		/// </summary>
		private readonly Dictionary<int, Meal> _availableMeals = new Dictionary<int, Meal>();

		/// <summary>
		/// Up to ten heaviest players, rebuilt every two seconds; unused slots hold null.
		/// </summary>
		private readonly Player[] _topPlayers = new Player[10];

		private readonly WaitForEndOfFrame _waitFrame = new WaitForEndOfFrame();

		private readonly WaitForSeconds _waitZSixSeconds = new WaitForSeconds(0.6f);

		private readonly WaitForSeconds _waitTwoSeconds = new WaitForSeconds(2f);

		private Player _localPlayer;

		/// <summary>
		/// Set when the authorize packet creates the local player; boosts and leaderboard lookups
		/// compare against it.
		/// </summary>
		public int _localPlayerId;

		/// <summary>
		/// Decode targets reused for every packet of their kind; each FromPacket overwrites the
		/// previous contents by ref.
		/// </summary>
		private GPSync _gpSync;

		private GPTick _gpTick;

		private GPPlayer _gpPlayer;

		private GPMeal _gpMeal;

		private GPState _gpState;

		private GPBoost _gpBoost;

		private GPCollide _gpCollide;

		private GPDropServer _gpDropServer;

		private GPPing _gpPing;

		/// <summary>
		/// Highest sequence number accepted from sync or tick packets; both kinds share it.
		/// </summary>
		private uint _counter;

		[SerializeField]
		private Transform _mealsParent;

		[Header("Visual")]
		[SerializeField]
		private Material[] _ballSkins;

		/// <summary>
		/// Kept as fields so LeaveMatch can stop these exact coroutine instances.
		/// </summary>
		private IEnumerator _leaderboardLoop;

		private IEnumerator _tcpCheckerLoop;

		private int _serverFps;

		/// <summary>
		/// Set by LeaveSession; makes LeaveMatch skip the lose sound.
		/// </summary>
		private bool _isForceLeaveRoom;

		private bool _isFirstTcpCmdReceived;

		/// <summary>
		/// Time.time of the latest TCP packet, read by CheckTcpConnection.
		/// </summary>
		private float _lastReceivedCmdTime;

		/// <summary>
		/// Once LeaveMatch sets this, ExecuteCmd drops every incoming packet.
		/// </summary>
		private bool _isGameEnded;

		private RoundCompletePopup _roundCompletePopup;

		public bool IsLevelLoaded => _isLevelLoaded;

		public Player LocalPlayer => _localPlayer;

		public Material[] AvailableSkins => _ballSkins;

		/// <summary>
		/// Subscribed here and removed in OnDestroy, so the handler lives exactly as long as this
		/// object.
		/// </summary>
		private void Awake()
		{
			EventManager.OnStatsResponse += OnStatsResponse;
		}

		private void Start()
		{
			bloom.enabled = LocalData.Instance.HighQuality;
			_levelFsm = new LevelFsm();
			_levelFsm.AddState("Initialization");
			_levelFsm.AddState("Loading");
			_levelFsm.AddState("Preparation");
			_levelFsm.AddState("Ready");
			_levelFsm.EnterState("Initialization");
			_roundCompletePopup = null;
			_gpSync = default(GPSync);
			_gpTick = default(GPTick);
			_gpPlayer = default(GPPlayer);
			_gpMeal = default(GPMeal);
			_gpState = default(GPState);
			_gpBoost = default(GPBoost);
			_gpCollide = default(GPCollide);
			_gpDropServer = default(GPDropServer);
			_gpPing = default(GPPing);
			// Pools must exist before any packet spawns a player or meal; PreparePool also marks
			// the level as loaded.
			PreparePool();
			_serverFps = RemoteMutableData.controlData.response.control.client.physicsFps;
			Singleton<NetworkClientManager>.Instance.exitReason = string.Empty;
			_leaderboardLoop = UpdateLeaderboard();
			// Only created here; ExecuteCmd starts it on the first TCP packet.
			_tcpCheckerLoop = CheckTcpConnection();
			StartCoroutine(_leaderboardLoop);
		}

		private void Update()
		{
			_levelFsm.Update();
			RotateMealToCamera();
		}

		private void OnDestroy()
		{
			EventManager.OnStatsResponse -= OnStatsResponse;
		}

		private void OnStatsResponse(string data)
		{
			// The leaderboard position is computed and stored before any scene change. Only
			// "round" shows the popup and hides the leaderboard; every other reason loads
			// MenuScene.
			MasterResponseData<StatsResponse> masterResponseData = JsonUtility.FromJson<MasterResponseData<StatsResponse>>(data);
			Debug.Log("Set exit reason : " + masterResponseData.response.lastGame.reason);
			Singleton<NetworkClientManager>.Instance.exitReason = masterResponseData.response.lastGame.reason;
			int playerLeaderboardPosition = GetPlayerLeaderboardPosition(_localPlayerId);
			LocalData.Instance.LastGameLeaderboardPosition = playerLeaderboardPosition;
			switch (masterResponseData.response.lastGame.reason)
			{
			case "wish":
				Singleton<GameThreadManager>.Instance.ChangeState("MenuScene", true);
				break;
			case "round":
				_roundCompletePopup = (RoundCompletePopup)Singleton<UIManager>.Instance.Init("RoundCompletePopup", "Canvas");
				_roundCompletePopup.Load(playerLeaderboardPosition);
				uiGameController.leaderboardPanel.gameObject.SetActive(false);
				Singleton<UIManager>.Instance.PopupNavigationController.Push(_roundCompletePopup, true);
				break;
			case "killed":
				Singleton<GameThreadManager>.Instance.ChangeState("MenuScene", true);
				break;
			default:
				Singleton<GameThreadManager>.Instance.ChangeState("MenuScene", true);
				break;
			}
		}

		/// <summary>
		/// Returns a 1-based rank by descending mass, looking first in the cached top ten and then
		/// among all players. Example: masses 50, 30, 20 with the id at 30 give index 1, so the
		/// result is 2. An id found in neither collection gives FindIndex -1, so the result is 0.
		/// </summary>
		private int GetPlayerLeaderboardPosition(int id)
		{
			int result = 0;
			bool flag = true;
			IOrderedEnumerable<Player> source = from key in _topPlayers.ToList()
				where key != null
				orderby key.data.Mass descending
				select key;
			int num = source.ToList().FindIndex((Player x) => x.data.id == id);
			if (num < 0)
			{
				flag = false;
			}
			result = num + 1;
			if (!flag)
			{
				Debug.Log("Player not in top 10 leaderboard");
				IOrderedEnumerable<KeyValuePair<int, Player>> orderedEnumerable = from key in _availablePlayers
					orderby key.Value.data.Mass descending
					select key;
				result = orderedEnumerable.ToList().FindIndex((KeyValuePair<int, Player> x) => x.Key == id) + 1;
			}
			return result;
		}

		/// <summary>
		/// Every two seconds, sorts all players by mass and pushes at most ten to the leaderboard
		/// panel; it does nothing while no players exist.
		/// </summary>
		private IEnumerator UpdateLeaderboard()
		{
			while (true)
			{
				if (_availablePlayers.Count > 0)
				{
					// Cleared first, so players that have left are not kept in the slots past the
					// current player count.
					Array.Clear(_topPlayers, 0, _topPlayers.Length);
					int num = 0;
					foreach (KeyValuePair<int, Player> item in from key in _availablePlayers
						orderby key.Value.data.Mass descending
						select key)
					{
						// Keeps at most ten entries.
						if (num > _topPlayers.Length - 1)
						{
							break;
						}
						_topPlayers[num] = item.Value;
						num++;
					}
					uiGameController.leaderboardPanel.RefreshLeaderboard(_topPlayers);
				}
				yield return _waitTwoSeconds;
			}
		}

		/// <summary>
		/// Every two seconds, measures the gap since the last TCP packet. Above 4 seconds it marks
		/// the exit as "unknown", disconnects both servers and shows a localized alert. Above 2
		/// seconds it sends a ping; for example, a 3-second gap only pings.
		/// </summary>
		private IEnumerator CheckTcpConnection()
		{
			while (true)
			{
				yield return _waitTwoSeconds;
				float num = Time.time - _lastReceivedCmdTime;
				if (num > 4f)
				{
					Debug.Log("Level controller tcp timeout");
					Singleton<NetworkClientManager>.Instance.exitReason = "unknown";
					Singleton<NetworkClientManager>.Instance.isExitByDisconnect = true;
					Singleton<NetworkClientManager>.Instance.GameServer.Disconnect();
					Singleton<NetworkClientManager>.Instance.LobbyServer.Disconnect();
					AlertPopup alertPopup = (AlertPopup)Singleton<UIManager>.Instance.Init("AlertPopup", "SplashScreenCanvas");
					string errorPopupTitle = RemoteMutableData.localeData.response.locale.errorPopupTitle;
					string serverResponseError = RemoteMutableData.localeData.response.locale.serverResponseError;
					alertPopup.Load(errorPopupTitle, serverResponseError);
					Singleton<UIManager>.Instance.PopupNavigationController.Push(alertPopup, true);
				}
				if (num > 2f)
				{
					Singleton<NetworkClientManager>.Instance.GameServer.Send(_gpPing.ToPacket());
				}
			}
		}

		/// <summary>
		/// Player and meal pool sizes come from remote control data, and each of the six meal
		/// prefabs gets its own pool of the same size.
		/// </summary>
		private void PreparePool()
		{
			ClientData client = RemoteMutableData.controlData.response.control.client;
			global::Utils.Optimizations.ObjectPool.CreatePool(playerPrefab, client.poolPlayers);
			global::Utils.Optimizations.ObjectPool.CreatePool(uiNicknameItemPrefab, nicknamePoolAmount);
			global::Utils.Optimizations.ObjectPool.CreatePool(energyPrefab, client.poolMeals);
			global::Utils.Optimizations.ObjectPool.CreatePool(giriaPrefab, client.poolMeals);
			global::Utils.Optimizations.ObjectPool.CreatePool(magnetPrefab, client.poolMeals);
			global::Utils.Optimizations.ObjectPool.CreatePool(firePrefab, client.poolMeals);
			global::Utils.Optimizations.ObjectPool.CreatePool(shieldPrefab, client.poolMeals);
			global::Utils.Optimizations.ObjectPool.CreatePool(stealthPrefab, client.poolMeals);
			global::Utils.Optimizations.ObjectPool.CreatePool(groundBoomFx, groundBoomFxAmount);
			global::Utils.Optimizations.ObjectPool.CreatePool(magnetBeamFx, magnetBeamFxAmount);
			global::Utils.Optimizations.ObjectPool.CreatePool(sparksFx, sparksFxAmount);
			global::Utils.Optimizations.ObjectPool.CreatePool(sparksFloorFx, sparksFxAmount);
			global::Utils.Optimizations.ObjectPool.CreatePool(mapMarkerPrefab, mapMarkerAmount);
			_isLevelLoaded = true;
		}

		/// <summary>
		/// Only TCP packets refresh the watchdog timestamp; UDP traffic does not keep the
		/// connection alive here.
		/// </summary>
		public void ExecuteCmd(NetPacket packet, EPacketType packetType)
		{
			// After the match ends every packet is ignored and released back to the pool.
			if(_isGameEnded)
			{
				NetPool.Instance.ReleasePacket(packet);
				return;
			}
			if (packetType == EPacketType.Tcp)
			{
				_lastReceivedCmdTime = Time.time;
				if (!_isFirstTcpCmdReceived)
				{
					_isFirstTcpCmdReceived = true;
					StartCoroutine(_tcpCheckerLoop);
				}
			}
			// The first byte is the command: 0 authorize, 1 player joined, 2 player left, 3 meal
			// created, 4 meal eaten, 5 mass and radius, 6 boost, 7 full sync, 8 delta tick, 10
			// match end, 11 collision, 12 ping reply.
			switch (packet.ReadUInt8())
			{
			case 0:
				Authorize(packet);
				break;
			case 1:
				GPPlayer.FromPacket(packet, ref _gpPlayer);
				CreatePlayer(_gpPlayer);
				break;
			case 2:
			{
				byte playerId = packet.ReadUInt8();
				LeaveRoom(playerId);
				break;
			}
			case 3:
				GPMeal.FromPacket(packet, ref _gpMeal);
				CreateMeal(_gpMeal);
				break;
			case 4:
			{
				ushort id = packet.ReadUInt16();
				byte playerId2 = packet.ReadUInt8();
				RemoveMeal(id, playerId2);
				break;
			}
			case 5:
				GPState.FromPacket(packet, ref _gpState);
				UpdatePlayerState(_gpState);
				break;
			case 6:
				GPBoost.FromPacket(packet, ref _gpBoost);
				ApplyBoost(_gpBoost);
				break;
			case 7:
			{
				// Stale or repeated numbers are dropped. With _counter at 100, a packet numbered
				// 100 is skipped and one numbered 101 is applied.
				uint num2 = packet.ReadUInt32();
				if (num2 <= _counter)
				{
					break;
				}
				_counter = num2;
				Singleton<EventManager>.Instance.CallOnTickOrSyncReceived();
				uint num3 = packet.ReadUInt32();
				// The DateTime is reset to its default value and the milliseconds are added, so it
				// holds elapsed arena time; 90500 ms reads as 1 minute 30.5 seconds.
				LocalData.Instance.ArenaLifeTime = default(DateTime);
				LocalData.Instance.ArenaLifeTime = LocalData.Instance.ArenaLifeTime.AddMilliseconds(num3);
				byte b = packet.ReadUInt8();
				// A count byte is followed by that many GPSync records.
				for (int j = 0; j < b; j++)
				{
					GPSync.FromPacket(packet, ref _gpSync);
					UpdatePlayerSync(_gpSync);
				}
				break;
			}
			case 8:
			{
				uint num = packet.ReadUInt32();
				if (num <= _counter)
				{
					break;
				}
				_counter = num;
				Singleton<EventManager>.Instance.CallOnTickOrSyncReceived();
				byte b2 = packet.ReadUInt8();
				for (int i = 0; i < b2; i++)
				{
					GPTick.FromPacket(packet, ref _gpTick);
					UpdatePlayerTick(_gpTick);
				}
				break;
			}
			case 10:
				LeaveMatch();
				break;
			case 11:
				GPCollide.FromPacket(packet, ref _gpCollide);
				ShowPlayerCollide(_gpCollide);
				break;
			case 12:
				Debug.Log("Ping ok");
				Singleton<EventManager>.Instance.CallOnPingReceived();
				break;
			default:
				Debug.LogError("Unknown buffer");
				break;
			}
			// Every handled packet, including unknown ones, goes back to the pool here.
			NetPool.Instance.ReleasePacket(packet);
		}

		/// <summary>
		/// Payload order: the local player's record, a signed count of other players with their
		/// records, then a ushort count of meals with their records. UDP connection is attempted
		/// right after the local player exists.
		/// </summary>
		private void Authorize(NetPacket packet)
		{
			GPPlayer.FromPacket(packet, ref _gpPlayer);
			CreatePlayer(_gpPlayer, isLocal: true);
			Singleton<NetworkClientManager>.Instance.GameServer.TryUdpConnect();
			sbyte b = packet.ReadInt8();
			for (int i = 0; i < b; i++)
			{
				GPPlayer.FromPacket(packet, ref _gpPlayer);
				CreatePlayer(_gpPlayer);
			}
			ushort num = packet.ReadUInt16();
			for (int j = 0; j < num; j++)
			{
				GPMeal.FromPacket(packet, ref _gpMeal);
				CreateMeal(_gpMeal);
			}
		}

		/// <summary>
		/// Duplicate ids are ignored. The color is formatted as six hex digits before ToColor; for
		/// example, 0xFF8800 becomes "FF8800".
		/// </summary>
		private void CreatePlayer(GPPlayer player, bool isLocal = false)
		{
			if (_availablePlayers.ContainsKey(player.id))
			{
				return;
			}
			Vector3 position = new Vector3(player.x, player.z, player.y);
			GameObject obj = global::Utils.Optimizations.ObjectPool.Spawn(playerPrefab, position, Quaternion.identity);
			Player component = obj.GetComponent<Player>();
			string hex = player.color.ToString("X6");
			if (isLocal)
			{
				obj.name = "LocalPlayer";
				obj.tag = "Player";
				_localPlayerId = player.id;
				LocalData.Instance.LastGameSessionId = player.id;
				// Only the local player gets a GestureController; LeaveMatch and LeaveSession
				// later disable it.
				component.GestureController = obj.AddComponent<GestureController>();
				uiGameController.hudPanel.SetActive(value: true);
				uiGameController.mapController.playerTransform = obj.transform;
				uiGameController.mapController.gameObject.SetActive(value: true);
			}
			component.data.id = player.id;
			component.data.nickname = player.nickname;
			if (isLocal)
			{
				component.data.isLocal = true;
				Singleton<TutorialManager>.Instance.TutorialAvailable = player.isNoob;
				Debug.Log("Is noob : " + player.isNoob);
			}
			component.data.isNoob = player.isNoob;
			component.SetMass(player.mass);
			component.SetRadius(player.radius);
			component.localReflection.reflectionBox = reflectionBox;
			component.localReflection.enabled = true;
			if (isLocal)
			{
				uiGameController.SetNickname(player.nickname);
				LocalData.Instance.SkinColor = hex.ToColor();
				_localPlayer = component;
				// Needs _localPlayer assigned just above, since the camera targets its GameObject.
				LoadCameraSettings();
			}
			Color color = hex.ToColor();
			component.SetSkin(player.skinId, color);
			component.SetTrailsColor(color, color);
			if (isLocal)
			{
				uiGameController.ShowHud();
				// New players start with a shield buff, and the tutorial starts after a delay
				// taken from remote control data.
				if (player.isNoob)
				{
					component.ApplyBuff(EBuff.Shield);
					Singleton<TutorialManager>.Instance.StartExecute(RemoteMutableData.controlData.response.control.client.tutorialDelay);
				}
			}
			else
			{
				// Remote players show their name on a floating label; the local name goes to the
				// HUD instead.
				component.uiNicknameItem.SetName(player.nickname);
			}
			if (!_availablePlayers.ContainsKey(player.id))
			{
				_availablePlayers.Add(player.id, component);
			}
		}

		/// <summary>
		/// Recycles the player to its pool; unknown ids are ignored.
		/// </summary>
		private void LeaveRoom(int playerId)
		{
			if (_availablePlayers.ContainsKey(playerId))
			{
				global::Utils.Optimizations.ObjectPool.Recycle(_availablePlayers[playerId].gameObject);
				_availablePlayers.Remove(playerId);
			}
		}

		/// <summary>
		/// The boost byte selects the prefab; any value outside the six handled cases spawns
		/// nothing.
		/// </summary>
		private void CreateMeal(GPMeal meal)
		{
			if (_availableMeals.ContainsKey(meal.id))
			{
				return;
			}
			Vector3 position = new Vector3(meal.x, meal.z, meal.y);
			GameObject gameObject = null;
			EMeal eMeal = (EMeal)meal.boost;
			switch (eMeal)
			{
			case EMeal.Energy:
				gameObject = energyPrefab;
				break;
			case EMeal.Mass:
				gameObject = giriaPrefab;
				break;
			case EMeal.Magnet:
				gameObject = magnetPrefab;
				break;
			case EMeal.Spikes:
				gameObject = firePrefab;
				break;
			case EMeal.Shield:
				gameObject = shieldPrefab;
				break;
			case EMeal.Stealth:
				gameObject = stealthPrefab;
				break;
			}
			if (gameObject == null)
			{
				return;
			}
			// When appear is 1, the meal spawns at (ax, ay, az) and tweens over 0.2 seconds to its
			// resting position.
			bool flag = meal.appear == 1;
			if (flag)
			{
				position = new Vector3(meal.ax, meal.az, meal.ay);
			}
			GameObject gameObject2 = global::Utils.Optimizations.ObjectPool.Spawn(gameObject, position, Quaternion.identity);
			Meal component = gameObject2.GetComponent<Meal>();
			component.data.id = meal.id;
			component.data.mass = meal.mass;
			component.data.type = eMeal;
			component.transform.parent = _mealsParent;
			component.ShowMapMarker();
			if (eMeal == EMeal.Energy)
			{
				// Only energy meals take their radius from the packet.
				component.SetRadius(meal.radius);
			}
			_availableMeals.Add(component.data.id, component);
			if (flag)
			{
				gameObject2.transform.DOMove(new Vector3(meal.x, meal.z, meal.y), 0.2f);
			}
		}

		/// <summary>
		/// Applies an absolute position and also updates the player's previous position.
		/// </summary>
		private void UpdatePlayerSync(GPSync sync)
		{
			if (_availablePlayers.ContainsKey(sync.playerId))
			{
				Player player = _availablePlayers[sync.playerId];
				Vector3 position = new Vector3(sync.x, sync.z, sync.y);
				player.SetPosition(position, isUpdatePrevPos: true);
				player.data.IsGround = sync.isGround;
			}
		}

		/// <summary>
		/// Applies a compressed delta on top of SyncEndPos, the last target position, leaving the
		/// previous position untouched.
		/// </summary>
		private void UpdatePlayerTick(GPTick tick)
		{
			if (_availablePlayers.ContainsKey(tick.playerId))
			{
				Player player = _availablePlayers[tick.playerId];
				Vector3 syncEndPos = player.SyncEndPos;
				syncEndPos = CalculateAbsolutePos(tick.dx, tick.dy, tick.dz, syncEndPos);
				player.SetPosition(syncEndPos, isUpdatePrevPos: false);
				player.data.IsGround = tick.isGround;
			}
		}

		private void UpdatePlayerState(GPState state)
		{
			if (_availablePlayers.ContainsKey(state.playerId))
			{
				Player player = _availablePlayers[state.playerId];
				player.SetRadius(state.radius);
				player.SetMass(state.mass);
			}
		}

		/// <summary>
		/// Hides the meal eaten by playerId; removal is deferred to a coroutine.
		/// </summary>
		private void RemoveMeal(int id, int playerId)
		{
			if (_availableMeals.ContainsKey(id))
			{
				Meal meal = _availableMeals[id];
				StartCoroutine(HideMeal(meal, playerId));
			}
		}

		/// <summary>
		/// The map marker hides at once. After one frame, a known eater pulls the meal toward
		/// itself over 0.05 seconds after a 0.1-second delay, with a beam effect while it holds the
		/// Magnet buff. For an unknown eater the meal is recycled immediately.
		/// </summary>
		private IEnumerator HideMeal(Meal meal, int playerId)
		{
			meal.HideMapMarker();
			yield return _waitFrame;
			if (_availablePlayers.ContainsKey(playerId))
			{
				Player player = _availablePlayers[playerId];
				MagnetBeamFx fx = null;
				if (player.CurrentBuff == EBuff.Magnet)
				{
					fx = global::Utils.Optimizations.ObjectPool.Spawn(magnetBeamFx, player.transform.position, Quaternion.identity).GetComponent<MagnetBeamFx>();
					player.magnetBeamFx = fx;
					fx.Play(player.transform.position, meal.transform.position);
				}
				Tweener obj = meal.gameObject.transform.DOMove(player.transform.position, 0.05f).OnComplete(delegate
				{
					OnMealEatAnimComplete(meal, playerId, fx);
				});
				obj.SetDelay(0.1f);
				obj.Play();
			}
			else
			{
				if (_localPlayer.data.id == playerId)
				{
					// The local eater hears "boost_start" when its current buff is neither 0 nor
					// Mass, otherwise "take_sphere".
					if (_localPlayer.CurrentBuff != 0 && _localPlayer.CurrentBuff != EBuff.Mass)
					{
						Singleton<AudioManager>.Instance.PlaySfx("boost_start", false, null, 0.75f);
					}
					else
					{
						Singleton<AudioManager>.Instance.PlaySfx("take_sphere", false, null, 0.75f);
					}
				}
				global::Utils.Optimizations.ObjectPool.Recycle(meal.gameObject);
				_availableMeals.Remove(meal.data.id);
			}
		}

		/// <summary>
		/// Ends the eat tween with the same sound rule as HideMeal, returns the meal to its pool,
		/// stops any beam effect and plays the eater's rim animation.
		/// </summary>
		private void OnMealEatAnimComplete(Meal meal, int playerId, MagnetBeamFx fx = null)
		{
			if (_localPlayer.data.id == playerId)
			{
				if (_localPlayer.CurrentBuff != 0 && _localPlayer.CurrentBuff != EBuff.Mass)
				{
					Singleton<AudioManager>.Instance.PlaySfx("boost_start", false, null, 0.75f);
				}
				else
				{
					Singleton<AudioManager>.Instance.PlaySfx("take_sphere", false, null, 0.75f);
				}
			}
			global::Utils.Optimizations.ObjectPool.Recycle(meal.gameObject);
			_availableMeals.Remove(meal.data.id);
			if (fx != null)
			{
				fx.Stop();
			}
			if (_availablePlayers.ContainsKey(playerId))
			{
				_availablePlayers[playerId].PlayRimAnimation();
			}
		}

		/// <summary>
		/// A boost for the local player also shows on the HUD; boosts for unknown remote ids are
		/// ignored.
		/// </summary>
		private void ApplyBoost(GPBoost boost)
		{
			EBuff boost2 = (EBuff)boost.boost;
			if (boost.playerId == _localPlayerId)
			{
				uiGameController.ShowBoost(boost2);
				_localPlayer.ApplyBuff(boost2);
			}
			else if (_availablePlayers.ContainsKey(boost.playerId))
			{
				Player player = _availablePlayers[boost.playerId];
				player.ApplyBuff(boost2);
			}
		}

		/// <summary>
		/// _isGameEnded is set first so packets arriving after this are dropped; both loops stop
		/// before stats are requested from the master server.
		/// </summary>
		private void LeaveMatch()
		{
			_isGameEnded = true;
			_localPlayer.GestureController.enabled = false;
			Singleton<NetworkClientManager>.Instance.GameServer.Disconnect();
			StopCoroutine(_tcpCheckerLoop);
			StopCoroutine(_leaderboardLoop);
			if (!_isForceLeaveRoom)
			{
				Singleton<AudioManager>.Instance.PlaySfx("lose", false, null, 1f);
			}
			Singleton<NetworkClientManager>.Instance.StatsOnMasterServer();
		}

		/// <summary>
		/// Sends a drop request and marks the leave as voluntary; the later match-end command still
		/// runs LeaveMatch.
		/// </summary>
		public void LeaveSession()
		{
			_localPlayer.GestureController.enabled = false;
			Singleton<NetworkClientManager>.Instance.GameServer.Send(_gpDropServer.ToPacket());
			_isForceLeaveRoom = true;
		}

		/// <summary>
		/// Sparks appear only when both players are known and their surfaces touch within
		/// Intersect's threshold; the local player's involvement only decides the sound.
		/// </summary>
		private void ShowPlayerCollide(GPCollide collide)
		{
			Vector3 contactPoint;
			bool flag = _localPlayer.data.id == collide.playerId1 || _localPlayer.data.id == collide.playerId2;
			if (_availablePlayers.ContainsKey(collide.playerId1) && _availablePlayers.ContainsKey(collide.playerId2) && Intersect(out contactPoint, _availablePlayers[collide.playerId1].gameObject, _availablePlayers[collide.playerId2].gameObject))
			{
				StartCoroutine(HideSparksFx(contactPoint, flag));
			}
		}

		/// <summary>
		/// The spark object returns to its pool after 0.6 seconds.
		/// </summary>
		private IEnumerator HideSparksFx(Vector3 contactPoint, bool withLocalPlayer)
		{
			if (withLocalPlayer)
			{
				if (_localPlayer.CurrentBuff == EBuff.Spikes)
				{
					Singleton<AudioManager>.Instance.PlaySfx("clash_spikes", false, null, 0.75f);
				}
				else
				{
					Singleton<AudioManager>.Instance.PlaySfx("clash_balls", false, null, 0.75f);
				}
			}
			GameObject sparkObj = global::Utils.Optimizations.ObjectPool.Spawn(sparksFx, contactPoint, Quaternion.identity);
			yield return _waitZSixSeconds;
			global::Utils.Optimizations.ObjectPool.Recycle(sparkObj);
		}

		/// <summary>
		/// Treats each object as a sphere with radius equal to half its x scale. Overlap or
		/// separation below the threshold both count as contact. Example: radii 2 and 1 with
		/// centers 3.5 apart give a gap of 0.5, which is under 1. The contact point then lies 2
		/// units from go1 toward go2.
		/// </summary>
		private bool Intersect(out Vector3 contactPoint, GameObject go1, GameObject go2, float threshold = 1f)
		{
			Vector3 vector = go2.transform.position - go1.transform.position;
			float num = go1.transform.localScale.x / 2f;
			float num2 = go2.transform.localScale.x / 2f;
			float num3 = Mathf.Abs(num2 + num - vector.magnitude);
			if (num3 >= threshold)
			{
				contactPoint = Vector3.zero;
				return false;
			}
			contactPoint = go1.transform.position + vector * num / vector.magnitude;
			return true;
		}

		/// <summary>
		/// Billboards only meals whose renderer is visible.
		/// </summary>
		private void RotateMealToCamera()
		{
			Dictionary<int, Meal>.Enumerator enumerator = _availableMeals.GetEnumerator();
			while (enumerator.MoveNext())
			{
				Meal value = enumerator.Current.Value;
				if (value.BodyRenderer.isVisible)
				{
					value.body.rotation = camController.cam.transform.rotation;
				}
			}
		}

		public void LoadCameraSettings()
		{
			camController.SetTarget(_localPlayer.gameObject);
			camController.enabled = true;
		}

		/// <summary>
		/// dy and dz are swapped to match the server's axis order.
		/// </summary>
		private Vector3 CalculateAbsolutePos(sbyte dx, sbyte dy, sbyte dz, Vector3 currentPos)
		{
			Vector3 vector = new Vector3(GetAbsoluteValue(dx), GetAbsoluteValue(dz), GetAbsoluteValue(dy));
			currentPos += vector;
			return currentPos;
		}

		/// <summary>
		/// Decodes a byte quadratically as sign × (|v|/126)² × 1.1. For example, 63 gives 0.275 and
		/// ±126 gives ±1.1, while 0 gives 0 because the squared term is zero.
		/// </summary>
		private float GetAbsoluteValue(sbyte val)
		{
			float num = Mathf.Sign(val) * Mathf.Pow(Mathf.Abs((int)val) / 126f, 2f) * 1.1f;
			return num;
		}

		/// <summary>
		/// Returns the first skin whose material name contains systemName, or null when none
		/// matches.
		/// </summary>
		public Material GetSkinMaterial(string systemName)
		{
			Material result = null;
			for (int i = 0; i < _ballSkins.Length; i++)
			{
				if (_ballSkins[i].name.Contains(systemName))
				{
					result = _ballSkins[i];
					break;
				}
			}
			return result;
		}
	}
}
