/*
 * Animates a confirm root by sliding and fading it. Initialize takes the CanvasGroup from the root
 * itself, records its alpha and anchored x as targets, then hides the root at x = 2000. Push
 * returns it to those targets over 0.4 s, and Pop slides it to -2000 while fading it out.
 */
using DG.Tweening;
using Game.UI;
using UnityEngine;

public class ConfirmTransition : Transition
{
    [SerializeField] private RectTransform _rootTransform;

    private CanvasGroup _rootCanvasGroup;
    private float _targetBgAlpha;
    private float _targetRootTransformX;

    public override void Initialize()
    {
        // The root must carry a CanvasGroup; without one this field stays null and the alpha read
        // below fails.
        _rootCanvasGroup = _rootTransform.GetComponent<CanvasGroup>();

        _targetBgAlpha = _rootCanvasGroup.alpha;
        _targetRootTransformX = _rootTransform.anchoredPosition.x;

        _rootCanvasGroup.alpha = 0;
        _rootTransform.anchoredPosition = new Vector2(2000, _rootTransform.anchoredPosition.y);
    }

    public override Sequence Push
    {
        get
        {
            Sequence sequence = DOTween.Sequence();
            sequence.Append(_rootTransform.DOAnchorPosX(_targetRootTransformX, 0.4f));
            sequence.Insert(0f, _rootCanvasGroup.DOFade(_targetBgAlpha, sequence.Duration()));
            return sequence;
        }
    }

    public override Sequence Pop
    {
        get
        {
            Sequence sequence = DOTween.Sequence();
            sequence.Append(_rootTransform.DOAnchorPosX(-2000f, 0.4f));
            sequence.Insert(0f, _rootCanvasGroup.DOFade(0, sequence.Duration()));
            return sequence;
        }
    }
}
