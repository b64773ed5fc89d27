/*
 * Panel is a UIView that opens by running Load and then Show. It hides by playing its pop
 * animation and deactivating once that animation reports completion, and it closes by calling
 * OnClose and then destroying its GameObject. Subclasses fill in OnLoad and OnClose. Listeners get
 * OnLoadComplete after OnLoad, and OnShow before the push animation starts.
 */
using UnityEngine;
using Utils.Delegates.Shared;

namespace Game.UI
{
    public class Panel : UIView
    {
        private UIPanelNavigationController _navigationController;
        private Panel _root;
        public UIPanelNavigationController NavigationController { get { return _navigationController; } }
        public Panel Root { get { return _root; } set { _root = value; } }

        /// <summary>
        /// Also makes this panel the controller's rootView, so a null controller throws on the
        /// second assignment.
        /// </summary>
        public void SetNavigationController(UIPanelNavigationController navigationController)
        {
            _navigationController = navigationController;
            _navigationController.rootView = this;
        }

        public override UIManager.UIType UiType{get { return UIManager.UIType.Panel; }}

        public event VoidDelegate OnShow;
        public event VoidDelegate OnLoadComplete;

        public override void Close()
        {
            OnClose();
            Destroy(gameObject);
        }

        /// <summary>
        /// With silent true the object is left inactive, but OnShow still fires and the push
        /// animation is still started.
        /// </summary>
        public override void Show(bool silent = false)
        {
            gameObject.SetActive(!silent);
			if (OnShow != null) {
				OnShow();
			}
			PlayPushAnimation();
        }

        public override void Hide()
        {
            // The handler removes itself in OnPopAnimComplete, so the object is deactivated only
            // after the pop animation finishes.
            OnPopAnimationComplete += OnPopAnimComplete;
            PlayPopAnimation();
        }

        public override void Load(params object[] options)
        {
            OnLoad(options);
            if (OnLoadComplete != null) { OnLoadComplete(); }
        }

        private void OnPopAnimComplete()
        {
            OnPopAnimationComplete -= OnPopAnimComplete;
            gameObject.SetActive(false);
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
