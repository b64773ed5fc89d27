/*
 * Drives the in-match HUD. Start records the layout X of the minimap, settings button,
 * acceleration panel and leaderboard, then parks them offscreen at ±1200. ShowHud slides them back
 * and starts a once-per-second arena countdown on GameThreadManager. The controller also fills the
 * mass and nickname labels and forwards acceleration presses to the local player. It opens or
 * closes the settings popup from its button or from Escape, and shows a boost indicator whose fill
 * drains linearly over the buff's duration.
 */
using DG.Tweening;
using Game;
using Game.Config;
using Game.Gameplay;
using Game.Managers;
using Game.Match;
using Game.Models;
using Game.User;
using Garmerel.Extension;
using Garmerel.Utils;
using System;
using System.Collections;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace Game.UI
{
public class UIGameController : MonoBehaviour
{
	[Header("HUD")]
		public GameObject hudPanel;
		public Text massLabel;
        /// <summary>
        /// A single builder is reused for every mass update instead of being created per call.
        /// </summary>
        private StringBuilder _massSb = new StringBuilder();
		public Text levelLifetimeLabel;
        [SerializeField] private Text _nicknameLabel;
		public Canvas nicknameCanvas;
		public RectTransform touchMarker;
		public Image touchMarkerImage;
		public RectTransform stickjaw;
		public Image stickjawImage;

	[Header("Leaderboard")]
		public LeaderboardPanel leaderboardPanel;
	RectTransform _leaderboardTransform;

	[Header("Minimap")]
		public MapCanvasController mapController;
	RectTransform _miniMapTransform;

	[Header("Settings")]
        [SerializeField]
        private LiteButton _settingsBtn;

	[Header("Setting Debug Panel")]
		public RectTransform settingsPanel;
        [SerializeField] private LiteButton _swipeBtn;
        [SerializeField] private LiteButton _splitScreenBtn;

	[Header("Gameplay")]
		public RectTransform accelerationPanel;

	[Header("Boosts")]
		public GameObject boostsPanel;
		public Text boostLabel;
		public Image boostIcon;
		public Image boostTimeImage;
        private Tweener _boostTweener;

	[Header("Boost icons")]
        [SerializeField] private Sprite _fireIcon;
        [SerializeField] private Sprite _giriaIcon;
        [SerializeField] private Sprite _magnetIcon;
        [SerializeField] private Sprite _shieldIcon;
        [SerializeField] private Sprite _stealthIcon;

	[Header("Tutorial")]
		public Image touchMarkerTutorial1;
		public Image touchMarkerTutorial2;
		public Image comicsImageTutorialImage;
		public Button comicsBtn;
		public Text tutorialLabel;

	/// <summary>
	/// Layout X positions read in Start; ShowHud tweens the parked elements back to these values.
	/// </summary>
	float _miniMapTargetX;
	float _settingBtnTargetX;
	float _accelerationTargetX;
	float _leaderboardTargetX;

	private GameSettingsPopup _gameSettingsPopup;
	private StringBuilder _sb;

	private IEnumerator _countdownTimer;
	private readonly WaitForSeconds _waitOneSeconds = new WaitForSeconds(1f);
    
	void Start()
	{
		_sb = new StringBuilder();
		// Only creates the enumerator; it runs once ShowHud hands it to GameThreadManager, which
		// is why OnDestroy stops it there.
		_countdownTimer = RefreshArenaTimer();

		EventManager.OnEscapeDown += HandleEscape;
		boostTimeImage.fillAmount = 0;
		_settingsBtn.OnClick += OnSettingsBtnClick;

		_miniMapTransform = mapController.GetComponent<RectTransform>();
		_leaderboardTransform = leaderboardPanel.GetComponent<RectTransform>();
		_miniMapTargetX = _miniMapTransform.anchoredPosition.x;
		_settingBtnTargetX = _settingsBtn.RectTransform.anchoredPosition.x;
		_accelerationTargetX = accelerationPanel.anchoredPosition.x;
		_leaderboardTargetX = _leaderboardTransform.anchoredPosition.x;

		// Must come after the target reads above; otherwise the recorded targets would be these
		// offscreen values.
		_miniMapTransform.anchoredPosition = new Vector2(1200, _miniMapTransform.anchoredPosition.y);
		_settingsBtn.RectTransform.anchoredPosition = new Vector2(1200, _settingsBtn.RectTransform.anchoredPosition.y);
		accelerationPanel.anchoredPosition = new Vector2(1200, accelerationPanel.anchoredPosition.y);
		_leaderboardTransform.anchoredPosition = new Vector2(-1200, _leaderboardTransform.anchoredPosition.y);

		_gameSettingsPopup = null;
	}

	/// <summary>
	/// ArenaLifeTime is a DateTime used as a remaining duration measured from DateTime.MinValue.
	/// Each tick shows it, steps it down, then waits one second.
	/// </summary>
	IEnumerator RefreshArenaTimer()
	{
		while (true)
		{
			_sb.Clear();
			// Only minutes and seconds are shown: 2 min 5 s reads "02:05", and any whole hours are
			// not displayed.
			_sb.AppendFormat("{0:mm:ss}", LocalData.Instance.ArenaLifeTime);
			levelLifetimeLabel.text = _sb.ToString();

			if (LocalData.Instance.ArenaLifeTime > DateTime.MinValue)
			{
				// Decrements while a whole second is left, so 02:00 rolls to 01:59 and the clock
				// never goes below zero.
				if ((LocalData.Instance.ArenaLifeTime - DateTime.MinValue).TotalSeconds >= 1)
				{
					LocalData.Instance.ArenaLifeTime = LocalData.Instance.ArenaLifeTime.AddSeconds(-1);
				}
			}

			yield return _waitOneSeconds;
		}
	}

	/// <summary>
	/// Escape toggles the popup: it opens one when none is tracked, otherwise it force-closes the
	/// tracked popup and forgets it.
	/// </summary>
	void HandleEscape()
	{
		if (_gameSettingsPopup == null)
		{
			OnSettingsBtnClick();
		} else {
			_gameSettingsPopup.ForceClose();
			_gameSettingsPopup = null;
		}
	}

	void OnDestroy()
	{
		// The coroutine belongs to GameThreadManager, so it has to be stopped there rather than on
		// this component.
		GameThreadManager.Instance.StopCoroutine(_countdownTimer);

		EventManager.OnEscapeDown -= HandleEscape;
		_settingsBtn.OnClick -= OnSettingsBtnClick;
	}

	public void ShowHud()
	{
		// All four tweens start at the same 0.2 s offset, so they run together and end at 0.4 s.
		var delay = 0.2f;

		Sequence seq = DOTween.Sequence();

		seq.Insert(delay, _miniMapTransform.DOAnchorPosX(_miniMapTargetX, 0.2f));
		seq.Insert(delay, _settingsBtn.RectTransform.DOAnchorPosX(_settingBtnTargetX, 0.2f));
		seq.Insert(delay, accelerationPanel.DOAnchorPosX(_accelerationTargetX, 0.2f));
		seq.Insert(delay, _leaderboardTransform.DOAnchorPosX(_leaderboardTargetX, 0.2f));
		seq.Play();

		// Tests the seconds field (0–59), not the total time. 01:05 has Second 5 and drops to
		// 01:02. 02:03 has Second 3, which is not greater than 3, so it is left as is.
		float sub = 3;
		if (LocalData.Instance.ArenaLifeTime.Second > sub)
		{
			LocalData.Instance.ArenaLifeTime = LocalData.Instance.ArenaLifeTime.AddSeconds(-sub);
		}
		GameThreadManager.Instance.StartCoroutine(_countdownTimer);
	}

	public void SetNickname(string nickname)
	{
		_nicknameLabel.text = nickname;
	}

	public void SetHudMass(string mass)
	{
		_massSb.Clear();
		_massSb.Append(mass);
		_massSb.Append("g");
		massLabel.text = _massSb.ToString();
	}

	void OnSettingsBtnClick()
	{
		// The cast throws if Init returns a view of another type; a null result passes the cast
		// and then fails at Load.
		_gameSettingsPopup = (GameSettingsPopup)UIManager.Instance.Init("GameSettingsPopup");
		_gameSettingsPopup.Load();
		UIManager.Instance.PopupNavigationController.Push(_gameSettingsPopup,true);
	}

	public void OnAccelerationBtnOnDown()
	{
        FastSingleton<GMatch>.Instance.levelController.LocalPlayer.StartAcceleration();
	}

	public void OnAccelerationBtnOnUp()
	{
        FastSingleton<GMatch>.Instance.levelController.LocalPlayer.StopAcceleration();
	}

	public void ShowBoost(EBuff buffType)
	{
		bool show = true;
		if (_boostTweener != null)
		{
			// Killing the previous tween stops its OnComplete from hiding the panel while a newer
			// boost is still running.
			_boostTweener.Kill();
		}

		// The fill starts full for every known buff and drains from here.
		boostTimeImage.fillAmount = 1;

		Color32 color;
		float time = 0;

		switch (buffType)
		{
			case EBuff.Spikes:
				boostLabel.text = "SPIKES";
				boostIcon.sprite = _fireIcon;
				ColorPF.HexToColor("ff4040", out color);
				boostLabel.color = color;
				time = FastSingleton<GMatch>.Instance.levelController.LocalPlayer.BUFF_SPIKES_DURATION;
				break;
			case EBuff.Mass:
				boostLabel.text = "GIRIA";
				boostIcon.sprite = _giriaIcon;
				ColorPF.HexToColor("c218b8", out color);
				boostLabel.color = color;
				time = FastSingleton<GMatch>.Instance.levelController.LocalPlayer.BUFF_SPIKES_DURATION;
				break;
			case EBuff.Magnet:
				boostLabel.text = "MAGNET";
				boostIcon.sprite = _magnetIcon;
				ColorPF.HexToColor("ffff00", out color);
				boostLabel.color = color;
				time = FastSingleton<GMatch>.Instance.levelController.LocalPlayer.BUFF_MAGNET_DURATION;
				break;
			case EBuff.Shield:
				boostLabel.text = "SHIELD";
				boostIcon.sprite = _shieldIcon;
				ColorPF.HexToColor("80ff7f", out color);
				boostLabel.color = color;
				time = FastSingleton<GMatch>.Instance.levelController.LocalPlayer.BUFF_SHIELD_DURATION;
				break;
			case EBuff.Stealth:
				boostLabel.text = "STEALTH";
				boostIcon.sprite = _stealthIcon;
				ColorPF.HexToColor("a7b0b2", out color);
				boostLabel.color = color;
				time = FastSingleton<GMatch>.Instance.levelController.LocalPlayer.BUFF_STEALTH_DURATION;
				break;
			// Unknown buff types hide the panel and empty the fill.
			default :
				show = false;
				boostTimeImage.fillAmount = 0;
				break;
		}

		boostsPanel.gameObject.SetActive(show);

		if (show)
		{
			// Linear drain from 1 to 0 over the buff duration; with a 10 s buff, the fill is 0.5
			// at 5 s and the panel hides at 10 s.
			_boostTweener = boostTimeImage.DOFillAmount(0, time).SetEase(Ease.Linear);
			_boostTweener.OnComplete(() =>
				{
					boostsPanel.gameObject.SetActive(false);
				});
		}
	}
}
}
