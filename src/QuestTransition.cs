/*
 * Slides a quest screen's parts in and out with DOTween. Initialize caches the panel, three
 * navigation bar items and the resting anchored positions of four rects. PreInitPush then parks
 * the rects and bar items 200 units up or down, or the content root 2600 units right. Push tweens
 * each part back, and Pop sends each out again. Initialize has to run first, since the bar item
 * fields stay null until it does.
 */
using DG.Tweening;
using UnityEngine;

public class QuestTransition : Game.UI.Transition
{
	[SerializeField] private RectTransform _rectNextQuest;
	[SerializeField] private RectTransform _rectNextQuestDone;
	[SerializeField] private RectTransform _rectPageControl;
	[SerializeField] private RectTransform _rectContentRoot;

	private float _targetRectNextQuestY;
	private float _targetRectNextQuestDoneY;
	private float _targetPageControlY;
	private float _targetContentRootX;

	private Game.UI.UIBarItem _leftBarItem;
	private Game.UI.UIBarItem _middleBarItem;
	private Game.UI.UIBarItem _rightBarItem;

	private Game.UI.Panel _panel;

	public override void Initialize()
	{
		_panel = GetComponent<Game.UI.Panel>();

		// Items 1, 2 and 5 of the root navigation bar move with this panel; Push returns them to
		// each item's own StartParentPosition rather than to a cached value.
		_leftBarItem = _panel.Root.NavigationController.navigationBar.GetItem(1);
		_middleBarItem = _panel.Root.NavigationController.navigationBar.GetItem(2);
		_rightBarItem = _panel.Root.NavigationController.navigationBar.GetItem(5);

		_targetRectNextQuestY = _rectNextQuest.anchoredPosition.y;
		_targetRectNextQuestDoneY = _rectNextQuestDone.anchoredPosition.y;
		_targetPageControlY = _rectPageControl.anchoredPosition.y;
		_targetContentRootX = _rectContentRoot.anchoredPosition.x;
	}

	public override void PreInitPush()
	{
		// Middle and right items get their x reset to StartParentPosition.x, while the left item
		// keeps its current x; all three get y 200.
		_middleBarItem.ParentTransform.anchoredPosition = new Vector2(_middleBarItem.StartParentPosition.x, 200f);
		_rightBarItem.ParentTransform.anchoredPosition = new Vector2(_rightBarItem.StartParentPosition.x, 200f);
		_leftBarItem.ParentTransform.anchoredPosition = new Vector2(_leftBarItem.ParentTransform.anchoredPosition.x, 200f);

		_rectNextQuest.anchoredPosition = new Vector2(_rectNextQuest.anchoredPosition.x, 200f);
		_rectNextQuestDone.anchoredPosition = new Vector2(_rectNextQuestDone.anchoredPosition.x, 200f);
		_rectPageControl.anchoredPosition = new Vector2(_rectPageControl.anchoredPosition.x, -200f);
		_rectContentRoot.anchoredPosition = new Vector2(2600f, _rectContentRoot.anchoredPosition.y);
	}

	public override Sequence Push
	{
		get
		{
			var sequence = DOTween.Sequence();

			// The appended 0.4 s tween sets the sequence length, so each Duration() / 2 below is
			// 0.2 s; the other six start at time 0 and finish halfway while the content keeps
			// sliding.
			sequence.Append(_rectContentRoot.DOAnchorPosX(_targetContentRootX, 0.4f));
			sequence.Insert(0, _rectPageControl.DOAnchorPosY(_targetPageControlY, sequence.Duration() / 2));
			sequence.Insert(0, _rectNextQuest.DOAnchorPosY(_targetRectNextQuestY, sequence.Duration() / 2));
			sequence.Insert(0, _rectNextQuestDone.DOAnchorPosY(_targetRectNextQuestDoneY, sequence.Duration() / 2));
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
			var sequence = DOTween.Sequence();

			// All seven tweens start at 0 and last 0.4 s; the targets mirror PreInitPush except
			// the content root, which leaves left to -2600.
			sequence.Insert(0, _middleBarItem.ParentTransform.DOAnchorPosY(200f, 0.4f));
			sequence.Insert(0, _rightBarItem.ParentTransform.DOAnchorPosY(200f, 0.4f));
			sequence.Insert(0, _leftBarItem.ParentTransform.DOAnchorPosY(200f, 0.4f));

			sequence.Insert(0, _rectNextQuest.DOAnchorPosY(200f, 0.4f));
			sequence.Insert(0, _rectNextQuestDone.DOAnchorPosY(200f, 0.4f));
			sequence.Insert(0, _rectPageControl.DOAnchorPosY(-200f, 0.4f));
			sequence.Insert(0, _rectContentRoot.DOAnchorPosX(-2600f, 0.4f));

			return sequence;
		}
	}
}
