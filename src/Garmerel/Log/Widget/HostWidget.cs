/*
 * Initialize subscribes the cancel and apply buttons to two handlers, and OnDismiss removes those
 * same handlers; Draw does nothing, so the panel keeps whatever its scene setup shows.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Garmerel.Log.Widget
{
    public class HostWidget : HUDWidget
    {
        #region Custom Inspector
        [SerializeField]
        private Button _cancelBtn = null;

        [SerializeField]
        private Button _applyBtn = null;

        [SerializeField]
        private InputField _inputField = null;
        #endregion

        public override void Initialize()
        {
            _cancelBtn.onClick.AddListener(OnCancelClickBtn);
            _applyBtn.onClick.AddListener(OnApplyClickBtn);
        }

        public override void Draw()
        {

        }

        #region Public Methods
        /// <summary>
        /// RemoveListener matches the same method-group delegates that Initialize added, so the
        /// buttons no longer call this widget.
        /// </summary>
        public override void OnDismiss()
        {
            _cancelBtn.onClick.RemoveListener(OnCancelClickBtn);
            _applyBtn.onClick.RemoveListener(OnApplyClickBtn);
        }
        #endregion

        #region Private Methods
        private void OnCancelClickBtn()
        {
        }

        private void OnApplyClickBtn()
        {
        }

        #endregion
    }

}
