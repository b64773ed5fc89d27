/*
 * Shows a stats panel with a user stats tab, filled from each stats reply, and a paged top list
 * built once from the first top-hundred reply. The list is split into pages of five, and each page
 * is a content instance stored in the page control's Rects. The first page sits at x 0 and the
 * others start at x 2200. Previous and next slide two pages 2200 units over 0.4 seconds and update
 * CurrentPage, which counts from 1. Hide turns off all pages but the current one, and Show turns
 * them all back on.
 */
using UnityEngine;
using UnityEngine.UI;
using Garmerel.Utils;
using Game.Managers;
using Utils.Delegates.Shared;
using Game.User;
using DG.Tweening;
using Game.Network.SerializableData;
using Game.UI;

public class SummaryStatsPanel : Panel
{
	[SerializeField]
	private RectTransform _userStatsRect;

	[SerializeField]
	private RectTransform _rateContentRoot;

	[SerializeField]
	private Transform _contentPrefab;

	[SerializeField]
	private Transform _itemPrefab;

	[SerializeField]
	private UIPageControl _pageControl;

	/// <summary>
	/// Null until the first top reply; once it is set, later top replies are ignored.
	/// </summary>
	private UITopStatItem[] _items;

	[Header("Tabs")]
	[SerializeField]
	private LiteButton _userStatsBtn;

	[SerializeField]
	private LiteButton _bestRateBtn;

	[Header("User stats")]
	[SerializeField]
	private Text _gamesLabel;

	[SerializeField]
	private Text _killsLabel;

	[SerializeField]
	private Text _maxMassLabel;

	[SerializeField]
	private Text _mealsLabel;

	[SerializeField]
	private Text _magnetLabel;

	[SerializeField]
	private Text _rockLabel;

	[SerializeField]
	private Text _shieldLabel;

	[SerializeField]
	private Text _stealthLabel;

	[SerializeField]
	private Transition _uiTransition;
	

	protected override void OnLoad(params object[] options)
	{
		base.OnLoad(options);

		EventManager.OnStatsResponse += OnStatsResponse;
		EventManager.OnTopHundredResponse += OnTopResponse;

		_pageControl.OnPreviousPage += OnPreviousPage;
		_pageControl.OnNextPage += OnNextPage;

		_userStatsBtn.OnClick += OnUserStatsBtnClick;
		_bestRateBtn.OnClick += OnBestRateBtnClick;

		OnUserStatsBtnClick();

		_uiTransition.Initialize();
		OnShow += InitPushAnimation;
	}

	public override void Show(bool silent = false)
	{
		base.Show(false);
		// Reactivates the pages that Hide turned off.
		for (int i = 0; i < _pageControl.Rects.Length; i++)
		{
			_pageControl.Rects[i].gameObject.SetActive(true);
		}
	}

	private void OnDestroy()
	{
		EventManager.OnStatsResponse -= OnStatsResponse;
		EventManager.OnTopHundredResponse -= OnTopResponse;

		_pageControl.OnPreviousPage -= OnPreviousPage;
		_pageControl.OnNextPage -= OnNextPage;

		_userStatsBtn.OnClick -= OnUserStatsBtnClick;
		_bestRateBtn.OnClick -= OnBestRateBtnClick;
	}

    private void InitPushAnimation()
    {
        _uiTransition.PreInitPush();

        PushAnimation = _uiTransition.Push;
    }

    public override void Hide()
	{
		for (int i = 0; i < _pageControl.Rects.Length; i++)
		{
			// CurrentPage counts from 1, so on page 2 only Rects[1] stays active.
			if(_pageControl.CurrentPage - 1 != i)
				_pageControl.Rects[i].gameObject.SetActive(false);
		}

        PopAnimation = _uiTransition.Pop;

		base.Hide();
	}

    private void OnUserStatsBtnClick()
	{
		_bestRateBtn.SetAvailableFlag(true);
		_bestRateBtn.GetComponent<ButtonImageToggle>().SetState(true);

		_pageControl.gameObject.SetActive(false);
		_rateContentRoot.gameObject.SetActive(false);
		_userStatsRect.gameObject.SetActive(true);

		_userStatsBtn.SetAvailableFlag(false);
	}

