/*
 * Animates an alert root in and out. Initialize captures the designed canvas-group alpha and
 * anchored x, then parks the root invisible at x = 2000. Push slides it back to the stored x and
 * fades it to the stored alpha at the same time. Pop sends it past the left edge at -2000 while
 * fading to zero.
 */
using DG.Tweening;
using Game.UI;
using UnityEngine;

public class AlertTransition : Transition
{
    [SerializeField] private RectTransform _rootTransform;
    [SerializeField] private CanvasGroup _rootCanvasGroup;

    private float _targetBgAlpha;
    private float _targetRootTransformX;

    public override void Initialize()
    {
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
            // Inserted at time 0 with the sequence's current length of 0.4 s, so the fade and the
            // slide run side by side.
            sequence.Insert(0f, _rootCanvasGroup.DOFade(0, sequence.Duration()));
            return sequence;
        }
    }
}
