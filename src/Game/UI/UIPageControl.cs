/*
 * Builds one page indicator per page from a prefab, tints the indicator for the current page, and
 * turns the release of a horizontal drag into previous or next page events. CreatePages must run
 * before SetCurrentPage, since it allocates _items.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using Utils.Delegates.Shared;

namespace Game.UI
{
    public class UIPageControl : MonoBehaviour
    {
        #region Component's members

        [SerializeField] private Transform _itemPrefab;

        private int         _currentPage;
        private int         _numberOfPages;
        private UIPageItem[] _items;

        private RectTransform[] _rects;

        #endregion
        #region Events

        public event VoidDelegate OnPreviousPage;
        public event VoidDelegate OnNextPage;

        #endregion
        #region Getters

        public int CurrentPage
        {
            get { return _currentPage; }
        }

        public int NumberOfPages
        {
            get { return _numberOfPages; }
        }

        public RectTransform[] Rects
        {
            get { return _rects; }
            set { _rects = value; }
        }

        #endregion
        #region Public

        public void CreatePages(int itemsAmount, int perPage)
        {
            // Rounds up: 10 items at 4 per page is 2 remainder 2, giving 3 pages, while 8 items
            // give exactly 2. With perPage at zero the integer division throws.
            _numberOfPages = itemsAmount % perPage == 0 ? itemsAmount / perPage : itemsAmount / perPage + 1;

            // The slots stay null until assigned through the Rects setter.
            _rects = new RectTransform[_numberOfPages];
            _items = new UIPageItem[_numberOfPages];

            for (int i = 0; i < _numberOfPages; i++)
            {
                var go = Instantiate(_itemPrefab);
                // Passing false keeps the prefab's local position and scale under this control
                // instead of its world placement.
                go.SetParent(transform, false);

                _items[i] = go.GetComponent<UIPageItem>();
            }
        }

        public void SetCurrentPage(int val)
        {
            _currentPage = val;

            for (int i = 0; i < _items.Length; i++)
            {
                // Pages count from 1, so item i lights when _currentPage equals i + 1; 0 or a
                // value above NumberOfPages leaves every item inactive.
                _items[i].SetActiveFlag(_currentPage == i + 1);
            }
        }

        #endregion
        #region Input

        public void OnSkinPointerUp(BaseEventData eventData)
        {
            var pointerEventData = eventData as PointerEventData;

            // Releasing to the right of the press point raises OnPreviousPage and releasing to the
            // left raises OnNextPage; equal x raises neither.
            if (pointerEventData.pressPosition.x < pointerEventData.position.x)
            {
                if (OnPreviousPage != null)
                {
                    OnPreviousPage();
                }
            }
            else if (pointerEventData.pressPosition.x > pointerEventData.position.x)
            {
                if (OnNextPage != null)
                {
                    OnNextPage();
                }
            }
        }

        #endregion
    }
}
