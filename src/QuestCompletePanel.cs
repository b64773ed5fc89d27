/*
 * Lists the completed daily quests from the first stats reply and sums their drops into one
 * reward. Pressing apply sends one completion report per listed quest and closes the panel. The
 * reward is added to soft currency on the first completion reply without "error".
 */
using UnityEngine;
using UnityEngine.UI;

using Garmerel.Utils;

using Game.UI;
using Game.UI.Base;
using Game.Managers;
using Game.Network;
using Game.Network.SerializableData;
using Game.User;
using Game.Network.RuntimeData;

public class QuestCompletePanel : Panel
{
	[SerializeField]
	private GameObject _content;
	[SerializeField]
	private Transform _itemPrefab;
	[SerializeField]
	private Text _titleLabel;

	[SerializeField]
	private LiteButton _applyBtn;

	[SerializeField]
	private Transition _uiTransition;
	
	private UIQuestCompleteItem[] _items;
	public UIQuestCompleteItem[] Items
	{
		get { return _items; }
	}

	private int _totalDrop;

	protected override void OnLoad(params object[] options)
	{
		base.OnLoad(options);

		EventManager.OnStatsResponse += OnStatsResponse;
        EventManager.OnDailyQuestCompleteResponse += OnDailyQuestCompleteResponse;
        _applyBtn.OnClick += OnApplyBtnClick;
		_uiTransition.Initialize();
		OnShow += InitPushAnimation;
	}

	private void OnDestroy()
	{
		EventManager.OnStatsResponse -= OnStatsResponse;
        EventManager.OnDailyQuestCompleteResponse -= OnDailyQuestCompleteResponse;

		_applyBtn.OnClick -= OnApplyBtnClick;
	}

    private void OnApplyBtnClick()
    {
		for(int i = 0; i < _items.Length; i++)
		{
			// One report is sent per listed item, and the loop index is not passed along.
			NetworkClientManager.Instance.ReportDailyQuestComplete();
		}
		Root.NavigationController.Pop();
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

	private void OnStatsResponse(string data)
	{
		// Only the first stats reply builds the list; later replies are ignored.
		if(_items != null)
			return;

		var statsData = JsonUtility.FromJson<MasterResponseData<StatsResponse>>(data);
		var qd = statsData.response.dailyQuests.completed;

		_items = new UIQuestCompleteItem[qd.Length];
		_totalDrop = 0;
		for(int i = 0; i < _items.Length; i++)
		{
			Transform newItem = Instantiate(_itemPrefab);
			newItem.SetParent(_content.transform, false);
			_items[i] = newItem.GetComponent<UIQuestCompleteItem>();
			_items[i].SetRootController(this);
			string itemTitle = RemoteMutableData.localeData.response.locale.questItemTitle1;
			// Items 0 and 1 get the first title, item 2 the second, and items 3 and up the third.
			if(i >= 2) itemTitle = RemoteMutableData.localeData.response.locale.questItemTitle2;
			if(i >= 3) itemTitle = RemoteMutableData.localeData.response.locale.questItemTitle3;
			_items[i].SetType(qd[i].type);
			_items[i].SetInfo(itemTitle, qd[i].data.drop);
			_totalDrop += qd[i].data.drop;
		}
	}

    private void OnDailyQuestCompleteResponse(string data)
    {
        if (!data.Contains("error"))
        {
            // The total is credited once and then zeroed, so later replies to the other reports
            // add nothing. For example, drops of 10, 20 and 5 give 35, which the first accepted
            // reply pays out.
            if (_totalDrop > 0)
            {
                LocalData.Instance.SoftCurrency += _totalDrop;
                _totalDrop = 0;
            }
        }
    }
}
