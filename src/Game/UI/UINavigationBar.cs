/*
 * Shows a chosen subset of the serialized bar items by matching their Tag values, and finds an
 * item by tag. SetAvailableItems first hides every item, then shows each one whose Tag appears in
 * the given tags, so each call replaces the visible set instead of adding to it.
 */
using UnityEngine;

namespace Game.UI
{
    public class UINavigationBar : MonoBehaviour
    {
        [SerializeField] private UIBarItem[] _items;
        #region Getters

        public UIBarItem[] Items
        {
            get { return _items; }
        }

        #endregion
        #region Public 

        public void SetAvailableItems(params int[] tags)
        {
            DisableAllItems();
            for (var i = 0; i < _items.Length; i++)
            {
                for (var j = 0; j < tags.Length; j++)
                {
                    // An item whose Tag is listed twice is simply activated twice, with no other
                    // effect.
                    if (_items[i].Tag == tags[j])
                    {
                        _items[i].gameObject.SetActive(true);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the first item with a matching Tag, or null when none match.
        /// </summary>
        public UIBarItem GetItem(int targetTag)
        {
            for (var i = 0; i < _items.Length; i++)
            {
                if (_items[i].Tag == targetTag)
                {
                    return _items[i];
                }
            }

            return null;
        }

        #endregion
        #region Internal

        private void DisableAllItems()
        {
            for (var i = 0; i < _items.Length; i++)
            {
                _items[i].gameObject.SetActive(false);
            }
        }
        
        #endregion
    }
}
