/*
 * Abstract MonoBehaviour base for UI screens. Subclasses supply the lifecycle methods and UiType,
 * while the base class plays push and pop animations. When UiAnimationType is DoTween, the
 * matching PushAnimation or PopAnimation object is cast to a DOTween Sequence. That sequence gets
 * a completion callback, which raises the matching public event, and is then played. The None and
 * Unity types play nothing.
 */
using Game.UI;
using UnityEngine;
using DG.Tweening;


namespace Game.UI
{
    public abstract class UIView : MonoBehaviour,IView
    {
        public EUIAnimationType UiAnimationType;
        /// <summary>
        /// These are held as object, so with DoTween they must be DOTween Sequences; a value of
        /// another type makes the direct cast throw InvalidCastException.
        /// </summary>
        public object PushAnimation;
        public object PopAnimation;

        public abstract UIManager.UIType UiType { get; }

        #region Push Pop Animations
        public event Utils.Delegates.Shared.VoidDelegate OnPushAnimationComplete;
        public event Utils.Delegates.Shared.VoidDelegate OnPopAnimationComplete;
        public virtual void PlayPushAnimation()
        {
            switch (UiAnimationType)
            {
                case EUIAnimationType.None:
                    break;
                case EUIAnimationType.DoTween:
                    var sequencePushAnim = (DG.Tweening.Sequence) PushAnimation;
                    // DOTween's OnComplete sets the sequence's single completion callback,
                    // replacing any earlier one with this event relay.
                    sequencePushAnim.OnComplete(OnPushAnimActionComplete);
                    sequencePushAnim.Play();
                    break;
                // No animation runs for None or Unity, so OnPushAnimationComplete and
                // OnPopAnimationComplete never fire for those types.
                case EUIAnimationType.Unity:
                    break;
                default:
                    break;
            }
        }
        public virtual void PlayPopAnimation()
        {

            switch (UiAnimationType)
            {
                case EUIAnimationType.None:
                    break;
                case EUIAnimationType.DoTween:
                    var sequencePopAnim = (DG.Tweening.Sequence)PopAnimation;
                    sequencePopAnim.OnComplete(OnPopAnimActionComplete);
                    sequencePopAnim.Play();
                    break;
                case EUIAnimationType.Unity:
                    break;
                default:
                    break;
            }
        }

        internal void OnPopAnimActionComplete()
        {
            if (OnPopAnimationComplete != null)
                OnPopAnimationComplete();
        }

        internal void OnPushAnimActionComplete()
        {
            if (OnPushAnimationComplete != null)
                OnPushAnimationComplete();
        }
        /// <summary>
        /// Assigning null inside the class drops every subscriber at once rather than one handler.
        /// </summary>
        public void ClearPopAnimActions()
        {
            OnPopAnimationComplete = null;
        }
        public void ClearPushAnimActions()
        {
            OnPushAnimationComplete = null;
        }
        #endregion
        public abstract void Close();
        public abstract void Load(params object[] options);
        public abstract void Open(params object[] options);
        abstract public void Show(bool silent = false);
        public abstract void Hide();
    }
}
