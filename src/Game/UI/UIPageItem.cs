/*
 * Tints the Image on the same object with one of two serialized colors to mark a page indicator
 * active or inactive. Awake caches the Image, so SetActiveFlag relies on Awake having run first.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Game.UI
{
    public class UIPageItem : MonoBehaviour
    {
        #region Component's members

        [SerializeField] private Color _activeColor;
        [SerializeField] private Color _inActiveColor;

        private Image _image;

        #endregion
        #region Unity

        private void Awake()
        {
            _image = GetComponent<Image>();
        }
        
        #endregion
        #region Public

        public void SetActiveFlag(bool active)
        {
            _image.color = active ? _activeColor : _inActiveColor;
        }

        #endregion
    }
}
