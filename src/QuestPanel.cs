/*
 * Shows the active daily quests four per page, or the completed quests when none are active, with
 * a countdown to the next quest time. The first stats reply that carries quests builds the pages.
 * Until then, the page array is null, which is why Show and Hide check it. Page-control events
 * drive the same sliding used by the market panel. Each stats reply resets the countdown's target
 * time and label.
 */
using System;
using System.Collections;
using System.Text;

using UnityEngine;
using UnityEngine.UI;

using DG.Tweening;

using Garmerel.Utils;

using Game.UI;
using Game.UI.Base;
using Game.Managers;
using Game.Network;
using Game.Network.SerializableData;
using Game.User;
using Game.Network.RuntimeData;

public class QuestPanel : Panel
{
	[SerializeField]
	private RectTransform _contentRoot;
	[SerializeField]
	private Transform _contentPrefab;
	[SerializeField]
	private Transform _itemPrefab;

	[SerializeField]
	private Transition _uiTransition;

	[SerializeField]
	private UIPageControl _pageControl;

	private UIQuestItem[] _items;
	public UIQuestItem[] Items
	{
		get { return _items; }
	}

	[SerializeField]
	private Text _nextQuestLabel;
	[SerializeField]
	private Text _nextQuestDoneLabel;
	
	private DateTime _nextQuestTime;
	private StringBuilder _sb;

	/// <summary>
	/// One cached wait object is reused for every tick instead of a new one each second.
	/// </summary>
	private readonly WaitForSeconds _waitOneSeconds = new WaitForSeconds(1f);
	private IEnumerator _countdownTimer;

	private Text _countdownLabel;
	private string _countdownStartText;

	protected override void OnLoad(params object[] options)
	{
		base.OnLoad(options);

		_sb = new StringBuilder();
		// The enumerator is created once, so stopping and restarting always refers to the same
		// coroutine.
		_countdownTimer = ShowCountdownTimer();

	    _nextQuestLabel.gameObject.SetActive(false);
	    _nextQuestDoneLabel.gameObject.SetActive(false);

		EventManager.OnStatsResponse += OnStatsResponse;

		_pageControl.OnPreviousPage += OnPreviousPage;
        _pageControl.OnNextPage += OnNextPage;
		_uiTransition.Initialize();
		OnShow += InitPushAnimation;
	}

    public override void Show(bool silent = false)
    {
        base.Show(silent);

	    // Rects stays null until a stats reply with quests has built the pages.
	    if (_pageControl.Rects != null)
	    {
	        for (int i = 0; i < _pageControl.Rects.Length; i++)
	        {
	            _pageControl.Rects[i].gameObject.SetActive(true);
	        }
	    }
    }

    private void OnDestroy()
	{
		// The coroutine runs on GameThreadManager rather than on this panel, so it would keep
		// ticking after this panel is destroyed unless stopped here.
		GameThreadManager.Instance.StopCoroutine(_countdownTimer);
		_pageControl.OnPreviousPage -= OnPreviousPage;
        _pageControl.OnNextPage -= OnNextPage;
        EventManager.OnStatsResponse -= OnStatsResponse;
	}

	private void InitPushAnimation()
	{
		_uiTransition.PreInitPush();
		PushAnimation = _uiTransition.Push;
	}

    public override void Hide()
    {
	    //скрываем дублирующуюся страницу - без этого она, во-первых, кликается, во-вторых - рендерится ещё на 4 кадра
	    if (_pageControl.Rects != null)
	    {
	        for (int i = 0; i < _pageControl.Rects.Length; i++)
	        {
	            if (_pageControl.CurrentPage - 1 != i)
	                _pageControl.Rects[i].gameObject.SetActive(false);
	        }
	    }

        PopAnimation = _uiTransition.Pop;
		base.Hide();
    }

