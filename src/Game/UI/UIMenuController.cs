/*
 * Drives the lobby scene. It builds the lobby panel and the sub-panels that share its navigation
 * controller, and keeps the money and rating labels in step with manager events. It also animates
 * the ball showcase and the skybox as panels open and close. Awake wires the events and the lobby
 * panel; Start loads every panel and then either shows the reconnect splash or requests post-match
 * stats, whose response pushes the result panels. Escape and the buttons act on the popup stack
 * first, then the lobby stack, and each right turn is paired with a left one. Ad banner images are
 * downloaded to local storage and later read back into a popup.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using DG.Tweening;
using Game.Managers;
using Game.Network.RuntimeData;
using Game.Network.SerializableData;
using Game.Shop;
using Game.User;
using Garmerel.Native.Crossplatform;
using Garmerel.Utils;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Game.UI
{
	public class UIMenuController : MonoBehaviour
	{
		[SerializeField] LiteButton _moneyBtn;
		[SerializeField] Text _moneyLabel;
		[SerializeField] Text _ratingLabel;
		[SerializeField] LiteButton _settingsBtn;

		private LiteButton _backBtn;
		
		[Header("Showcase")]
		[SerializeField] Renderer _ballRenderer;
		[SerializeField] Renderer _fakeTrailRenderer;
		[SerializeField] MenuNavigationBar _menuNavigationBar;

		private Panel _lobbyPanel;
		private Panel _bankPanel;
		private Panel _summaryStatsPanel;
		private Panel _matchStatsPanel;
		private Panel _settingsPanel;
		private Panel _questCompletePanel;
		private Panel _killedByPanel;
		private Panel _roundOverPanel;
		
		[Header("Skins")]
		[SerializeField] Material _ball1Skin;
		[SerializeField] Material _ball2Skin;
		[SerializeField] Material _ball3Skin;
		[SerializeField] Material _ball4Skin;
		[SerializeField] Material _ball5Skin;
		[SerializeField] Material _ball6Skin;
		[SerializeField] Material _ball7Skin;
		[SerializeField] Material _ball8Skin;
		[SerializeField] Material _ball9Skin;

		[SerializeField] GameObject _uiBackground;
		[SerializeField] GameObject _ballContainer;
		[SerializeField] GameObject _showPoint;
		
		/// <summary>
		/// Trail tint saved by OnChangeSkinStart and restored by ShowSkin; until the first skin
		/// change it holds the inspector value.
		/// </summary>
		[SerializeField] Color _currentBallColor;
		[SerializeField] ParticleSystem _backgroundParticle;
		
		/// <summary>
		/// Resting position of the ball container, taken in Awake before any skin animation;
		/// ShowSkin moves the ball back to it.
		/// </summary>
		private Vector3 _startShowcasePoint;
		/// <summary>
		/// Set once the update popup is shown; from then on HandleEscape ignores Escape, so that
		/// popup cannot be dismissed with it.
		/// </summary>
		private bool _isForceUpdate;
		/// <summary>
		/// Sequence of the running skybox and background turn, kept so RotateUi can complete it
		/// before starting another.
		/// </summary>
		private Sequence _rotateSequence;

		readonly WaitForSeconds _waitZTwoSeconds = new WaitForSeconds(0.2f);
		readonly WaitForEndOfFrame _waitFrame = new WaitForEndOfFrame();

		private void Awake ()
		{
			// Stats and Escape are subscribed in Awake, ahead of Start, so the handler is already
			// in place when Start sends its stats request.
			Game.Managers.EventManager.OnStatsResponse += OnStatsResponse;
			Game.Managers.EventManager.OnEscapeDown += HandleEscape;

			_moneyBtn.OnClick += OnMoneyBtnClick;
			_settingsBtn.OnClick += OnSettingsBtnClick;

			_lobbyPanel = Singleton<UIManager>.Instance.Init("LobbyPanel", "Canvas") as Panel;
			UIPanelNavigationController lobbyNavigationController = new UIPanelNavigationController();

			lobbyNavigationController.navigationBar = _menuNavigationBar;
			_lobbyPanel.SetNavigationController (lobbyNavigationController);
			// Every panel's OnShow handler sets which items the shared navigation bar offers, so
			// the bar follows whichever panel is shown; the result panels pass no items at all.
			_lobbyPanel.OnShow += () => {
				_lobbyPanel.NavigationController.navigationBar.SetAvailableItems (BarItemId.MONEY, BarItemId.RATING, BarItemId.SETTINGS, BarItemId.SHOP, BarItemId.QUEST);
			};
			_lobbyPanel.OnLoadComplete += OnLobbyPanelInitialized;
			// Base skybox angle for RotateUi's offsets: a right turn goes from 180 to 260, and the
			// matching left turn returns to 180.
			RenderSettings.skybox.SetFloat("_Rotation", 180f);

			_startShowcasePoint = _ballContainer.transform.position;
		}
		
		void Start ()
		{
			Singleton<AudioManager>.Instance.sfxBoostSource.Stop();
			Singleton<AudioManager>.Instance.PlayMusic ("game_theme_3", null, 0.8f);
		
			EventManager.OnSoftCurrencyChanged += OnSoftCurrencyChanged;
			EventManager.OnRatingChanged += OnRatingChanged;
			EventManager.OnChangeSkinStart += OnChangeSkinStart;
			EventManager.OnChangeSkinEnd += OnChangeSkinEnd;
			
			// Firing the events right after subscribing fills both labels with the stored values
			// at once.
			Singleton<EventManager>.Instance.CallOnSoftCurrencyChanged(LocalData.Instance.SoftCurrency);
			Singleton<EventManager>.Instance.CallOnRatingChanged(LocalData.Instance.Rating);

			UIBarItem backBtnContainer = _lobbyPanel.NavigationController.navigationBar.GetItem (BarItemId.BACK);

			// The BACK item may be absent; _backBtn then stays null, and HandleEscape treats every
			// pop as one made without a turn.
			if (backBtnContainer != null)
			{
				_backBtn = backBtnContainer.gameObject.GetComponent<LiteButton>();
				_backBtn.OnClick += OnBackBtnClick;
			}

			// The OnLoadComplete event hooked in Awake runs OnLobbyPanelInitialized, which shows
			// the lobby panel.
			_lobbyPanel.Load (_ballRenderer, _fakeTrailRenderer, _backgroundParticle);

			_bankPanel = Singleton<UIManager>.Instance.Init ("BankPanel", "Canvas") as Panel;
			_bankPanel.OnShow += () => {
				_lobbyPanel.NavigationController.navigationBar.SetAvailableItems (BarItemId.BACK, BarItemId.MONEY, BarItemId.RATING, BarItemId.SHOP);
			};
			// Each sub-panel gets the lobby panel as Root and is later pushed onto the lobby's
			// navigation controller.
			_bankPanel.Root = _lobbyPanel;
			_bankPanel.Load ();
		
			_summaryStatsPanel = Singleton<UIManager>.Instance.Init ("SummaryStatsPanel", "Canvas") as Panel;
			_summaryStatsPanel.OnShow += () => {
				_lobbyPanel.NavigationController.navigationBar.SetAvailableItems (BarItemId.BACK, BarItemId.MONEY, BarItemId.RATING, BarItemId.QUEST, BarItemId.SETTINGS, BarItemId.SHOP);
			};
			_summaryStatsPanel.Root = _lobbyPanel;
			_summaryStatsPanel.Load ();

			_matchStatsPanel = Singleton<UIManager>.Instance.Init ("MatchStatsPanel", "Canvas") as Panel;
			_matchStatsPanel.OnShow += () => {
				_lobbyPanel.NavigationController.navigationBar.SetAvailableItems ();
			};
			_matchStatsPanel.Root = _lobbyPanel;
			_matchStatsPanel.Load ();
			
			_questCompletePanel = Singleton<UIManager>.Instance.Init ("QuestCompletePanel", "Canvas") as Panel;
			_questCompletePanel.OnShow += () => {
				_lobbyPanel.NavigationController.navigationBar.SetAvailableItems ();
			};
			_questCompletePanel.Root = _lobbyPanel;
			_questCompletePanel.Load ();

			_killedByPanel = Singleton<UIManager>.Instance.Init ("KilledByPanel", "Canvas") as Panel;
			_killedByPanel.OnShow += () => {
				_lobbyPanel.NavigationController.navigationBar.SetAvailableItems (BarItemId.SETTINGS);
			};
			_killedByPanel.Root = _lobbyPanel;
			_killedByPanel.Load ();

			_roundOverPanel = Singleton<UIManager>.Instance.Init ("RoundOverPanel", "Canvas") as Panel;
			_roundOverPanel.OnShow += () => {
				_lobbyPanel.NavigationController.navigationBar.SetAvailableItems (BarItemId.SETTINGS);
			};
			_roundOverPanel.Root = _lobbyPanel;
			_roundOverPanel.Load ();
		
			_settingsPanel = Singleton<UIManager>.Instance.Init ("SettingsPanel", "Canvas") as Panel;
			_settingsPanel.OnShow += () => {
				_lobbyPanel.NavigationController.navigationBar.SetAvailableItems (BarItemId.BACK, BarItemId.MONEY, BarItemId.RATING, BarItemId.SHOP);
			};
			_settingsPanel.Root = _lobbyPanel;
			_settingsPanel.Load ();

			// A reconnect in progress takes priority and only shows the splash. Otherwise, a
			// return from GameScene that was not a disconnect exit requests stats, which
			// OnStatsResponse handles.
			if (Singleton<NetworkClientManager>.Instance.LobbyServer.IsReconnecting)
			{
				Singleton<SplashPanelManager>.Instance.ShowInfinitely(802, RemoteMutableData.localeData.response.locale.reconnectLoader);
			} else if (Singleton<GameThreadManager>.Instance.PrevState == "GameScene" && !Singleton<NetworkClientManager>.Instance.isExitByDisconnect)
			{
				
				Singleton<NetworkClientManager>.Instance.StatsOnMasterServer();
			}
			
			// CheckActualVersion can raise the update popup and set _isForceUpdate before any user
			// input arrives.
			CheckActualVersion();
			// Started on GameThreadManager, so the download keeps running after this component is
			// destroyed, for as long as that host lives.
			Singleton<GameThreadManager>.Instance.StartCoroutine(DownloadAdData());
		}

		void OnDestroy ()
		{
			EventManager.OnSoftCurrencyChanged -= OnSoftCurrencyChanged;
			EventManager.OnRatingChanged -= OnRatingChanged;
			EventManager.OnStatsResponse -= OnStatsResponse;
			EventManager.OnChangeSkinStart -= OnChangeSkinStart;
			EventManager.OnChangeSkinEnd -= OnChangeSkinEnd;
			EventManager.OnEscapeDown -= HandleEscape;
			// Clearing the flag here means the next lobby load starts without it unless it is set
			// again.
			Singleton<NetworkClientManager>.Instance.isExitByDisconnect = false;
			_moneyBtn.OnClick -= OnMoneyBtnClick;
			_settingsBtn.OnClick -= OnSettingsBtnClick;
			_lobbyPanel.OnLoadComplete -= OnLobbyPanelInitialized;
		}
		
		/// <summary>
		/// Downloads the first ad's file and, only for png, jpg or jpeg, re-encodes the decoded
		/// texture and writes it to persistent storage under a fixed name plus the extension. Other
		/// file types are fetched and dropped. ReadAdBannder rebuilds the same path from the same
		/// ad entry, so the two must stay in step.
		/// </summary>
		private IEnumerator DownloadAdData ()
		{
			if (RemoteMutableData.adData.response.ad.Length == 0)
			{
				yield break;
			}
			
			string adUrl = "http://cdn.example/neon/" + RemoteMutableData.adData.response.ad[0].file;
			string extension = Path.GetExtension(adUrl).Replace(".", string.Empty);
			
			Debug.Log("Media link : " + adUrl);
			Debug.Log("Extension : " + extension);
			
			using (WWW www = new WWW(adUrl))
			{
				yield return www;

				if (!string.IsNullOrEmpty(www.error))
				{
					Debug.Log (www.error);
					yield break;
				}
				
				// This check ignores case but the switch below does not. An extension such as Png
				// passes here, matches no case, leaves bytes null and ends at the warning.
				if (string.Equals(extension, "png", StringComparison.CurrentCultureIgnoreCase)	|| 
				    string.Equals(extension, "jpg", StringComparison.CurrentCultureIgnoreCase)	|| 
				    string.Equals(extension, "jpeg", StringComparison.CurrentCultureIgnoreCase))
				{
					string path = Application.persistentDataPath + "/" + "adForgeBanner" + "." + extension;
					byte[] bytes = null;
					
					switch (extension)
					{
						case "png":
							bytes = www.texture.EncodeToPNG();
							break;
						case "PNG":
							bytes = www.texture.EncodeToPNG();
							break;
						case "jpg":
							bytes = www.texture.EncodeToJPG();
							break;
						case "JPG":
							bytes = www.texture.EncodeToJPG();
							break;
						case "jpeg":
							bytes = www.texture.EncodeToJPG();
							break;
						case "JPEG":
							bytes = www.texture.EncodeToJPG();
							break;
					}

					if (bytes == null || bytes.Length <= 0)
					{
						Debug.LogWarning("Ad banner is null");
						yield break;
					}
					
					// Overwrites any banner saved earlier with the same extension.
					File.WriteAllBytes(path, bytes);
				}
			}
		}
		
		/// <summary>
		/// Reads only the local file that DownloadAdData saved, wraps it in a centred sprite at 100
		/// pixels per unit and pushes it as a popup. If no file has been saved yet, WWW reports an
		/// error and the coroutine ends at the log.
		/// </summary>
		private IEnumerator ReadAdBannder ()
		{
			if (RemoteMutableData.adData.response.ad.Length == 0)
			{
				yield break;
			}
			
			string remoteFile = "http://cdn.example/neon/" + RemoteMutableData.adData.response.ad[0].file;
			string extension = Path.GetExtension(remoteFile).Replace(".", string.Empty);
			
			string adUrl = string.Empty;
			
			// Uri turns the local path into a file URI, which WWW needs in order to read from
			// disk.
			adUrl = new Uri(Application.persistentDataPath + "/" + "adForgeBanner" + "." + extension).AbsoluteUri;

			if (string.IsNullOrEmpty(adUrl))
			{
				Debug.Log("Ad url is null");
				yield break;
			}
			
			using (WWW www = new WWW(adUrl))
			{
				yield return www;

				if (!string.IsNullOrEmpty(www.error))
				{
					Debug.Log (www.error);
					yield break;
				}

				// Each read of www.texture makes a new texture, so it is read once.
				Texture2D texture = www.texture;
				Rect rect = new Rect(0, 0, (float) texture.width, (float) texture.height);
				AdPopup popup = Singleton<UIManager>.Instance.Init("AdPopup", "Canvas") as AdPopup;
				popup.Load(Sprite.Create(texture, rect, new Vector2(0.5f, 0.5f), 100));
				Singleton<UIManager>.Instance.PopupNavigationController.Push(popup);
			}
		}

		/// <summary>
		/// Builds an integer by joining the bundle version and the version code and removing the
		/// dots: 1.2.3 and 45 give 12345. int.Parse throws if anything other than digits remains. A
		/// larger server androidVersion opens an update popup with a store link and locks Escape.
		/// </summary>
		private void CheckActualVersion ()
		{
			string clientVersion = DeviceInfo.BundleVersion + DeviceInfo.VersionCode;
			clientVersion = clientVersion.Replace(".", string.Empty);
			
			int currentVersionInt = int.Parse(clientVersion);
			
			Debug.Log("Current version : " + currentVersionInt);
			Debug.Log("Server version : " + RemoteMutableData.controlData.response.control.client.androidVersion);
			
			if (RemoteMutableData.controlData.response.control.client.androidVersion > currentVersionInt)
			{
				_isForceUpdate = true;
				AlertPopup m = Singleton<UIManager>.Instance.Init("AlertPopup", "Canvas") as AlertPopup;
				string developersMessageTitle = RemoteMutableData.localeData.response.locale.updatePopupTitle;
				string developersMessage = RemoteMutableData.localeData.response.locale.updatePopupDescription;
				m.Load(developersMessageTitle, developersMessage, new Action(() =>
				{
					Application.OpenURL("market://details?id=com.example.neon");
				}));
				Singleton<UIManager>.Instance.PopupNavigationController.Push(m);
			}
		}

		/// <summary>
		/// Escape unwinds in this order: nothing while an update is forced, then the top popup,
		/// then the top lobby panel. Only when both stacks are empty does it ask to quit.
		/// </summary>
		private void HandleEscape ()
		{
			if (_isForceUpdate)
			{
				return;
			}
			
			if (Singleton<UIManager>.Instance.PopupNavigationController.Pop())
			{
				return;
			}

			// Only panels opened with a right turn show BACK; the result panels, pushed without
			// one, are popped without turning back.
			bool turned = _backBtn != null && _backBtn.gameObject.activeSelf;
			if (_lobbyPanel.NavigationController.Pop ())
			{
				if (turned)
				{
					RotateUi(false);
				}
				return;
			}

			var m = Singleton<UIManager>.Instance.Init ("ConfirmPopup", "Canvas") as ConfirmPopup;
			m.Load (RemoteMutableData.localeData.response.locale.confirmQuitGame, new Action<bool>((isQuit) => {
				if (isQuit)
				{
					StartCoroutine(Quit());
				}
			}));
			Singleton<UIManager>.Instance.PopupNavigationController.Push (m);
		}

		private IEnumerator Quit ()
		{
			Time.timeScale = 0f;
			yield return _waitFrame;
			Application.Quit();
		}

		private void OnLobbyPanelInitialized ()
		{
			// Push only on a return from a match with no reconnect or disconnect exit, the same
			// case in which Start requests stats.
			bool isPush = Singleton<GameThreadManager>.Instance.PrevState == "GameScene" && 
			              !Singleton<NetworkClientManager>.Instance.LobbyServer.IsReconnecting && !Singleton<NetworkClientManager>.Instance.isExitByDisconnect;
			
			_lobbyPanel.Show (isPush);
		}

		private void OnSoftCurrencyChanged (int val)
		{
			RefreshMoneyLabel (val);
		}

		private void OnRatingChanged (float val)
		{
			RefreshRatingLabel (val);
		}

		private void OnStatsResponse (string data)
		{
			// Unsubscribed on the first call, whether or not a reconnect is running, so later
			// stats responses, such as the one OpenStatistic requests, no longer reach this
			// handler.
			EventManager.OnStatsResponse -= OnStatsResponse;

			// дисконнект через интернет
			if (Singleton<NetworkClientManager>.Instance.LobbyServer.IsReconnecting)
			{
				return;
			}
			
			MasterResponseData<StatsResponse> stats = JsonUtility.FromJson<MasterResponseData<StatsResponse>>(data);
			LocalData.Instance.Rating = stats.response.rating;

			// exit from match
			if (Singleton<GameThreadManager>.Instance.PrevState == "GameScene" && !Singleton<NetworkClientManager>.Instance.isExitByDisconnect)
			{
				DateTime serverTime = Extensions.JavaTimeStampToDateTime(stats.system.time);
				
				Debug.Log("User session amount : " + LocalData.Instance.SessionAmount);

				// The ad popup needs the stored show time to be at or before server time, the
				// tutorial to be unavailable and AdCondition to be true. The stored time is then
				// moved up to the server time.
				if (LocalData.Instance.AdPopupShowTime <= serverTime && !Singleton<TutorialManager>.Instance.TutorialAvailable && AdCondition())
				{
					LocalData.Instance.AdPopupShowTime = serverTime;
					Singleton<GameThreadManager>.Instance.StartCoroutine(ReadAdBannder());
				}
				
				// Result panels are pushed in this order: match stats, then completed quests, then
				// the panel for the exit reason. None of these pushes turns the UI, which is why
				// HandleEscape checks the BACK button.
				_lobbyPanel.NavigationController.Push(_matchStatsPanel);

				if (stats.response.dailyQuests.completed.Length > 0)
				{
					_lobbyPanel.NavigationController.Push(_questCompletePanel);
				}

				Debug.Log("Exit reason : " + Singleton<NetworkClientManager>.Instance.exitReason);
				
				// Exit reasons other than killed and round add no panel.
				switch (Singleton<NetworkClientManager>.Instance.exitReason)
				{
					case "killed":
						_lobbyPanel.NavigationController.Push(_killedByPanel);
						break;
					case "round":
						_lobbyPanel.NavigationController.Push(_roundOverPanel);
						break;
				}
			}
		}

		/// <summary>
		/// True unless the remote adPopupForNewUser flag is set. With the flag on, only users with
		/// at most one session qualify: 1 session gives true, 2 give false.
		/// </summary>
		private bool AdCondition ()
		{
			bool condition = true;
			
			bool newUserCondition = LocalData.Instance.SessionAmount <= 1;

			if (RemoteMutableData.controlData.response.control.client.adPopupForNewUser)
			{
				condition &= newUserCondition;
			}
			return condition;
		}
		private void OnMoneyBtnClick ()
		{
			Debug.Log("Open bank panel");
			OpenBank();
		}
		/// <summary>
		/// A pop followed by a left turn undoes the push and right turn made by OpenBank,
		/// OpenStatistic or OnSettingsBtnClick.
		/// </summary>
		private void OnBackBtnClick ()
		{
			_lobbyPanel.NavigationController.Pop();
			RotateUi(false);
		}
		
		private void OnSettingsBtnClick ()
		{
			_lobbyPanel.NavigationController.Push(_settingsPanel);
			RotateUi(true);
		}
		
		/// <summary>
		/// Every open method in this class calls this with true, and every back path calls it with
		/// false.
		/// </summary>
		public void RotateUi (bool right)
		{
			// The skybox turns 80 degrees over 1.4 s while the background turns 80 degrees the
			// other way about world Y over 1 s, both starting together. The offsets add to the
			// current values, so each right turn needs a matching left turn to return to rest. A
			// turn still running is completed first, so the next one starts from its end.
			if (_rotateSequence != null)
			{
				_rotateSequence.Kill(true);
			}
			Sequence sq = DOTween.Sequence();
			_rotateSequence = sq;
			float skyboxRotationValue = RenderSettings.skybox.GetFloat("_Rotation");

			if (right)
			{
				sq.Append(RenderSettings.skybox.DOFloat (skyboxRotationValue + 80f, "_Rotation", 1.4f));
				sq.Insert(0, _uiBackground.transform.DORotate (new Vector3 (0, -80, 0), 1, RotateMode.WorldAxisAdd));
			} else
			{
				sq.Append(RenderSettings.skybox.DOFloat (skyboxRotationValue - 80f, "_Rotation", 1.4f));
				sq.Insert(0, _uiBackground.transform.DORotate (new Vector3 (0, 80, 0), 1, RotateMode.WorldAxisAdd));
			}
			
			sq.Play();
		}

		public void OpenBank ()
		{
			_lobbyPanel.NavigationController.Push(_bankPanel);
			RotateUi(true);
		}

		public void OpenStatistic ()
		{
			// Requests fresh stats and the top hundred, then pushes the summary panel with a right
			// turn.
			Singleton<NetworkClientManager>.Instance.StatsOnMasterServer();
			Singleton<NetworkClientManager>.Instance.TopHundredOnMasterServer();
			_lobbyPanel.NavigationController.Push(_summaryStatsPanel);
			RotateUi(true);
		}
		
		public void OpenQuests ()
		{
			LobbyPanel panel = _lobbyPanel as LobbyPanel;
			panel.OpenQuestPanel();
		}

		#region Skins

		/// <summary>
		/// Hides the current ball: the container slides to local X -30 over 0.2 s while the trail
		/// tint drops to zero alpha almost at once. The tint is saved first so ShowSkin can restore
		/// it.
		/// </summary>
		private void OnChangeSkinStart ()
		{
			Debug.Log("OnChangeSkinStart");
			
			_currentBallColor = _fakeTrailRenderer.material.GetColor ("_TintColor");
			Color targetColor = _currentBallColor;
			targetColor.a = 0f;

			Sequence sq = DOTween.Sequence();
			
			sq.Append(_ballContainer.transform.DOLocalMoveX(-30f, 0.2f, false));
			sq.Insert(0f, _fakeTrailRenderer.material.DOColor(targetColor, "_TintColor", 0.01f));
			sq.Play();
		}
		
		private void OnChangeSkinEnd ()
		{
			Debug.Log("OnChangeSkinEnd");
			
			// The background particles take the tint saved at the start of the change; if
			// OnChangeSkinStart has not run, this is the inspector value.
			_backgroundParticle.startColor = _currentBallColor;
			StartCoroutine(ShowSkin());
		}
		
		/// <summary>
		/// After 0.2 s the container jumps to the show point and glides back to its resting
		/// position over 0.5 s, while the trail tint fades back in over 0.4 s.
		/// </summary>
		private IEnumerator ShowSkin ()
		{
			yield return _waitZTwoSeconds;
			
			_ballContainer.transform.position = _showPoint.transform.position;
			
			Sequence sq = DOTween.Sequence();
			sq.Append(_ballContainer.transform.DOMove(_startShowcasePoint, 0.5f, false));
			sq.Insert(0f, _fakeTrailRenderer.material.DOColor(_currentBallColor, "_TintColor", 0.4f));
			sq.Play();
		}

		#endregion

		#region UI Methods

		public void RefreshMoneyLabel (int val)
		{
			_moneyLabel.text = val.ToString ();
		}

		public void RefreshRatingLabel (float val)
		{
			// The rating is floored and printed with the invariant culture: 1234.9 shows as 1234.
			_ratingLabel.text = Mathf.Floor (val).ToString (CultureInfo.InvariantCulture);
		}

		#endregion
		
		#region Defaults

		/// <summary>
		/// Ids 1 to 9 map to their own materials; any other id, including 0 and negatives, falls
		/// back to _ball1Skin.
		/// </summary>
		private Material GetSkinById (int id)
		{
			Material material = null;

			switch (id)
			{
				case 1:
					material = _ball1Skin;
					break;
				case 2:
					material = _ball2Skin;
					break;
				case 3:
					material = _ball3Skin;
					break;
				case 4:
					material = _ball4Skin;
					break;
				case 5:
					material = _ball5Skin;
					break;
				case 6:
					material = _ball6Skin;
					break;
				case 7:
					material = _ball7Skin;
					break;
				case 8:
					material = _ball8Skin;
					break;
				case 9:
					material = _ball9Skin;
					break;
				default:
					material = _ball1Skin;
					break;
			}

			return material;
		}
		
		/// <summary>
		/// Maps each unlocked id to its material: {3, 12} gives 3 to _ball3Skin and 12 to
		/// _ball1Skin. A repeated id makes Dictionary.Add throw.
		/// </summary>
		private Dictionary<int, Material> GetAvailableSkins (int[] unlockSkins)
		{
			Dictionary<int, Material> availableSkins = new Dictionary<int, Material>();

			for (int i = 0; i < unlockSkins.Length; i++)
			{
				availableSkins.Add (unlockSkins[i], GetSkinById (unlockSkins[i]));
			}
			
			return availableSkins;
		}

		#endregion
	}
}
