/*
 * Slides a root rect in from the right while fading it up, and out to the left while fading down.
 * Initialize finds the CanvasGroup on the root's own GameObject, records its alpha and x, then
 * hides it at alpha 0 and x 2000; Push tweens back to the recorded values over 0.4 s.
 */
using DG.Tweening;
using UnityEngine;

public class SettingsTransition : Game.UI.Transition
{
	[SerializeField] private RectTransform _rootTransform;
	private CanvasGroup _rootCanvasGroup;

	private float _targetBgAlpha;
	private float _targetRootTransformX;

	public override void Initialize()
	{
		_rootCanvasGroup = _rootTransform.GetComponent<CanvasGroup>();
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
