/*
 * Brings a round-complete screen in: a background image fades up, a title and description drop
 * from y 200, a continue button rises from y -200 and a middle panel slides from x 2600.
 * PreInitPush records the resting color and positions on every push and then moves the parts to
 * those start offsets; Initialize does nothing.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class RoundCompleteTransition : Game.UI.Transition
{
	[SerializeField] private Image _backgroundImg;
	[SerializeField] private RectTransform _titleRect;
	[SerializeField] private RectTransform _descriptionRect;
	[SerializeField] private RectTransform _continueBtnRect;
	[SerializeField] private RectTransform _middlePanel;

	private Vector2 _targetTitlePos;
	private Vector2 _targetDescriptionPos;

	private float _continueBtnY;

	private float _targetMiddlePanelX;

	private Color _targetBgColor;

	public override void Initialize()
	{
	}

	public override void PreInitPush()
	{
		// Recording has to come before the offsets below, otherwise Push would tween to the offset
		// values.
		_targetBgColor = _backgroundImg.color;
		_targetTitlePos = _titleRect.anchoredPosition;
		_targetDescriptionPos = _descriptionRect.anchoredPosition;
		_continueBtnY = _continueBtnRect.anchoredPosition.y;
		_targetMiddlePanelX = _middlePanel.anchoredPosition.x;

		var color = _targetBgColor;
		color.a = 0f;

		_backgroundImg.color = color;
		_titleRect.anchoredPosition = new Vector2(_targetTitlePos.x, 200f);
		_descriptionRect.anchoredPosition = new Vector2(_targetDescriptionPos.x, 200f);
		_continueBtnRect.anchoredPosition = new Vector2(_continueBtnRect.anchoredPosition.x, -200f);
		_middlePanel.anchoredPosition = new Vector2(2600f, _middlePanel.anchoredPosition.y);
	}

	public override Sequence Push
	{
		get
		{
			Sequence sequence = DOTween.Sequence();

			// The 0.4 s button tween fixes the length; title, description and middle panel take
			// 0.2 s from time 0, and the fade spans the full 0.4 s.
			sequence.Append(_continueBtnRect.DOAnchorPosY(_continueBtnY, 0.4f));
			sequence.Insert(0, _titleRect.DOAnchorPosY(_targetTitlePos.y, sequence.Duration(true) / 2));
			sequence.Insert(0, _descriptionRect.DOAnchorPosY(_targetDescriptionPos.y, sequence.Duration(true) / 2));
			sequence.Insert(0, _middlePanel.DOAnchorPosX(_targetMiddlePanelX, sequence.Duration(true) / 2));
			sequence.Insert(0, _backgroundImg.DOFade(_targetBgColor.a, sequence.Duration(true)));

			return sequence;
		}
	}

	public override Sequence Pop
	{
		get
		{
			Sequence sequence = DOTween.Sequence();

			// Exit moves the title and description left on x instead of back up on y; every tween
			// lasts 0.4 s, the fade included.
			sequence.Insert(0, _titleRect.DOAnchorPosX(-2600f, 0.4f));
			sequence.Insert(0, _descriptionRect.DOAnchorPosX(-2600f, 0.4f));
			sequence.Insert(0, _continueBtnRect.DOAnchorPosY(-200f, 0.4f));
			sequence.Insert(0, _middlePanel.DOAnchorPosX(-2600f, 0.4f));
			sequence.Insert(0, _backgroundImg.DOFade(0f, sequence.Duration()));
			return sequence;
		}
	}
}
