/*
 * Shows the player's last-game results from a stats reply and offers going back or playing again.
 * The labels are refilled whenever a stats reply is raised while the panel is loaded. Each hide or
 * back press sets the transition's pop animation before the navigation pops.
 */
using UnityEngine;
using UnityEngine.UI;

using Game.UI;
using Game.UI.Base;
using Game.Managers;
using Game.Network;
using Game.Network.SerializableData;
using Game.Network.RuntimeData;

public class MatchStatsPanel : Panel
{
    [SerializeField]
	private LiteButton _backBtn;
    [SerializeField]
	private LiteButton _playBtn;
	[SerializeField]
	private Text _title;

	[HeaderAttribute("Left side")]
	[SerializeField]
	private Text _mealsLabel;
	[SerializeField]
	private Text _maxMassLabel;
	[SerializeField]
	private Text _gainedMassLabel;

	[HeaderAttribute("Right side")]
	[SerializeField]
	private Text _rateLabel;
	[SerializeField]
	private Text _boostsLabel;
	[SerializeField]
	private Text _killsLabel;

	[SerializeField]
	private Transition _uiTransition;

    protected override void OnLoad(params object[] options)
    {
        base.OnLoad(options);

		EventManager.OnStatsResponse += OnStatsResponse;
        _backBtn.OnClick += OnBackBtnClick;
        _playBtn.OnClick += OnPlayBtnClick;
		_uiTransition.Initialize();
		OnShow += InitPushAnimation;
    }

	private void OnDestroy()
	{
		EventManager.OnStatsResponse -= OnStatsResponse;
	}

	private void InitPushAnimation()
	{
		_uiTransition.PreInitPush();
		PushAnimation = _uiTransition.Push;
	}

    public override void Hide()
    {
		PopAnimation = _uiTransition.Pop;
		base.Hide();
    }

    private void OnBackBtnClick()
    {
		// Set before popping so the navigation controller plays this panel's transition.
		PopAnimation = _uiTransition.Pop;
		Root.NavigationController.Pop();
    }

    private void OnPlayBtnClick()
    {
		NetworkClientManager.Instance.JoinToGameServer();
    }

	private void OnStatsResponse(string data)
	{
		var statsData = JsonUtility.FromJson<MasterResponseData<StatsResponse>>(data);
		_mealsLabel.text = statsData.response.lastGame.meals.ToString();
		// Masses are shown times 100 and rounded. For example, a max mass of 0.456 becomes 45.6
		// and displays as 46.
		_maxMassLabel.text = Mathf.RoundToInt(statsData.response.lastGame.maxmass * 100f).ToString();
		_gainedMassLabel.text = Mathf.RoundToInt(statsData.response.lastGame.gainedmass * 100f).ToString();
		// Rating gained is rounded to the nearest whole number before display.
		_rateLabel.text = Mathf.RoundToInt(statsData.response.lastGame.ratingGained).ToString();
		_boostsLabel.text = statsData.response.lastGame.boosts.total.ToString();
		_killsLabel.text = statsData.response.lastGame.kills.ToString();
	}
}
