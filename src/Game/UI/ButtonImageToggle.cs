/*
 * Two sprite toggles for buttons. Awake hooks the Button's onClick and applies the serialized
 * starting state. Each click flips _isOff, and SetState sets it directly without any click. Every
 * change goes through CheckState, so the icons always match the flag.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Game.UI {

    /// <summary>
    /// The same toggle logic driving two icons at once, each with its own on/off sprite pair.
    /// </summary>
    public class ButtonDoubleImageToggle : MonoBehaviour
    {
        [SerializeField] private Image icon1;
        [SerializeField] private Sprite onState1;
        [SerializeField] private Sprite offState1;
        [SerializeField] private Image icon2;
        [SerializeField] private Sprite onState2;
        [SerializeField] private Sprite offState2;
        private Button _btn;
        [SerializeField] private bool _isOff;

        private void Awake() {
            _btn = GetComponent<Button>();
            _btn.onClick.AddListener(OnBtnClick);

            CheckState();
        }

        private void OnBtnClick() {
            _isOff = !_isOff;

            CheckState();
        }

        private void CheckState() {
            if (_isOff) {
                icon1.sprite = offState1;
                icon2.sprite = offState2;
            } else {
                icon1.sprite = onState1;
                icon2.sprite = onState2;
            }
        }

        /// <summary>
        /// Lets code match the icons to outside state without a click; a call before Awake still
        /// holds, since Awake reapplies the stored flag.
        /// </summary>
        public void SetState(bool isOff) {
            _isOff = isOff;

            CheckState();
        }
    }

    public class ButtonImageToggle : MonoBehaviour
    {
        [SerializeField] private Image icon;
        [SerializeField] private Sprite onState;
        [SerializeField] private Sprite offState;
        private Button _btn;
        [SerializeField] private bool _isOff;
        public bool IsOff { get { return _isOff; } }

        private void Awake() {
            _btn = GetComponent<Button>();
            _btn.onClick.AddListener(OnBtnClick);

            CheckState();
        }

        /// <summary>
        /// Only the sprite changes here; callers needing the new value read IsOff.
        /// </summary>
        private void OnBtnClick() {
            _isOff = !_isOff;

            CheckState();
        }

        private void CheckState() {
            if (_isOff) {
                icon.sprite = offState;
            } else {
                icon.sprite = onState;
            }
        }

        public void SetState(bool isOff) {
            _isOff = isOff;

            CheckState();
        }
    }
}
