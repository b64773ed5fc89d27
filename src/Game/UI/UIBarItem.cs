/*
 * Caches this item's RectTransform and its parent's RectTransform, with both anchored positions as
 * first read, so transitions can move an item's parent and return it to its start. The cache fills
 * in Awake, or lazily on the first ParentTransform read if that comes earlier.
 */
using UnityEngine;

namespace Game.UI
{
	public class UIBarItem : MonoBehaviour
	{
		public int Tag;
		private RectTransform _rectTransform;
		private Vector2 _startPos;

		private RectTransform _parentRectTransform;
		private Vector2 _startParentPos;

		public Vector2 StartPosition { get { return _startPos; } }
		public Vector2 StartParentPosition { get { return _startParentPos; } }
		public RectTransform ParentTransform { get { if (_rectTransform == null) { RefreshData(); } return _parentRectTransform; } }

		void Awake()
		{
			if (_rectTransform == null) { RefreshData(); }
		}

		/// <summary>
		/// Throws if the object has no parent, because transform.parent is dereferenced directly.
		/// </summary>
		void RefreshData()
		{
			_rectTransform = GetComponent<RectTransform>();
			_startPos = _rectTransform.anchoredPosition;

			_parentRectTransform = transform.parent.GetComponent<RectTransform>();
			_startParentPos = _parentRectTransform.anchoredPosition;
		}
	}
}