	private void OnBestRateBtnClick()
	{
		_userStatsBtn.SetAvailableFlag(true);
		_userStatsBtn.GetComponent<ButtonImageToggle>().SetState(true);

		_userStatsRect.gameObject.SetActive(false);
		_rateContentRoot.gameObject.SetActive(true);
		_pageControl.gameObject.SetActive(true);

		_bestRateBtn.SetAvailableFlag(false);
	}

	private void OnStatsResponse(string data)
	{
		MasterResponseData<StatsResponse> statsData = JsonUtility.FromJson<MasterResponseData<StatsResponse>>(data);

		_gamesLabel.text = statsData.response.stats.games.ToString();
		_killsLabel.text = statsData.response.stats.kills.ToString();
		// Max mass is scaled by 100 and rounded, so 1.234 shows as 123.
		_maxMassLabel.text = Mathf.RoundToInt( statsData.response.stats.maxmass * 100).ToString();
		_mealsLabel.text = statsData.response.stats.meals.ToString();

		_magnetLabel.text = statsData.response.stats.boosts.magnet.ToString();
		_rockLabel.text = statsData.response.stats.boosts.rock.ToString();
		_shieldLabel.text = statsData.response.stats.boosts.shield.ToString();
		_stealthLabel.text = statsData.response.stats.boosts.stealth.ToString();
	}

	private void OnTopResponse(string data)
	{
		if (_items != null)
		{
			return;
		}

		MasterResponseData<TopHundredResponse> topHundredData = JsonUtility.FromJson<MasterResponseData<TopHundredResponse>>(data);

		// With 12 entries, pages start at i = 0, 5 and 10, giving three pages with 5, 5 and 2
		// items.
		int allItemLength = topHundredData.response.top.Length;
		int maxItemCount = 5;
		_pageControl.CreatePages(allItemLength, maxItemCount);

		Debug.Log("Stats panel pages number : " + _pageControl.NumberOfPages);

		_items = new UITopStatItem[allItemLength];

		// Replaced at i = 0 before any item uses it, since 0 % 5 is 0.
		RectTransform rateContent = new RectTransform();
		int rateContentIndex = 0;
		for (int i = 0; i < allItemLength; i++)
		{
			if (i % maxItemCount == 0)
			{
				rateContent = (RectTransform)Instantiate(_contentPrefab);
				rateContent.SetParent(_rateContentRoot, false);

				if (i != 0)
				{
					// Pages after the first start at x 2200, the same spot where OnPreviousPage
					// parks a page it leaves.
					rateContent.anchoredPosition = new Vector2(2200, rateContent.anchoredPosition.y);
				}

				// Writes one Rects slot per page in order, starting at index 0.
				_pageControl.Rects[rateContentIndex] = rateContent;
				rateContentIndex++;
			}

			Transform tempObj = (Transform)Instantiate(_itemPrefab);
			tempObj.SetParent(rateContent, false);

			_items[i] = tempObj.GetComponent<UITopStatItem>();
			// Items get the 0-based index i, so the top entry receives 0.
			_items[i].SetInfo(i, topHundredData.response.top[i].nickname, topHundredData.response.top[i].rating, topHundredData.response.top[i].maxmass);
		}

		// Starts on page 1, which is Rects[0] at x 0.
		_pageControl.SetCurrentPage(1);
	}

	private void OnPreviousPage()
	{
		// Runs only above page 1: on page 3, Rects[2] slides to 2200 and Rects[1] to 0, and the
		// page becomes 2.
		if (_pageControl.CurrentPage - 1 > 0)
		{
			_pageControl.Rects[_pageControl.CurrentPage - 1].DOAnchorPosX(2200, 0.4f);
			_pageControl.Rects[_pageControl.CurrentPage - 2].DOAnchorPosX(0, 0.4f);

			_pageControl.SetCurrentPage(_pageControl.CurrentPage - 1);
		}
	}

	private void OnNextPage()
	{
		// Runs only when a later page exists: on page 1 of 3, Rects[0] slides to -2200 and
		// Rects[1] to 0, and the page becomes 2.
		if (_pageControl.NumberOfPages >= _pageControl.CurrentPage + 1)
		{
			_pageControl.Rects[_pageControl.CurrentPage - 1].DOAnchorPosX(-2200, 0.4f);
			_pageControl.Rects[_pageControl.CurrentPage].DOAnchorPosX(0, 0.4f);

			_pageControl.SetCurrentPage(_pageControl.CurrentPage + 1);
		}
	}

}
