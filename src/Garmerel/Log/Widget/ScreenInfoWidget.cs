/*
 * Writes the current screen width and height in pixels into two labels on each Draw call;
 * Initialize does nothing.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Garmerel.Log.Widget
{
    public class ScreenInfoWidget : HUDWidget
    {
        #region Custom Inspector
        [SerializeField]
        private Text _horizontalText = null;

        [SerializeField]
        private Text _verticalText = null;
        #endregion

        public override void Initialize()
        {

        }

        public override void Draw()
        {
            _horizontalText.text = Screen.width.ToString();
            _verticalText.text = Screen.height.ToString();
        }
    }
}
