/*
 * Shows the round-end panel with two tabs: the player's own stats and the best three of the last
 * game. Each stats reply fills rating and currency from LocalData plus the gains in the reply. It
 * then fills up to three leaderboard rows and either hides the fourth row, when the local player
 * is among them, or uses that row for the player's own line. The rows get this panel through
 * SetRootController, and the public UpdatePlayerInfo fills the detail labels.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using Game.UI;
using Game.Managers;
using Utils.Delegates.Shared;
using Garmerel.Utils;
using Game.Network.SerializableData;
using Game.User;
using Garmerel.Native;
using Garmerel.Native.Crossplatform;

public class RoundOverPanel : Panel
{
	[SerializeField]
	private LiteButton _playBtn;

	[SerializeField]
	private LiteButton _questBtn;

	[SerializeField]
	private LiteButton _exitBtn;

	[SerializeField]
	private RectTransform _userStatsRect;

	[SerializeField]
	private RectTransform _bestRateRect;

	[Header("Tabs")]
	[SerializeField]
	private LiteButton _userStatsBtn;

	[SerializeField]
	private LiteButton _bestRateBtn;

	[Header("User stats")]
	[SerializeField]
	private Image _leaderboardIcon;

	[SerializeField]
	private Text _learedboardPositionLabel;

	[SerializeField]
	private Text _ratingCurrentLabel;

	[SerializeField]
	private Text _ratingGainedLabel;

	[SerializeField]
	private Text _currencyCurrentLabel;

	[SerializeField]
	private Text _currencyGainedLabel;

	[Header("Best rate")]
	public UILeaderboardRateItem[] RateItems;

	[SerializeField]
	private RectTransform _separatorRect;

	[SerializeField]
	private Text _ratingInfoScore;

	[SerializeField]
	private Text _massInfoScore;

	[SerializeField]
	private Text _killsInfoScore;

	[Header("Skin icons")]
	[SerializeField]
	private Sprite[] _ballImages;

	[Header("Leaderboard icons")]
	[SerializeField]
	private Sprite _firstPlaceIcon;

	[SerializeField]
	private Sprite _secondPlaceIcon;

	[SerializeField]
	private Sprite _thirdPlaceIcon;

	[SerializeField]
	private Sprite _otherPlaceIcon;

	[SerializeField]
	[Space(10)]
	private Transition _uiTransition;

	private UIMenuController _uiMenuController;


	protected override void OnLoad(params object[] options)
	{
		base.OnLoad(options);

		_uiMenuController = FindObjectOfType<UIMenuController>();

		// Removed in OnDestroy together with every button handler, so a destroyed panel gets no
		// more replies.
		EventManager.OnStatsResponse += OnStatsResponse;

		_exitBtn.OnClick += OnExitBtnClick;
		_questBtn.OnClick += OnQuestBtnClick;
		_playBtn.OnClick += OnPlayBtnClick;

		_userStatsBtn.OnClick += OnUserStatsBtnClick;
		_bestRateBtn.OnClick += OnBestRateBtnClick;

		OnUserStatsBtnClick();

		_uiTransition.Initialize();
		// Setup runs on every show, and each show also refreshes the leaderboard position label
		// from LocalData.
		OnShow += InitPushAnimation;
	}

	public override void Show(bool silent = false)
	{
		// Passes false whatever the caller gave, so this panel never shows silently.
		base.Show(false);
	}

	private void OnDestroy()
	{
		EventManager.OnStatsResponse -= OnStatsResponse;

		_exitBtn.OnClick -= OnExitBtnClick;
		_questBtn.OnClick -= OnQuestBtnClick;
		_playBtn.OnClick -= OnPlayBtnClick;

		_userStatsBtn.OnClick -= OnUserStatsBtnClick;
		_bestRateBtn.OnClick -= OnBestRateBtnClick;
	}

	private void InitPushAnimation()
	{
		_uiTransition.PreInitPush();

		PushAnimation = _uiTransition.Push;

		_learedboardPositionLabel.text = LocalData.Instance.LastGameLeaderboardPosition.ToString();
	}

	public override void Hide()
	{	
		PopAnimation = _uiTransition.Pop;

		base.Hide();
	}

	private void OnExitBtnClick()
	{
		Root.NavigationController.Pop();
	}

	private void OnQuestBtnClick()
	{
		_uiMenuController.OpenQuests();
	}

	private void OnPlayBtnClick()
	{
		Singleton<NetworkClientManager>.Instance.JoinToGameServer();
	}

	/// <summary>
	/// Makes the other tab's button available with toggle state true, shows this tab's content, and
	/// gives its own button SetAvailableFlag(false); OnBestRateBtnClick mirrors this.
	/// </summary>
	private void OnUserStatsBtnClick()
	{
		_bestRateBtn.SetAvailableFlag(true);
		_bestRateBtn.GetComponent<ButtonImageToggle>().SetState(true);

		_bestRateRect.gameObject.SetActive(false);
		_userStatsRect.gameObject.SetActive(true);

        _userStatsBtn.SetAvailableFlag(false);
    }

    private void OnBestRateBtnClick()
	{
		_userStatsBtn.SetAvailableFlag(true);
		_userStatsBtn.GetComponent<ButtonImageToggle>().SetState(true);

		_userStatsRect.gameObject.SetActive(false);
		_bestRateRect.gameObject.SetActive(true);

        _bestRateBtn.SetAvailableFlag(false);
    }

    private void OnStatsResponse(string data)
	{
		MasterResponseData<StatsResponse> statsData = JsonUtility.FromJson<MasterResponseData<StatsResponse>>(data);

		// Current values come from LocalData; only the gains come from the reply, for example a
		// rating gain of 12.6 shows as "+13".
		_ratingCurrentLabel.text = Mathf.RoundToInt(LocalData.Instance.Rating).ToString();
		_ratingGainedLabel.text = "+" + Mathf.RoundToInt(statsData.response.lastGame.ratingGained);

		_currencyCurrentLabel.text = LocalData.Instance.SoftCurrency.ToString();
		_currencyGainedLabel.text = "+" + statsData.response.lastGame.creditsGained;

		SetLeaderboardIcon(LocalData.Instance.LastGameLeaderboardPosition);

		bool localPlayerInTop = false;

		// Every row, the fourth included, gets this panel before any data is set.
		for (int i = 0; i < RateItems.Length; i++)
		{
			RateItems[i].SetRootController(this);
		}

		Debug.Log("Local player id : " + LocalData.Instance.LastGameSessionId);

		for (int i = 0; i < statsData.response.lastGame.leaderboard.Length; i++)
		{
			// Only indexes 0 to 2 are used; a leaderboard shorter than three fills fewer rows and
			// leaves the rest as they were.
			if(i > 2)
				break;

            Debug.Log("Top player id : " + statsData.response.lastGame.leaderboard[i].id);

            // Once a match is found the flag stays true, and later entries cannot reset it.
            if (!localPlayerInTop)
			{
				localPlayerInTop = LocalData.Instance.LastGameSessionId == statsData.response.lastGame.leaderboard[i].id;
			}

			// Index i is shown as place i + 1, so the first entry shows as place 1.
			RateItems[i].SetInfo(i + 1, statsData.response.lastGame.leaderboard[i].nickname, GetImageBySkinId(statsData.response.lastGame.leaderboard[i].skin));
			RateItems[i].SetAdditionalInfo(statsData.response.lastGame.leaderboard[i].meta.rating, statsData.response.lastGame.leaderboard[i].stats.gainedmass, statsData.response.lastGame.leaderboard[i].stats.kills);


			// Selects the row that holds the local player.
			if (statsData.response.lastGame.leaderboard[i].id == LocalData.Instance.LastGameSessionId)
			{
				RateItems[i].OnSelectBtnClick();
			} 
		}

		// With the player in the top three, the separator is hidden. With four rows, rows 0 to 2
		// move down 100 units while the fourth row is hidden.
		if (localPlayerInTop)
		{
			_separatorRect.gameObject.SetActive(false);

			// The rows move once, on the reply that hides the fourth row; later replies find it
			// hidden and leave them in place.
			if (RateItems[3].gameObject.activeSelf)
			{
				RateItems[3].gameObject.SetActive(false);

				for (int i = 0; i < RateItems.Length - 1; i++)
				{
					RectTransform rect = RateItems[i].GetComponent<RectTransform>();

					rect.localPosition = new Vector3(rect.localPosition.x, rect.localPosition.y - 100, rect.localPosition.z);
				}
			}
		}
		else
		{
			// Otherwise the fourth row shows the player's own stored place, nickname and skin with
			// the reply's rating, mass and kills, and is selected.
			RateItems[3].SetInfo(LocalData.Instance.LastGameLeaderboardPosition, LocalData.Instance.Nickname, GetImageBySkinId(LocalData.Instance.CurrentSkin));
			RateItems[3].SetAdditionalInfo(statsData.response.rating, statsData.response.lastGame.gainedmass, statsData.response.lastGame.kills);
			RateItems[3].OnSelectBtnClick();
		}
	}

	/// <summary>
	/// Finds the sprite named "ball" plus the id, for example id 7 matches "ball7". The first match
	/// wins, and null comes back when none matches.
	/// </summary>
	private Sprite GetImageBySkinId(int id)
	{
		Sprite ballImage = null;

		for (int i = 0; i < _ballImages.Length; i++)
		{
			if (_ballImages[i].name == "ball" + id)
			{
				ballImage = _ballImages[i];
				break;
			}
		}

		return ballImage;
	}

	private void SetLeaderboardIcon(int leaderboardPlace)
	{
		// Places 1 to 3 get their own icons; any other value, 0 or negatives included, keeps the
		// other-place icon.
		Sprite iconImage = _otherPlaceIcon;

		switch (leaderboardPlace)
		{
			case 1:
				iconImage = _firstPlaceIcon;
				break;
			case 2:
				iconImage = _secondPlaceIcon;
				break;
			case 3:
				iconImage = _thirdPlaceIcon;
				break;

		}

		_leaderboardIcon.sprite = iconImage;
	}

	public void UpdatePlayerInfo(float rating, float mass, int kills)
	{
		_ratingInfoScore.text = Mathf.RoundToInt(rating).ToString();
		// Mass is scaled by 100 and rounded, so 0.537 shows as 54.
		_massInfoScore.text = Mathf.RoundToInt(mass * 100).ToString();
		_killsInfoScore.text = kills.ToString();
	}
}