	private void OnStatsResponse(string data)
	{
		if(_items != null)
			return;

		var statsData = JsonUtility.FromJson<MasterResponseData<StatsResponse>>(data);
		//анкомплитед тоже инфа о квестах
		var qd = statsData.response.dailyQuests.quests;
        // Falls back to completed quests so the panel still has something to list.
        if (qd.Length == 0)
            qd = statsData.response.dailyQuests.completed;

	    // With both lists empty, only the all-completed countdown shows. _items stays null, so a
	    // later reply can still build the pages.
	    if (qd.Length == 0)
	    {
	        _countdownStartText = RemoteMutableData.localeData.response.locale.questAllCompleted;
	        _countdownLabel = _nextQuestDoneLabel;
            _countdownLabel.gameObject.SetActive(true);
	        StartCountdownTimer(statsData.system.time);
	        return;
	    }

        _countdownStartText = RemoteMutableData.localeData.response.locale.questNextTime;
	    _countdownLabel = _nextQuestLabel;
        _countdownLabel.gameObject.SetActive(true);
        StartCountdownTimer(statsData.system.time);

        //генерируем странички
        int itemsNumber = qd.Length;
		int maxPageItems = 4;
        _pageControl.CreatePages(itemsNumber, maxPageItems);
		Debug.Log("Quest panel pages number : " + _pageControl.NumberOfPages);

        //генерируем айтемы
		_items = new UIQuestItem[itemsNumber];
		RectTransform newPage = new RectTransform();
		int currentPageIndex = 0;
		for (int i = 0; i < itemsNumber; i++)
		{
			// Every fourth item starts a new page. Pages after the first start at x 2200, off to
			// the right.
			if (i % maxPageItems == 0)
			{
				newPage = (RectTransform)Instantiate(_contentPrefab);
				newPage.SetParent(_contentRoot, false);
				if (i != 0)
				{
					newPage.anchoredPosition = new Vector2(2200f, newPage.anchoredPosition.y);
				}

				_pageControl.Rects[currentPageIndex] = newPage;
				currentPageIndex++;
			}

			//генерируем айтем
			var newItem = Instantiate(_itemPrefab);
			newItem.SetParent(newPage, false);
			_items[i] = newItem.GetComponent<UIQuestItem>();
			_items[i].SetRootController(this);
			_items[i].SetType(qd[i].type);
			_items[i].SetInfo(qd[i].data.drop, qd[i].data.current, qd[i].data.target);
		}

		// Starts on page 1. The page handlers then move by 1-based page number.
		_pageControl.SetCurrentPage(1);
	}

	private void OnPreviousPage()
	{
		// The guard keeps CurrentPage above 1. The visible page slides right to 2200, and
		// Rects[CurrentPage - 2] comes to x 0.
		if (_pageControl.CurrentPage - 1 > 0)
		{
		    _pageControl.Rects[_pageControl.CurrentPage - 1].DOAnchorPosX(2200, 0.4f);
            _pageControl.Rects[_pageControl.CurrentPage - 2].DOAnchorPosX(0, 0.4f);
            _pageControl.SetCurrentPage(_pageControl.CurrentPage - 1);
		}
	}

	private void OnNextPage()
	{
        // Runs only when a later page exists. The visible page leaves to -2200, and
        // Rects[CurrentPage] comes to x 0.
        if (_pageControl.NumberOfPages >= _pageControl.CurrentPage + 1)
        {
            _pageControl.Rects[_pageControl.CurrentPage - 1].DOAnchorPosX(-2200, 0.4f);
            _pageControl.Rects[_pageControl.CurrentPage].DOAnchorPosX(0, 0.4f);
            _pageControl.SetCurrentPage(_pageControl.CurrentPage + 1);
        }
    }

	private void StartCountdownTimer(double serverTimestamp)
	{
	    try
	    {
	        var serverTime = serverTimestamp.JavaTimeStampToDateTime();
            // Stores the time left as a DateTime counted from DateTime.MinValue so it can be
            // formatted as HH:mm:ss; for example, 1 h 30 min left gives 01:30:00. A negative
            // remainder cannot be added to that minimum, so it throws and ends in the catch below.
            _nextQuestTime = new DateTime() + (LocalData.Instance.NextQuestTime - serverTime);
            // A later stats reply restarts the one countdown instead of running it twice.
            GameThreadManager.Instance.StopCoroutine(_countdownTimer);
            GameThreadManager.Instance.StartCoroutine(_countdownTimer);
        }
	    catch (Exception)
	    {
            Debug.LogWarning("Please update local quest time");
        }
	}

	/// <summary>
	/// Each tick rebuilds the label from the current _countdownStartText, _countdownLabel and
	/// _nextQuestTime, so a new stats reply changes the text without restarting the loop. The time
	/// then drops by one second and stops dropping once it reaches DateTime.MinValue.
	/// </summary>
	private IEnumerator ShowCountdownTimer()
	{
		while(true)
        {
            _sb.Clear();
            _sb.Append(_countdownStartText);
		    // The time is wrapped in a Unity rich-text color tag inside the label.
		    _sb.AppendFormat(" <color=#08d808ff>{0:HH:mm:ss}</color>", _nextQuestTime);
            _countdownLabel.text = _sb.ToString();
            if (_nextQuestTime > DateTime.MinValue)
                _nextQuestTime = _nextQuestTime.AddSeconds(-1);
            yield return _waitOneSeconds;
        }
    }
}
