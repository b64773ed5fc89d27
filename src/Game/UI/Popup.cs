/*
 * Popup view whose Open runs Load and then Show, activating the object and playing the push
 * animation. Close runs OnClose and plays the pop animation. A handler subscribed in Load pops the
 * popup navigation controller once that animation completes.
 */
using UnityEngine;
using Garmerel.Utils;
using UnityEngine.UI;

namespace Game.UI
{
    public class Popup : UIView
    {
        public Popup() { }

        public override UIManager.UIType UiType
        {
            get { return UIManager.UIType.Popup; }
        }

        public override void Close()
        {
            OnClose();
            PlayPopAnimation();
        }

        public override void Show(bool silent = false)
        {
            gameObject.SetActive(true);
            PlayPushAnimation();
        }

        public override void Hide()
        {
            // Unlike Close, this skips the animation and leaves the navigation stack untouched.
            gameObject.SetActive(false);
        }

        public override void Load(params object[] options)
        {
            OnLoad(options);
            // Without this subscription, a later Close animates but never pops the controller.
            OnPopAnimationComplete += OnPopAnimComplete;
        }

        private void OnPopAnimComplete()
        {
            // Unsubscribes first, so later pop animations do not pop again unless Load subscribes
            // anew.
            OnPopAnimationComplete -= OnPopAnimComplete;
            Singleton<UIManager>.Instance.PopupNavigationController.Pop();
        }

        public override void Open(params object[] options)
        {
            Load(options);
            Show();
        }

        protected virtual void OnLoad(params object[] options) { }
        protected virtual void OnClose() { }
    }
}
