/*
 * Transition for a panel that moves two stats blocks, a page control, two content areas, and the
 * parents of three navigation bar items. Initialize must run first. It takes the Panel on this
 * object, picks bar items 1, 2 and 5 from the root panel's navigation bar, and records the layout
 * positions as targets. PreInitPush parks everything offscreen. Push tweens everything back to the
 * targets, and Pop sends everything out with the content going to -2600, the opposite side from
 * PreInitPush's 2600. Each Push or Pop read builds a new sequence.
 */
using DG.Tweening;
using Game.UI;
using UnityEngine;

public class SummaryStatsTransition : Transition
{
    [SerializeField] private RectTransform _rectUserStats;
    [SerializeField] private RectTransform _rectBestStats;
    [SerializeField] private RectTransform _rectPageControl;
    [SerializeField] private RectTransform _rectContentRoot;
    [SerializeField] private RectTransform _rectUserContent;

	/// <summary>
	/// Read in Initialize and used by Push, so Initialize has to run before PreInitPush moves these
	/// rects.
	/// </summary>
	private float _targetUserStatsY;
	private float _targetBestStatsChestsY;
	private float _targetPageControlY;
	private float _targetContentRootX;
	private float _targetUserContentX;

	private UIBarItem _leftBarItem;
	private UIBarItem _middleBarItem;
	private UIBarItem _rightBarItem;

	private Panel _panel;

    public override void Initialize()
    {
		_panel = GetComponent<Panel>();
		// Needs Root set and a navigation controller assigned to Root; otherwise these lines
		// throw.
		_leftBarItem = _panel.Root.NavigationController.navigationBar.GetItem(1);
		_middleBarItem = _panel.Root.NavigationController.navigationBar.GetItem(2);
		_rightBarItem = _panel.Root.NavigationController.navigationBar.GetItem(5);

		_targetUserStatsY = _rectUserStats.anchoredPosition.y;
		_targetBestStatsChestsY = _rectBestStats.anchoredPosition.y;
		_targetPageControlY = _rectPageControl.anchoredPosition.y;
		_targetContentRootX = _rectContentRoot.anchoredPosition.x;
		_targetUserContentX = _rectUserContent.anchoredPosition.x;
	}

	public override void PreInitPush()
	{
		// Bar items move through their parent transforms, the same ones UIBarItem recorded start
		// positions for.
		_middleBarItem.ParentTransform.anchoredPosition = new Vector2(_middleBarItem.ParentTransform.anchoredPosition.x, 200f);
		_rightBarItem.ParentTransform.anchoredPosition = new Vector2(_rightBarItem.ParentTransform.anchoredPosition.x, 200f);
		_leftBarItem.ParentTransform.anchoredPosition = new Vector2(_leftBarItem.ParentTransform.anchoredPosition.x, 200f);


		_rectUserStats.anchoredPosition = new Vector2(_rectUserStats.anchoredPosition.x, 200f);
		_rectBestStats.anchoredPosition = new Vector2(_rectBestStats.anchoredPosition.x, 200f);

		_rectPageControl.anchoredPosition = new Vector2(_rectPageControl.anchoredPosition.x, -200f);
		// Both content areas start at x=2600, which Push later tweens back to their recorded X.
		_rectUserContent.anchoredPosition = new Vector2(2600, _rectUserContent.anchoredPosition.y);
		_rectContentRoot.anchoredPosition = new Vector2(2600, _rectContentRoot.anchoredPosition.y);
	}

    /// <summary>
    /// The Append has to come first so that Duration() returns 0.4. Each later Insert at time 0
    /// then lasts 0.2 s, and only the user content takes the full 0.4 s.
    /// </summary>
    public override DG.Tweening.Sequence Push
    {
        get
        {
            var seq = DG.Tweening.DOTween.Sequence();
            seq.Append(_rectUserContent.DOAnchorPosX(_targetUserContentX, 0.4f));
            seq.Insert(0, _rectContentRoot.DOAnchorPosX(_targetContentRootX, seq.Duration() / 2));
            seq.Insert(0, _rectPageControl.DOAnchorPosY(_targetPageControlY, seq.Duration() / 2));
            seq.Insert(0, _rectUserStats.DOAnchorPosY(_targetUserStatsY, seq.Duration() / 2));
            seq.Insert(0, _rectBestStats.DOAnchorPosY(_targetBestStatsChestsY, seq.Duration() / 2));
			// Bar parents return to the start Y recorded by UIBarItem, not to a value captured in
			// this class.
			seq.Insert(0, _middleBarItem.ParentTransform.DOAnchorPosY(_middleBarItem.StartParentPosition.y, seq.Duration() / 2));
			seq.Insert(0, _rightBarItem.ParentTransform.DOAnchorPosY(_rightBarItem.StartParentPosition.y, seq.Duration() / 2));
			seq.Insert(0, _leftBarItem.ParentTransform.DOAnchorPosY(_leftBarItem.StartParentPosition.y, seq.Duration() / 2));
			return seq;
        }
    }

    /// <summary>
    /// All eight tweens start at 0 and last 0.4 s: bars and stats go to y=200, the page control to
    /// y=-200, and both content areas to x=-2600.
    /// </summary>
    public override DG.Tweening.Sequence Pop
    {
        get
        {
            var seq = DG.Tweening.DOTween.Sequence();
			const float posY = 200;
            const float duration = 0.4f;
			seq.Insert(0, _middleBarItem.ParentTransform.DOAnchorPosY(posY, duration));
			seq.Insert(0, _rightBarItem.ParentTransform.DOAnchorPosY(posY, duration));
			seq.Insert(0, _leftBarItem.ParentTransform.DOAnchorPosY(posY, duration));
			seq.Insert(0, _rectUserStats.DOAnchorPosY(posY, duration));
			seq.Insert(0, _rectBestStats.DOAnchorPosY(posY, duration));
			seq.Insert(0, _rectPageControl.DOAnchorPosY(-posY, duration));
			seq.Insert(0, _rectUserContent.DOAnchorPosX(-2600, duration));
			seq.Insert(0, _rectContentRoot.DOAnchorPosX(-2600, duration));
			return seq;
        }
    }
}
