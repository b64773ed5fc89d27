/*
 * Builds the skin shop from the remote market list, four items per page, and opens on the page
 * that holds the equipped skin. Pages slide sideways with DOTween when the user swipes. The page
 * control tracks a 1-based current page, whose RectTransform sits at x 0 while the other pages are
 * moved to ±2200. Item states are recomputed from the local skin list and soft currency on load,
 * on every show and after a successful buy reply. A buy reply is applied to lastRequestItem, so
 * that field must hold the requested item before the reply arrives.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

using Game.UI;
using Game.UI.Base;
using Game.Managers;
using Game.Network;
using Game.Network.SerializableData;
using Game.User;
using Game.Network.RuntimeData;

public class MarketPanel : Panel
{
	[SerializeField]
	private RectTransform _contentRoot;
	[SerializeField]
	private Transform _contentPrefab;
	[SerializeField]
	private Transform _itemPrefab;

	[SerializeField]
	private UIPageControl _pageControl;

	[HeaderAttribute("Items images")]
	[SerializeField]
	private Sprite[] _ballImages;

	[SerializeField]
	private Transition _uiTransition;

	public UIMarketItem lastRequestItem;
	
	private UIMarketItem[] _items;
	public UIMarketItem[] Items
	{
		get { return _items; }
	}

	private UIMenuController _uiMenuController;

	protected override void OnLoad(params object[] options)
	{
		base.OnLoad(options);

		_uiMenuController = FindObjectOfType<UIMenuController>();
		EventManager.OnMarketBuyResponse += OnMarketBuyResponse;
		Lean.LeanTouch.OnFingerSwipe += OnFingerSwipe;
		_uiTransition.Initialize();
		// Push setup is redone each time OnShow fires rather than once here.
		OnShow += InitPushAnimation;

		//генерируем странички
		MarketLibData[] ad = RemoteMutableData.marketData.response.market;
		int itemsNumber = ad.Length;
		int maxPageItems = 4;
		_pageControl.CreatePages(itemsNumber, maxPageItems);
		Debug.Log("Market panel pages number : " + _pageControl.NumberOfPages);

		//генерируем айтемы
		_items = new UIMarketItem[itemsNumber];
		RectTransform newPage = new RectTransform();
		var currentPageIndex = 0;
		var curIndex = 0;
		for (int i = 0; i < itemsNumber; i++)
		{
			// A new page starts at every fourth item. Every page but the first is parked at x
			// 2200, off to the right, so only page one shows at first.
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
			_items[i] = newItem.GetComponent<UIMarketItem>();
			_items[i].SetRootController(this);
			// currentPageIndex has already moved past the new page, so it is the 1-based number of
			// the page holding this item. For example, if the equipped skin is at index 5, the
			// second page was made at i=4, which gives curIndex 2.
			if(LocalData.Instance.CurrentSkin == ad[i].skin) curIndex = currentPageIndex;
			_items[i].SetInfo(ad[i].price, ad[i].skin, ad[i].color);
			_items[i].SetImage(GetImageBySkinId(ad[i].skin));
		}

		_pageControl.SetCurrentPage(1);

		// Steps forward from page 1 one page at a time, curIndex - 1 times, to land on the
		// equipped skin's page. If no skin matched, curIndex stays 0 and nothing moves.
		for (int i = 0; i < curIndex - 1; i++) {
			OnNextPage();
		}

		CheckItemsStates();
	}

	private void OnDestroy()
	{
		Lean.LeanTouch.OnFingerSwipe = null;
		EventManager.OnMarketBuyResponse -= OnMarketBuyResponse;
	}

	private void InitPushAnimation()
	{
		_uiTransition.PreInitPush();
		PushAnimation = _uiTransition.Push;
	}

	public override void Hide()
	{
        //скрываем дублирующуюся страницу - без этого она, во-первых, кликается, во-вторых - рендерится ещё на 4 кадра
        for (int i = 0; i < _pageControl.Rects.Length; i++)
        {
            if (_pageControl.CurrentPage - 1 != i)
                _pageControl.Rects[i].gameObject.SetActive(false);
        }

        PopAnimation = _uiTransition.Pop;
		base.Hide();
	}

    public override void Show(bool silent = false)
    {
        base.Show(false);

        // Turns back on the pages that Hide switched off.
        for (int i = 0; i < _pageControl.Rects.Length; i++)
        {
            _pageControl.Rects[i].gameObject.SetActive(true);
        }
        CheckItemsStates();
    }

	private void CheckItemsStates()
	{
		var skins = LocalData.Instance.Skins;
		for(int i = 0; i < _items.Length; i++)
		{
			for(int j = 0; j < skins.Count; j++)
			{
				if(_items[i].SkinId != skins[j])
				{//не открыт
					_items[i].SetState(LocalData.Instance.SoftCurrency >= _items[i].Price);
				}
				else if(_items[i].SkinId == LocalData.Instance.CurrentSkin)
				{//открыт и выбран
					
					_items[i].SelectItem();
				}
			}
		}
	}

	private void OnMarketBuyResponse(string data)
	{
		// The success check runs first, so a reply that contains both words counts as a purchase.
		if(data.Contains("response"))
		{
			LocalData.Instance.SoftCurrency -= lastRequestItem.Price;
			LocalData.Instance.Skins.Add(lastRequestItem.SkinId);
			LocalData.Instance.CurrentSkin = lastRequestItem.SkinId;
			LocalData.Instance.SkinColor = lastRequestItem.SkinColor;
			LocalData.Instance.Save();
			CheckItemsStates();
			Debug.Log("Unlock skin");
		}
		else if(data.Contains("error"))
		{
			Debug.Log("Server market buy rejected");
		}
	}

	public void OpenBankPanel()
	{
		Debug.Log("Open bank panel");
		_uiMenuController.OpenBank();
	}

	private void OnFingerSwipe(Lean.LeanFinger finger)
	{
		Vector2 swipeDelta = finger.SwipeDelta;

		// Only mostly horizontal swipes count. A delta of (-80, 30) goes to the next page, and
		// (20, 50) does nothing.
		if (swipeDelta.x < -Mathf.Abs(swipeDelta.y))
		{
		    OnNextPage();
        }

		if (swipeDelta.x > Mathf.Abs(swipeDelta.y))
		{
		    OnPreviousPage();
        }
	}

    private void OnPreviousPage()
    {
        // CurrentPage is 1-based, so Rects[CurrentPage - 1] is the visible page. It slides out to
        // the right, and the page before it comes to x 0.
        if (_pageControl.CurrentPage - 1 > 0)
        {
            _pageControl.Rects[_pageControl.CurrentPage - 1].DOAnchorPosX(2200, 0.4f);
            _pageControl.Rects[_pageControl.CurrentPage - 2].DOAnchorPosX(0, 0.4f);
            _pageControl.SetCurrentPage(_pageControl.CurrentPage - 1);
        }
    }

    private void OnNextPage()
    {
        // Runs only while a page exists after the current one. The visible page leaves to -2200,
        // and Rects[CurrentPage] comes in to x 0.
        if (_pageControl.NumberOfPages >= _pageControl.CurrentPage + 1)
        {
            _pageControl.Rects[_pageControl.CurrentPage - 1].DOAnchorPosX(-2200, 0.4f);
            _pageControl.Rects[_pageControl.CurrentPage].DOAnchorPosX(0, 0.4f);
            _pageControl.SetCurrentPage(_pageControl.CurrentPage + 1);
        }
    }

    /// <summary>
    /// Linear search for the sprite named "ball" plus the id, e.g. "ball3" for skin 3. Returns null
    /// when no sprite matches.
    /// </summary>
    private Sprite GetImageBySkinId(int id)
	{
		Sprite image = null;
		for(int i = 0; i < _ballImages.Length; i++)
		{
			if(_ballImages[i].name == "ball" + id)
			{
				image = _ballImages[i];
				break;
			}
		}
		return image;
	}
}
