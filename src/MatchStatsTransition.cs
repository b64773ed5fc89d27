/*
 * Slides the match stats panel in and out using DOTween. Initialize records the laid-out title
 * position, the X of the back and play buttons and of the six stats items, and fetches the middle
 * and right bar items via the panel's Root. PreInitPush parks the title and bar items at Y 200,
 * moves items 1–3 and the back button to X 2200, and moves items 4–6 and the play button to X
 * 2880. Push then slides them in one at a time while the title and bar items drop, and Pop slides
 * everything left to X -2600.
 */
using DG.Tweening;
using Game.UI;
using UnityEngine;

public class MatchStatsTransition : Transition
{
    [SerializeField] private RectTransform _titleRect;
    [SerializeField] private RectTransform _backBtnRect;
    [SerializeField] private RectTransform _playBtnRect;

    [SerializeField] private RectTransform _statsItem1;
    [SerializeField] private RectTransform _statsItem2;
    [SerializeField] private RectTransform _statsItem3;
    [SerializeField] private RectTransform _statsItem4;
    [SerializeField] private RectTransform _statsItem5;
    [SerializeField] private RectTransform _statsItem6;

    private UIBarItem _middleBarItem;
    private UIBarItem _rightBarItem;

    /// <summary>
    /// Only the title keeps both coordinates; the buttons and stats items store X alone because
    /// Push animates only their X.
    /// </summary>
    private Vector2 _targetTitlePos;
    private float _backBtnX;
    private float _playBtnX;

    private float _targetStats1X;
    private float _targetStats2X;
    private float _targetStats3X;
    private float _targetStats4X;
    private float _targetStats5X;
    private float _targetStats6X;

    private Panel _panel;

    public override void Initialize()
    {
        _panel = GetComponent<Panel>();

        _middleBarItem = _panel.Root.NavigationController.navigationBar.GetItem((int)BarPosition.Middle);
        _rightBarItem = _panel.Root.NavigationController.navigationBar.GetItem((int)BarPosition.RightMain);

        _targetTitlePos = _titleRect.anchoredPosition;
        _backBtnX = _backBtnRect.anchoredPosition.x;
        _playBtnX = _playBtnRect.anchoredPosition.x;

        _targetStats1X = _statsItem1.anchoredPosition.x;
        _targetStats2X = _statsItem2.anchoredPosition.x;
        _targetStats3X = _statsItem3.anchoredPosition.x;
        _targetStats4X = _statsItem4.anchoredPosition.x;
        _targetStats5X = _statsItem5.anchoredPosition.x;
        _targetStats6X = _statsItem6.anchoredPosition.x;
    }

    public override void PreInitPush()
    {
        _titleRect.anchoredPosition = new Vector2(_targetTitlePos.x, 200);
        // Unlike the other transitions, the middle item's X is left as it is rather than reset to
        // StartParentPosition.x.
        _middleBarItem.ParentTransform.anchoredPosition = new Vector2(_middleBarItem.ParentTransform.anchoredPosition.x, 200);
        // The right bar item is parked above, like the middle one, since Push restores only Y.
        _rightBarItem.ParentTransform.anchoredPosition = new Vector2(_rightBarItem.ParentTransform.anchoredPosition.x, 200);

        // The first group starts at 2200 and the second at 2880, so items 4–6 and the play button
        // travel further in the same 0.1 seconds each.
        _statsItem1.anchoredPosition = new Vector2(2200, _statsItem1.anchoredPosition.y);
        _statsItem2.anchoredPosition = new Vector2(2200, _statsItem2.anchoredPosition.y);
        _statsItem3.anchoredPosition = new Vector2(2200, _statsItem3.anchoredPosition.y);
        _backBtnRect.anchoredPosition = new Vector2(2200, _backBtnRect.anchoredPosition.y);
        _statsItem4.anchoredPosition = new Vector2(2880, _statsItem4.anchoredPosition.y);
        _statsItem5.anchoredPosition = new Vector2(2880, _statsItem5.anchoredPosition.y);
        _statsItem6.anchoredPosition = new Vector2(2880, _statsItem6.anchoredPosition.y);
        _playBtnRect.anchoredPosition = new Vector2(2880, _playBtnRect.anchoredPosition.y);
    }

    public override Sequence Push
    {
        get
        {
            Sequence sequence = DOTween.Sequence();
            // Eight appended 0.1 second tweens play one after another, giving 0.8 seconds in total
            // with the play button landing last.
            sequence.Append(_statsItem1.DOAnchorPosX(_targetStats1X, 0.1f));
            sequence.Append(_statsItem2.DOAnchorPosX(_targetStats2X, 0.1f));
            sequence.Append(_statsItem3.DOAnchorPosX(_targetStats3X, 0.1f));
            sequence.Append(_backBtnRect.DOAnchorPosX(_backBtnX, 0.1f));
            sequence.Append(_statsItem4.DOAnchorPosX(_targetStats4X, 0.1f));
            sequence.Append(_statsItem5.DOAnchorPosX(_targetStats5X, 0.1f));
            sequence.Append(_statsItem6.DOAnchorPosX(_targetStats6X, 0.1f));
            sequence.Append(_playBtnRect.DOAnchorPosX(_playBtnX, 0.1f));

            // Duration() is 0.8 here, so the title and both bar items drop over 0.4 seconds
            // starting from time zero.
            sequence.Insert(0, _titleRect.DOAnchorPosY(_targetTitlePos.y, sequence.Duration() / 2));
            sequence.Insert(0, _middleBarItem.ParentTransform.DOAnchorPosY(_middleBarItem.StartParentPosition.y, sequence.Duration() / 2));
            sequence.Insert(0, _rightBarItem.ParentTransform.DOAnchorPosY(_rightBarItem.StartParentPosition.y, sequence.Duration() / 2));

            return sequence;
        }
    }

    public override Sequence Pop
    {
        get
        {
            Sequence sequence = DOTween.Sequence();

            // Every Pop tween starts at zero and lasts 0.4 seconds, so the panel clears in 0.4
            // seconds regardless of the longer Push cascade.
            sequence.Insert(0, _statsItem1.DOAnchorPosX(-2600, 0.4f));
            sequence.Insert(0, _statsItem2.DOAnchorPosX(-2600, 0.4f));
            sequence.Insert(0, _statsItem3.DOAnchorPosX(-2600, 0.4f));
            sequence.Insert(0, _backBtnRect.DOAnchorPosX(-2600, 0.4f));
            sequence.Insert(0, _statsItem4.DOAnchorPosX(-2600, 0.4f));
            sequence.Insert(0, _statsItem5.DOAnchorPosX(-2600, 0.4f));
            sequence.Insert(0, _statsItem6.DOAnchorPosX(-2600, 0.4f));
            sequence.Insert(0, _playBtnRect.DOAnchorPosX(-2600, 0.4f));

            sequence.Insert(0, _titleRect.DOAnchorPosX(-2600, 0.4f));
            // Bar items exit along X to -2600 here, whereas the other transitions lift them to Y
            // 200.
            sequence.Insert(0, _middleBarItem.ParentTransform.DOAnchorPosX(-2600, 0.4f));
            sequence.Insert(0, _rightBarItem.ParentTransform.DOAnchorPosX(-2600, 0.4f));

            return sequence;
        }
    }
}
