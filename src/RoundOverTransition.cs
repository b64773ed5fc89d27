/*
 * Animates a round-over screen with a title, two stat buttons, two stats rects, three bottom
 * buttons and navigation bar item 5. Initialize caches the panel, the bar item and every resting
 * coordinate. PreInitPush moves the top parts to y 200, the bottom buttons to y -200 and the stats
 * rects to x 2600; Push brings them back and Pop sends them away. PreInitPush relies on Initialize
 * having run, because it reads _targetTitlePos and _rightBarItem.
 */
using DG.Tweening;
using UnityEngine;

public class RoundOverTransition : Game.UI.Transition
{
	[SerializeField] private RectTransform _titleRect;
	[SerializeField] private RectTransform _rectUserStatsBtn;
	[SerializeField] private RectTransform _rectBestStatsBtn;
	[SerializeField] private RectTransform _rectUserStats;
	[SerializeField] private RectTransform _rectBestRate;
	[SerializeField] private RectTransform _exitBtnRect;
	[SerializeField] private RectTransform _questBtnRect;
	[SerializeField] private RectTransform _playBtnRect;

	private Vector2 _targetTitlePos;

	private float _targetUserStatsBtnY;
	private float _targetBestStatsBtnY;

	private float _targetUserStatsX;
	private float _targetBestRateX;

	private float _exitBtnY;
	private float _questBtnY;
	private float _playBtnY;

	private Game.UI.UIBarItem _rightBarItem;

	private Game.UI.Panel _panel;

	public override void Initialize()
	{
		// The Panel must sit on the same GameObject; it is used only to reach the navigation bar.
		_panel = GetComponent<Game.UI.Panel>();

		_targetTitlePos = _titleRect.anchoredPosition;
		_exitBtnY = _exitBtnRect.anchoredPosition.y;
		_questBtnY = _questBtnRect.anchoredPosition.y;
		_playBtnY = _playBtnRect.anchoredPosition.y;

		_rightBarItem = _panel.Root.NavigationController.navigationBar.GetItem(5);

		_targetUserStatsBtnY = _rectUserStatsBtn.anchoredPosition.y;
		_targetBestStatsBtnY = _rectBestStatsBtn.anchoredPosition.y;
		_targetUserStatsX = _rectUserStats.anchoredPosition.x;
		_targetBestRateX = _rectBestRate.anchoredPosition.x;
	}

	public override void PreInitPush()
	{
		_titleRect.anchoredPosition = new Vector2(_targetTitlePos.x, 200f);
		// Only the bar item's y changes here; Push restores that y from StartParentPosition, not
		// from a cached value.
		_rightBarItem.ParentTransform.anchoredPosition = new Vector2(_rightBarItem.ParentTransform.anchoredPosition.x, 200f);
		_exitBtnRect.anchoredPosition = new Vector2(_exitBtnRect.anchoredPosition.x, -200f);
		_questBtnRect.anchoredPosition = new Vector2(_questBtnRect.anchoredPosition.x, -200f);
		_playBtnRect.anchoredPosition = new Vector2(_playBtnRect.anchoredPosition.x, -200f);

		_rectUserStatsBtn.anchoredPosition = new Vector2(_rectUserStatsBtn.anchoredPosition.x, 200f);
		_rectBestStatsBtn.anchoredPosition = new Vector2(_rectBestStatsBtn.anchoredPosition.x, 200f);
		_rectUserStats.anchoredPosition = new Vector2(2600f, _rectUserStats.anchoredPosition.y);
		_rectBestRate.anchoredPosition = new Vector2(2600f, _rectBestRate.anchoredPosition.y);
	}

	public override Sequence Push
	{
		get
		{
			var sequence = DOTween.Sequence();

			// The user stats slide is the only appended tween, so the sequence is 0.4 s and each
			// Duration() / 2 gives 0.2 s; the other eight tweens start at 0 and finish halfway
			// through it.
			sequence.Append(_rectUserStats.DOAnchorPosX(_targetUserStatsX, 0.4f));

			sequence.Insert(0, _exitBtnRect.DOAnchorPosY(_exitBtnY, sequence.Duration() / 2));
			sequence.Insert(0, _questBtnRect.DOAnchorPosY(_questBtnY, sequence.Duration() / 2));
			sequence.Insert(0, _playBtnRect.DOAnchorPosY(_playBtnY, sequence.Duration() / 2));

			sequence.Insert(0, _rectBestRate.DOAnchorPosX(_targetBestRateX, sequence.Duration() / 2));

			sequence.Insert(0, _rectUserStatsBtn.DOAnchorPosY(_targetUserStatsBtnY, sequence.Duration() / 2));
			sequence.Insert(0, _titleRect.DOAnchorPosY(_targetTitlePos.y, sequence.Duration() / 2));
			sequence.Insert(0, _rectBestStatsBtn.DOAnchorPosY(_targetBestStatsBtnY, sequence.Duration() / 2));

			sequence.Insert(0, _rightBarItem.ParentTransform.DOAnchorPosY(_rightBarItem.StartParentPosition.y, sequence.Duration() / 2));
			return sequence;
		}
	}

	public override Sequence Pop
	{
		get
		{
			var sequence = DOTween.Sequence();

			// All nine tweens run 0.4 s from time 0. The title leaves left to -2600 on x though it
			// entered on y, and both stats rects leave left, opposite to their entry from x 2600.
			sequence.Insert(0, _titleRect.DOAnchorPosX(-2600f, 0.4f));
			sequence.Insert(0, _exitBtnRect.DOAnchorPosY(-200f, 0.4f));
			sequence.Insert(0, _questBtnRect.DOAnchorPosY(-200f, 0.4f));
			sequence.Insert(0, _playBtnRect.DOAnchorPosY(-200f, 0.4f));

			sequence.Insert(0, _rightBarItem.ParentTransform.DOAnchorPosY(200f, 0.4f));
			sequence.Insert(0, _rectUserStatsBtn.DOAnchorPosY(200f, 0.4f));
			sequence.Insert(0, _rectBestStatsBtn.DOAnchorPosY(200f, 0.4f));

			sequence.Insert(0, _rectUserStats.DOAnchorPosX(-2600f, 0.4f));

			sequence.Insert(0, _rectBestRate.DOAnchorPosX(-2600f, 0.4f));
			return sequence;
		}
	}
}
