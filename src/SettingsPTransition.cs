/*
 * Animates a settings screen: sound, music and quality rects slide in one after another from the
 * right while navigation bar items 1, 2 and 5 drop back from y 200. Initialize caches the panel,
 * the bar items and the resting x values; PreInitPush stages the start positions before each Push.
 * Pop does not move the three setting rects itself; it slides the top buttons panel to -2600 and
 * lifts the bar items.
 */
using DG.Tweening;
using UnityEngine;

public class SettingsPTransition : Game.UI.Transition
{
	[SerializeField] private RectTransform _topButtonsPanel;
	[SerializeField] private RectTransform _rectSound;
	[SerializeField] private RectTransform _rectMusic;
	[SerializeField] private RectTransform _rectQuality;

	private Game.UI.UIBarItem _leftBarItem;
	private Game.UI.UIBarItem _middleBarItem;
	private Game.UI.UIBarItem _rightBarItem;

	private Game.UI.Panel _panel;

	private float _targetSoundBtnX;
	private float _targetMusicBtnX;
	private float _targetQualityBtnX;

	private float _targetTopPanelX;

	public override void Initialize()
	{
		_panel = GetComponent<Game.UI.Panel>();

		_leftBarItem = _panel.Root.NavigationController.navigationBar.GetItem(1);
		_middleBarItem = _panel.Root.NavigationController.navigationBar.GetItem(2);
		_rightBarItem = _panel.Root.NavigationController.navigationBar.GetItem(5);

		_targetSoundBtnX = _rectSound.anchoredPosition.x;
		_targetMusicBtnX = _rectMusic.anchoredPosition.x;
		_targetQualityBtnX = _rectQuality.anchoredPosition.x;
		_targetTopPanelX = _topButtonsPanel.anchoredPosition.x;
	}

	public override void PreInitPush()
	{
		// Puts the top buttons panel back at its cached x, which Pop leaves at -2600; without this
		// a second push would keep it off-screen.
		_topButtonsPanel.anchoredPosition = new Vector2(_targetTopPanelX, _topButtonsPanel.anchoredPosition.y);
		_middleBarItem.ParentTransform.anchoredPosition = new Vector2(_middleBarItem.StartParentPosition.x, 200f);
		_rightBarItem.ParentTransform.anchoredPosition = new Vector2(_rightBarItem.StartParentPosition.x, 200f);
		_leftBarItem.ParentTransform.anchoredPosition = new Vector2(_leftBarItem.ParentTransform.anchoredPosition.x, 200f);

		_rectSound.anchoredPosition = new Vector2(2470f, _rectSound.anchoredPosition.y);
		_rectMusic.anchoredPosition = new Vector2(2840f, _rectMusic.anchoredPosition.y);
		_rectQuality.anchoredPosition = new Vector2(2840f, _rectQuality.anchoredPosition.y);
	}

	public override Sequence Push
	{
		get
		{
			Sequence sequence = DOTween.Sequence();

			// Appends run back to back: sound 0 to 0.18 s, music 0.18 to 0.38 s, quality 0.38 to
			// 0.64 s. The sequence is then 0.64 s, so the bar items below each take 0.32 s from
			// time 0.
			sequence.Append(_rectSound.DOAnchorPosX(_targetSoundBtnX, 0.18f));
			sequence.Append(_rectMusic.DOAnchorPosX(_targetMusicBtnX, 0.2f));
			sequence.Append(_rectQuality.DOAnchorPosX(_targetQualityBtnX, 0.26f));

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

			// Four 0.4 s tweens from time 0, so the exit lasts 0.4 s, shorter than the 0.64 s
			// entry.
			sequence.Insert(0, _topButtonsPanel.DOAnchorPosX(-2600f, 0.4f));
			sequence.Insert(0, _middleBarItem.ParentTransform.DOAnchorPosY(200f, 0.4f));
			sequence.Insert(0, _rightBarItem.ParentTransform.DOAnchorPosY(200f, 0.4f));
			sequence.Insert(0, _leftBarItem.ParentTransform.DOAnchorPosY(200f, 0.4f));
			return sequence;
		}
	}
}
