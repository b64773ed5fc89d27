/*
 * Slides the quest complete panel in and out using DOTween. Initialize captures the laid-out
 * positions of the content, title and apply button, and fetches the three bar items through the
 * panel's Root. PreInitPush parks the content at X 2600, the apply button at X 2200, and the title
 * and bar items at Y 200. Push slides the content and then the button in while the title and bar
 * items drop, and Pop sends content, title and button left to -2600 and lifts the bar items.
 */
using DG.Tweening;
using Game.UI;
using UnityEngine;

public class QuestCompleteTransition : Transition
{
    [SerializeField] private RectTransform _content;
    [SerializeField] private RectTransform _titleRect;
    [SerializeField] private RectTransform _applyBtnRect;

    private UIBarItem _leftBarItem;
    private UIBarItem _middleBarItem;
    private UIBarItem _rightBarItem;

    private Vector2 _targetContentPos;
    private Vector2 _targetTitlePos;
    private float _applyBtnX;

    private Panel _panel;

    public override void Initialize()
    {
        _panel = GetComponent<Panel>();

        // Targets are read before PreInitPush moves these elements, so Initialize has to run
        // first.
        _targetTitlePos = _titleRect.anchoredPosition;
        _applyBtnX = _applyBtnRect.anchoredPosition.x;

        _leftBarItem = _panel.Root.NavigationController.navigationBar.GetItem((int)BarPosition.LeftMain);
        _middleBarItem = _panel.Root.NavigationController.navigationBar.GetItem((int)BarPosition.Middle);
        _rightBarItem = _panel.Root.NavigationController.navigationBar.GetItem((int)BarPosition.RightMain);
        _targetContentPos = _content.anchoredPosition;
    }

    public override void PreInitPush()
    {
        _titleRect.anchoredPosition = new Vector2(_targetTitlePos.x, 200);
        _applyBtnRect.anchoredPosition = new Vector2(2200, _applyBtnRect.anchoredPosition.y);

        _middleBarItem.ParentTransform.anchoredPosition = new Vector2(_middleBarItem.StartParentPosition.x, 200);
        _rightBarItem.ParentTransform.anchoredPosition = new Vector2(_rightBarItem.StartParentPosition.x, 200);
        // The left item keeps its current X, while the middle and right items are reset to
        // StartParentPosition.x.
        _leftBarItem.ParentTransform.anchoredPosition = new Vector2(_leftBarItem.ParentTransform.anchoredPosition.x, 200);
        _content.anchoredPosition = new Vector2(2600, _content.anchoredPosition.y);
    }

    public override Sequence Push
    {
        get
        {
            Sequence sequence = DOTween.Sequence();
            // Two appended 0.1 second tweens make a 0.2 second sequence, so each inserted tween
            // below lasts 0.1 seconds.
            sequence.Append(_content.DOAnchorPosX(_targetContentPos.x, 0.1f));
            sequence.Append(_applyBtnRect.DOAnchorPosX(_applyBtnX, 0.1f));

            sequence.Insert(0, _titleRect.DOAnchorPosY(_targetTitlePos.y, sequence.Duration() / 2));
            sequence.Insert(0, _middleBarItem.ParentTransform.DOAnchorPosY(_middleBarItem.StartParentPosition.y, sequence.Duration() / 2));
            sequence.Insert(0, _rightBarItem.ParentTransform.DOAnchorPosY(_rightBarItem.StartParentPosition.y, sequence.Duration() / 2));
            sequence.Insert(0, _leftBarItem.ParentTransform.DOAnchorPosY(_leftBarItem.StartParentPosition.y, sequence.Duration() / 2));

            return sequence;
        }
    }

    public override Sequence Pop
    {
        get
        {
            Sequence sequence = DOTween.Sequence();

            // The title enters vertically in Push but leaves along X here; all six tweens start at
            // zero and last 0.4 seconds.
            sequence.Insert(0, _titleRect.DOAnchorPosX(-2600, 0.4f));
            sequence.Insert(0, _applyBtnRect.DOAnchorPosX(-2600, 0.4f));
            sequence.Insert(0, _content.DOAnchorPosX(-2600, 0.4f));
            sequence.Insert(0, _middleBarItem.ParentTransform.DOAnchorPosY(200, 0.4f));
            sequence.Insert(0, _rightBarItem.ParentTransform.DOAnchorPosY(200, 0.4f));
            sequence.Insert(0, _leftBarItem.ParentTransform.DOAnchorPosY(200, 0.4f));

            return sequence;
        }
    }
}
