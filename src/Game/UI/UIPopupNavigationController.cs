/*
 * Keeps a stack of popup views where only the top one is visible. Pushing hides the previous top
 * before adding the new view. Popping destroys the current view's GameObject and re-shows the view
 * beneath it, if there is one.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Game.UI
{
	public class UIPopupNavigationController
	{

		UIView _currentView;
		List<UIView> _views = new List<UIView>();

		public UIPopupNavigationController()
		{

		}

		public void Push(UIView pushedView, bool show = true)
		{
			UIView currentView = null;

			if (_views.Count > 0)
				currentView = _views[_views.Count - 1];

			if (currentView != null)
				currentView.Hide();

			_currentView = pushedView;
			_views.Add(pushedView);

			// With show false, the view becomes current but stays hidden.
			if(show)
				pushedView.Show();

		}

		public bool Pop()
		{
			bool result = false;
			if (_views.Count > 0)
			{
				_views.Remove(_currentView);

				GameObject.Destroy(_currentView.gameObject);

				if (_views.Count > 0)
				{
					var top = _views[_views.Count - 1];
					_currentView = top;
					top.Show(false);
				}
				else
				{
					GameObject.Destroy(_currentView.gameObject);
					_currentView = null;
				}

				// Returns false only when the stack was already empty.
				result = true;
			}
			return result;
		}
	}
}
