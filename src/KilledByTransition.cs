/*
 * Animates a defeat screen. Initialize stores the resting positions of a title, two panels, three
 * buttons and one navigation bar item. PreInitPush moves them off screen: the title and bar item
 * up to y 200, the buttons down to -200, the panels right to x 2600. Push returns them, and Pop
 * scatters them to the left and vertically. PreInitPush needs Initialize to have run first, since
 * it reads the stored title x and bar item.
 */
using DG.Tweening;
using Game.UI;
using UnityEngine;

public class KilledByTransition : Transition
{
    [SerializeField] private RectTransform _titleRect;
    [SerializeField] private RectTransform _enemyPanel;
    [SerializeField] private RectTransform _middlePanel;
    [SerializeField] private RectTransform _exitBtnRect;
    [SerializeField] private RectTransform _questBtnRect;
    [SerializeField] private RectTransform _playBtnRect;

    private UIBarItem _rightBarItem;

    /// <summary>
    /// Stored as a full position because Pop moves the title horizontally while Push only restores
    /// its y.
    /// </summary>
    private Vector2 _targetTitlePos;
    private float _exitBtnY;
    private float _questBtnY;
    private float _playBtnY;
    private float _targetEnemyPanelX;
    private float _targetMiddlePanelX;

    private Panel _panel;

    public override void Initialize()
    {
        _panel = GetComponent<Panel>();

        _targetTitlePos = _titleRect.anchoredPosition;
        _exitBtnY = _exitBtnRect.anchoredPosition.y;
        _questBtnY = _questBtnRect.anchoredPosition.y;
        _playBtnY = _playBtnRect.anchoredPosition.y;
        _rightBarItem = _panel.Root.NavigationController.navigationBar.GetItem(5);
        _targetMiddlePanelX = _middlePanel.anchoredPosition.x;
        _targetEnemyPanelX = _enemyPanel.anchoredPosition.x;
    }

    public override void PreInitPush()
    {
        // Uses the stored x rather than the current one, which undoes the horizontal offset Pop
        // leaves on the title.
        _titleRect.anchoredPosition = new Vector2(_targetTitlePos.x, 200f);
        _exitBtnRect.anchoredPosition = new Vector2(_exitBtnRect.anchoredPosition.x, -200f);
        _questBtnRect.anchoredPosition = new Vector2(_questBtnRect.anchoredPosition.x, -200f);
        _playBtnRect.anchoredPosition = new Vector2(_playBtnRect.anchoredPosition.x, -200f);
        _rightBarItem.ParentTransform.anchoredPosition = new Vector2(_rightBarItem.StartParentPosition.x, 200f);
        _enemyPanel.anchoredPosition = new Vector2(2600f, _enemyPanel.anchoredPosition.y);
        // Both panels start from the same x, even though Push gives them different durations.
        _middlePanel.anchoredPosition = new Vector2(2600f, _middlePanel.anchoredPosition.y);
    }

    public override Sequence Push
    {
        get
        {
            Sequence sequence = DOTween.Sequence();
            sequence.Append(_middlePanel.DOAnchorPosX(_targetMiddlePanelX, 0.4f));
            // Duration() is the 0.4 s of the appended middle panel, so every other element arrives
            // in 0.2 s, halfway through that slide.
            sequence.Insert(0f, _exitBtnRect.DOAnchorPosY(_exitBtnY, sequence.Duration() / 2));
            sequence.Insert(0f, _questBtnRect.DOAnchorPosY(_questBtnY, sequence.Duration() / 2));
            sequence.Insert(0f, _playBtnRect.DOAnchorPosY(_playBtnY, sequence.Duration() / 2));
            sequence.Insert(0f, _titleRect.DOAnchorPosY(_targetTitlePos.y, sequence.Duration() / 2));
            sequence.Insert(0f, _enemyPanel.DOAnchorPosX(_targetEnemyPanelX, sequence.Duration() / 2));
            sequence.Insert(0f, _rightBarItem.ParentTransform.DOAnchorPosY(_rightBarItem.StartParentPosition.y, sequence.Duration() / 2));
            return sequence;
        }
    }

    public override Sequence Pop
    {
        get
        {
            Sequence sequence = DOTween.Sequence();
            // All seven tweens start at 0 and last 0.4 s, so the whole Pop takes 0.4 s.
            sequence.Insert(0f, _titleRect.DOAnchorPosX(-2600f, 0.4f));
            sequence.Insert(0f, _exitBtnRect.DOAnchorPosY(-200f, 0.4f));
            sequence.Insert(0f, _questBtnRect.DOAnchorPosY(-200f, 0.4f));
            sequence.Insert(0f, _playBtnRect.DOAnchorPosY(-200f, 0.4f));
            sequence.Insert(0f, _rightBarItem.ParentTransform.DOAnchorPosY(200f, 0.4f));
            sequence.Insert(0f, _enemyPanel.DOAnchorPosX(-2600f, 0.4f));
            sequence.Insert(0f, _middlePanel.DOAnchorPosX(-2600f, 0.4f));
            return sequence;
        }
    }
}
