/*
 * Flies four bank items in from the right one after another while three navigation bar items drop
 * back to their start heights. Pop slides the shared content container left and lifts the bar
 * items. Initialize captures the resting positions once. PreInitPush must run before each Push,
 * because Pop leaves the container at -2600 and Push animates only the items.
 */
using DG.Tweening;
using Game.UI;
using UnityEngine;

public class BankTransition : Transition
{
    [SerializeField] private RectTransform _content;
    /// <summary>
    /// Must hold at least four entries, since indexes 0 to 3 are read directly.
    /// </summary>
    [SerializeField] private RectTransform[] _rectItems;

    private UIBarItem _leftBarItem;
    private UIBarItem _middleBarItem;
    private UIBarItem _rightBarItem;

    private float _targetItem1X;
    private float _targetItem2X;
    private float _targetItem3X;
    private float _targetItem4X;
    private Vector2 _targetContentPos;

    private Panel _panel;

    public override void Initialize()
    {
        _panel = GetComponent<Panel>();
        for (int i = 0; i < _rectItems.Length; i++)
        {
            // Passing false keeps each item's local values, so the positions captured below are
            // relative to _content, which Pop later moves as a whole.
            _rectItems[i].SetParent(_content.transform, false);
        }

        _leftBarItem = _panel.Root.NavigationController.navigationBar.GetItem(1);
        _middleBarItem = _panel.Root.NavigationController.navigationBar.GetItem(2);
        _rightBarItem = _panel.Root.NavigationController.navigationBar.GetItem(5);

        _targetItem1X = _rectItems[0].anchoredPosition.x;
        _targetItem2X = _rectItems[1].anchoredPosition.x;
        _targetItem3X = _rectItems[2].anchoredPosition.x;
        _targetItem4X = _rectItems[3].anchoredPosition.x;
        _targetContentPos = _content.anchoredPosition;
    }

    /// <summary>
    /// Undoes Pop's shift of the container and parks each animated element off screen, so Push
    /// always starts from the same layout.
    /// </summary>
    public override void PreInitPush()
    {
        //Content pos
        _content.anchoredPosition = _targetContentPos;

        //Bar items
        _middleBarItem.ParentTransform.anchoredPosition = new Vector2(_middleBarItem.StartParentPosition.x, 200f);
        _rightBarItem.ParentTransform.anchoredPosition = new Vector2(_rightBarItem.StartParentPosition.x, 200f);
        // Unlike the other two, the left item keeps its current x instead of its stored start x.
        _leftBarItem.ParentTransform.anchoredPosition = new Vector2(_leftBarItem.ParentTransform.anchoredPosition.x, 200f);

        //Item pos
        _rectItems[0].anchoredPosition = new Vector2(2600f, _rectItems[0].anchoredPosition.y);
        // Items are spaced 480 apart starting at 2600, so later items have farther to travel.
        _rectItems[1].anchoredPosition = new Vector2(3080f, _rectItems[1].anchoredPosition.y);
        _rectItems[2].anchoredPosition = new Vector2(3560f, _rectItems[2].anchoredPosition.y);
        _rectItems[3].anchoredPosition = new Vector2(4040f, _rectItems[3].anchoredPosition.y);
    }

    public override Sequence Push
    {
        get
        {
            Sequence sequence = DOTween.Sequence();
            sequence.Append(_rectItems[0].DOAnchorPosX(_targetItem1X, 0.1f));
            sequence.Append(_rectItems[1].DOAnchorPosX(_targetItem2X, 0.14f));
            sequence.Append(_rectItems[2].DOAnchorPosX(_targetItem3X, 0.18f));
            sequence.Append(_rectItems[3].DOAnchorPosX(_targetItem4X, 0.22f));

            //Bar items
            sequence.Insert(0f, _middleBarItem.ParentTransform.DOAnchorPosY(_middleBarItem.StartParentPosition.y, sequence.Duration() / 2f));
            // Duration() is read after the four appends: 0.1 + 0.14 + 0.18 + 0.22 = 0.64 s. The
            // bar items therefore settle in 0.32 s, while the items are still arriving.
            sequence.Insert(0f, _rightBarItem.ParentTransform.DOAnchorPosY(_rightBarItem.StartParentPosition.y, sequence.Duration() / 2f));
            sequence.Insert(0f, _leftBarItem.ParentTransform.DOAnchorPosY(_leftBarItem.StartParentPosition.y, sequence.Duration() / 2f));
            return sequence;
        }
    }

    public override Sequence Pop
    {
        get
        {
            Sequence sequence = DOTween.Sequence();
            // Moving the container carries all four items at once; PreInitPush puts it back.
            sequence.Insert(0f, _content.DOAnchorPosX(-2600f, 0.4f));

            //Bar items
            sequence.Insert(0f, _middleBarItem.ParentTransform.DOAnchorPosY(200f, 0.4f));
            sequence.Insert(0f, _rightBarItem.ParentTransform.DOAnchorPosY(200f, 0.4f));
            sequence.Insert(0f, _leftBarItem.ParentTransform.DOAnchorPosY(200f, 0.4f));
            return sequence;
        }
    }
}
