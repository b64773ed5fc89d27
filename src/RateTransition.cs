/*
 * Slides a root rect in from the right while fading its canvas group up, and reverses that on
 * exit. Initialize records the resting x and alpha, then hides the root at x 2000 with alpha 0, so
 * Push tweens toward the recorded values.
 */
using DG.Tweening;
using UnityEngine;

public class RateTransition : Game.UI.Transition
{
	[SerializeField] private RectTransform _rootTransform;
	[SerializeField] private CanvasGroup _rootCanvasGroup;

	private float _targetBgAlpha;
	private float _targetRootTransformX;

	public override void Initialize()
	{
		_targetBgAlpha = _rootCanvasGroup.alpha;
		_targetRootTransformX = _rootTransform.anchoredPosition.x;

		_rootCanvasGroup.alpha = 0f;
		_rootTransform.anchoredPosition = new Vector2(2000f, _rootTransform.anchoredPosition.y);
	}

	public override Sequence Push
	{
		get
		{
			var sequence = DOTween.Sequence();

			sequence.Append(_rootTransform.DOAnchorPosX(_targetRootTransformX, 0.4f));
			// With the single 0.4 s slide, Duration(true) makes the fade run the full 0.4 s
			// alongside it.
			sequence.Insert(0, _rootCanvasGroup.DOFade(_targetBgAlpha, sequence.Duration(true)));

			return sequence;
		}
	}

	public override Sequence Pop
	{
		get
		{
			var sequence = DOTween.Sequence();

			sequence.Append(_rootTransform.DOAnchorPosX(-2000f, 0.4f));
			sequence.Insert(0, _rootCanvasGroup.DOFade(0f, sequence.Duration()));

			return sequence;
		}
	}
}
