/*
 * Slides the market panel in and out using DOTween. Initialize captures the laid-out positions of
 * the skins and chests buttons, the page control and the content root, and fetches the left,
 * middle and right bar items through the panel's Root navigation controller. PreInitPush moves the
 * two buttons and the bar items up to Y 200, the page control down to -200 and the content root
 * right to X 2600. Push brings them all back, and Pop sends the content off to X -2600 and moves
 * the rest back out vertically.
 */
using DG.Tweening;
using Game.UI;
using UnityEngine;

public class MarketTransition : Transition
{
    [SerializeField] private RectTransform _rectSkinsBtn;
    [SerializeField] private RectTransform _rectChestsBtn;
    [SerializeField] private RectTransform _rectPageControl;
    [SerializeField] private RectTransform _rectContentRoot;

    private float _targetRectSkinsY;
    private float _targetRectChestsY;
    private float _targetPageControlY;
    private float _targetContentRootX;

    private UIBarItem _leftBarItem;
    private UIBarItem _middleBarItem;
    private UIBarItem _rightBarItem;

    private Panel _panel;

    public override void Initialize()
    {
        _panel = GetComponent<Panel>();

        _leftBarItem = _panel.Root.NavigationController.navigationBar.GetItem((int)BarPosition.LeftMain);
        _middleBarItem = _panel.Root.NavigationController.navigationBar.GetItem((int)BarPosition.Middle);
        _rightBarItem = _panel.Root.NavigationController.navigationBar.GetItem((int)BarPosition.RightMain);

        _targetRectSkinsY = _rectSkinsBtn.anchoredPosition.y;
        _targetRectChestsY = _rectChestsBtn.anchoredPosition.y;
        _targetPageControlY = _rectPageControl.anchoredPosition.y;
        _targetContentRootX = _rectContentRoot.anchoredPosition.x;
    }

    public override void PreInitPush()
    {
        _middleBarItem.ParentTransform.anchoredPosition = new Vector2(_middleBarItem.StartParentPosition.x, 200);
        _rightBarItem.ParentTransform.anchoredPosition = new Vector2(_rightBarItem.StartParentPosition.x, 200);
        // The left item keeps its current X, while the middle and right items are reset to their
        // StartParentPosition X.
        _leftBarItem.ParentTransform.anchoredPosition = new Vector2(_leftBarItem.ParentTransform.anchoredPosition.x, 200);

        _rectSkinsBtn.anchoredPosition = new Vector2(_rectSkinsBtn.anchoredPosition.x, 200);
        _rectChestsBtn.anchoredPosition = new Vector2(_rectChestsBtn.anchoredPosition.x, 200);
        _rectPageControl.anchoredPosition = new Vector2(_rectPageControl.anchoredPosition.x, -200);
        _rectContentRoot.anchoredPosition = new Vector2(2600, _rectContentRoot.anchoredPosition.y);
    }

    public override Sequence Push
    {
        get
        {
            Sequence sequence = DOTween.Sequence();
            // The content slide is the only appended tween, so the sequence lasts 0.4 seconds and
            // every inserted tween below takes 0.2 seconds.
            sequence.Append(_rectContentRoot.DOAnchorPosX(_targetContentRootX, 0.4f));
            sequence.Insert(0, _rectPageControl.DOAnchorPosY(_targetPageControlY, sequence.Duration() / 2));
            sequence.Insert(0, _rectSkinsBtn.DOAnchorPosY(_targetRectSkinsY, sequence.Duration() / 2));
            sequence.Insert(0, _rectChestsBtn.DOAnchorPosY(_targetRectChestsY, sequence.Duration() / 2));
            sequence.Insert(0, _middleBarItem.ParentTransform.DOAnchorPosY(_middleBarItem.StartParentPosition.y, sequence.Duration() / 2));
            sequence.Insert(0, _rightBarItem.ParentTransform.DOAnchorPosY(_rightBarItem.StartParentPosition.y, sequence.Duration() / 2));
            // The left bar item drops to its StartParentPosition Y, the same kind of target used
            // for the middle and right items.
            sequence.Insert(0, _leftBarItem.ParentTransform.DOAnchorPosY(_leftBarItem.StartParentPosition.y, sequence.Duration() / 2));

            return sequence;
        }
    }

    public override Sequence Pop
    {
        get
        {
            Sequence sequence = DOTween.Sequence();
            // All seven tweens begin at time zero and last 0.4 seconds each. The vertical parks at
            // 200 and -200 match PreInitPush, while the content root leaves to the left at -2600
            // rather than the +2600 it enters from.
            sequence.Insert(0, _middleBarItem.ParentTransform.DOAnchorPosY(200, 0.4f));
            sequence.Insert(0, _rightBarItem.ParentTransform.DOAnchorPosY(200, 0.4f));
            sequence.Insert(0, _leftBarItem.ParentTransform.DOAnchorPosY(200, 0.4f));
            sequence.Insert(0, _rectSkinsBtn.DOAnchorPosY(200, 0.4f));
            sequence.Insert(0, _rectChestsBtn.DOAnchorPosY(200, 0.4f));
            sequence.Insert(0, _rectPageControl.DOAnchorPosY(-200, 0.4f));
            sequence.Insert(0, _rectContentRoot.DOAnchorPosX(-2600, 0.4f));

            return sequence;
        }
    }
}
