/*
 * A singleton that loads UI prefabs from Resources and instantiates them inactive under a named
 * canvas. It keeps two stacks of opened views, one for popups and one for panels, chosen by each
 * view's UiType. Init picks the prefab folder from the name. The *LastOpened methods act on the
 * newest entry of the matching stack, and RemoveOpened and RemoveAllOpened take entries out.
 * OnAwake creates the popup navigation controller that callers use to push popups.
 */
using System;
using System.Collections.Generic;
using Game.Config;
using Game.Managers;
using Garmerel.Utils;
using UnityEngine;

namespace Game.UI
{
    public class UIManager : Singleton<UIManager>
    {
        public enum UIType { Panel, Popup }

        private Canvas _canvas;
        private UIPopupNavigationController _popupNavigationController;
        /// <summary>
        /// Used as stacks: the last element is treated as the topmost open view of its type.
        /// </summary>
        private readonly List<UIView> _openedPopups = new List<UIView>();
        private readonly List<UIView> _openedPanels = new List<UIView>();

        public bool HasOpenPopup { get {return _openedPopups.Count > 0; } }
        public bool HasOpenPanel { get {return _openedPanels.Count > 0; } }
        public UIPopupNavigationController PopupNavigationController { get { return _popupNavigationController; } }

        protected override void OnAwake()
        {
            base.OnAwake();
            _popupNavigationController = new UIPopupNavigationController();
        }

        public void RemoveAllOpened()
        {
            _openedPopups.Clear();
            _openedPanels.Clear();
        }

        public void RemoveOpened(UIView view)
        {
            switch (view.UiType)
            {
                case UIType.Popup:
                    _openedPopups.Remove(view);
                    break;
                case UIType.Panel:
                    _openedPanels.Remove(view);
                    break;
            }
        }

        /// <summary>
        /// Only the closed view's type is used; if the closed view is still last in its list, it is
        /// the one shown again.
        /// </summary>
        public void ShowLastOpened(UIView closedView)
        {
            UIView openedView = null;
            switch (closedView.UiType)
            {
                case UIType.Popup:
                    if (_openedPopups.Count > 0)
                    {
                        openedView = _openedPopups[_openedPopups.Count - 1];
                    }
                    break;
                case UIType.Panel:
                    if (_openedPanels.Count > 0)
                    {
                        openedView = _openedPanels[_openedPanels.Count - 1];
                    }
                    break;
            }
            if (openedView != null)
            {
                openedView.Show();
            }
        }

        /// <summary>
        /// For example, "ShopPanel" maps to "Panels/ShopPanel" and loads Resources path
        /// "UI/Panels/ShopPanel". "Panel" is tested first, so a name containing both words goes to
        /// Panels. A name containing neither returns null without loading anything. The returned
        /// view is inactive and is not added to either opened list.
        /// </summary>
        public UIView Init(string uiName, string canvasName = "Canvas")
        {
            string path
                = uiName.Contains("Panel") ? "Panels/" + uiName
                : uiName.Contains("Popup") ? "Popups/" + uiName
                : null;
			if (path == null) { return null; }

            var uiObject = Instantiate(GetPrefab(path), canvasName);
            if (uiObject == null) { return null; }
            var uiView = uiObject.GetComponent<UIView>();
            return uiView;
        }

        /// <summary>
        /// Closes the top view but does not remove it from the list itself.
        /// </summary>
        public void CloseLastOpened(UIType uiType)
        {
            UIView openedView = null;
            switch (uiType)
            {
                case UIType.Popup:
                    if (_openedPopups.Count > 0)
                    {
                        openedView = _openedPopups[_openedPopups.Count - 1];
                    }
                    break;
                case UIType.Panel:
                    if (_openedPanels.Count > 0)
                    {
                        openedView = _openedPanels[_openedPanels.Count - 1];
                    }
                    break;
            }
            if (openedView != null)
            {
                openedView.Close();
            }
        }

        /// <summary>
        /// Same lookup as ShowLastOpened, but hides the top view instead of showing it.
        /// </summary>
        private void HideLastOpened(UIView closedView)
        {
            UIView openedView = null;
            switch (closedView.UiType)
            {
                case UIType.Popup:
                    if (_openedPopups.Count > 0)
                    {
                        openedView = _openedPopups[_openedPopups.Count - 1];
                    }
                    break;
                case UIType.Panel:
                    if (_openedPanels.Count > 0)
                    {
                        openedView = _openedPanels[_openedPanels.Count - 1];
                    }
                    break;
            }
            if (openedView != null)
            {
                openedView.Hide();
            }
        }

        private void AddOpened(UIView view)
        {
            switch (view.UiType)
            {
                case UIType.Popup:
                    _openedPopups.Add(view);
                    break;
                case UIType.Panel:
                    _openedPanels.Add(view);
                    break;
            }
        }

        /// <summary>
        /// Logs an error and returns null when no prefab exists at "UI/" plus the path.
        /// </summary>
        private Transform GetPrefab(string uiName)
        {
            var goPanel = Resources.Load<Transform>("UI/" + uiName);
            if (goPanel == null)
            {
                Debug.LogError("UI prefab " + uiName + " not found!");
            }
            return goPanel;
        }

		/// <summary>
		/// The clone is parented with worldPositionStays false, so it keeps the prefab's local
		/// layout under the canvas. It is deactivated so it stays hidden until shown.
		/// GameObject.Find returns null when no active object has that name, and the GetComponent
		/// call then throws.
		/// </summary>
		private GameObject Instantiate(Transform prefab, string canvasName) {
			if (prefab == null) { return null; }
			Transform newObject = Transform.Instantiate(prefab);
            _canvas = GameObject.Find(canvasName).GetComponent<Canvas>();
			newObject.SetParent(_canvas.transform, false);
			newObject.gameObject.SetActive(false);
			return newObject.gameObject;
        }
    }
}
