/*
 * Keeps a stack of views above one root view and switches which one is shown. Push hides the
 * previous top, or the root, and shows the new view once that hide animation completes. Pop hides
 * the top view and then shows the next one down, or the root.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Utils.Delegates;

namespace Game.UI
{
	public class UIPanelNavigationController
	{
		public UIView rootView;
		public UINavigationBar navigationBar;
		
		private readonly List<UIView> _views = new List<UIView>();
		private UIView _currentView;

		/// <summary>
		/// A stacked view whose name contains the pushed view's name is reused: the current view
		/// hides and the match shows, with no new entry.
		/// </summary>
		public void Push (UIView pushedView, bool show = true)
		{
			var founded = IsViewInited (pushedView);
			if (founded)
			{
				_currentView.Hide ();
				_currentView = founded;
				founded.Show (false);
			} else
			{
				_currentView = pushedView;
				_views.Add (pushedView);

				// With show false, the view is recorded as current, but nothing is hidden or
				// shown.
				if (show)
				{
					if (_views.Count > 1)
					{ 
						_views [_views.Count - 2].ClearPopAnimActions ();
						_views [_views.Count - 2].OnPopAnimationComplete += OnViewAnimationFinish;
						_views [_views.Count - 2].Hide ();
					} else
					{ 
						rootView.ClearPopAnimActions ();
						rootView.OnPopAnimationComplete += OnViewAnimationFinish;
						rootView.Hide ();
					}
				}
			}
		}

		/// <summary>
		/// Returns false on an empty stack, leaving the root shown.
		/// </summary>
		public bool Pop ()
		{
			bool poped = false;
			if (_views.Count > 0)
			{ 
				_views.Remove (_currentView);
				_currentView.ClearPopAnimActions ();
				_currentView.OnPopAnimationComplete += OnCurrentViewPopAnimationFinish;
				_currentView.Hide ();
				poped = true;
			}

			return poped;
		}

		void OnViewAnimationFinish ()
		{
			_currentView.Show (false);
		}

		void OnCurrentViewPopAnimationFinish ()
		{
			if (_views.Count > 0)
			{ 
				var view = _views [_views.Count - 1];
				_currentView = view;
				view.Show (false);
			} else
			{ 
				_currentView = rootView;
				rootView.Show (false);
			}
		}

		UIView IsViewInited (UIView targetView)
		{
			foreach (var view in _views)
			{
				if (view.name.Contains (targetView.name))
				{
					return view;
				}
			}
			return null;
		}
	}
}
