/*
 * Supplies a DOTween press animation for a UIButton: four 0.16 s scale steps (1.12, 0.7, 1.1, then
 * 1) run back to back for 0.64 s, and each read of Animation builds a new sequence.
 */
using DG.Tweening;
using Game.UI;
using UnityEngine;

public class LiteButton : UIButton
{
    private const float DELAY = 0.16f;

    public override object Animation
    {
        get
        {
            var seq = DOTween.Sequence();
            seq.Append(transform.DOScale(new Vector3(1.12f, 1.12f, 1.12f), DELAY));
            seq.Append(transform.DOScale(new Vector3(0.7f, 0.7f, 0.7f), DELAY));
            seq.Append(transform.DOScale(new Vector3(1.1f, 1.1f, 1.1f), DELAY));
            seq.Append(transform.DOScale(new Vector3(1f, 1f, 1f), DELAY));
            return seq;
        }
    }

    public override EUIAnimationType UiAnimationType
    {
        get { return EUIAnimationType.DoTween; }
    }
}
