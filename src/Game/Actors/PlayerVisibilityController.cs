using DG.Tweening;
using UnityEngine;

namespace Game.Actors
{
    /// <summary>
    /// 플레이어 닉네임 가시성 제어기
    /// </summary>
    public class PlayerVisibilityController : MonoBehaviour
    {
        private Canvas _nicknameCanvas;
        private Player _player;
        private RectTransform _textRect;
        private const float _yOffset = 1f;
        private bool _isInitialize;
        private bool _isVisible;

        /// <summary>
        /// enabled is set to true here, but Update still does nothing until OnBecameVisible sets
        /// _isVisible.
        /// </summary>
        public void Initialize(Player player, Canvas nicknameCanvas, RectTransform nicknameTextRect) {
            _nicknameCanvas = nicknameCanvas;
            _textRect = nicknameTextRect;
            _player = player;
            _isInitialize = true;

            enabled = true;
        }

        /// <summary>
        /// Renderer가 카메라에 의해 렌더링되지 않을 때 호출되는 함수
        /// 카메라 가시성 범위를 벗어났을 때 이름표를 비활성화 함
        /// 가시성 범위 밖 전체 이름표를 Update문에서 매번 계산하는 것보다 가시성 범위 내의 오브젝트들만 이름표 위치 update.
        /// </summary>
        private void OnBecameInvisible()
        {
            _isVisible = false;
            // Turning the component off stops Update while off screen; OnBecameVisible turns it
            // back on.
            enabled = false; // reduce usage cost

            if (_textRect)
            {
                _textRect.transform.position = new Vector3(9999, 9999, 9999);
            }
        }

        private void OnBecameVisible()
        {
            _isVisible = true;
            enabled = true;
        }

        private void Update()
        {
            if (!_isInitialize || !_isVisible) return;
            
            var distance = (_player.transform.position - Camera.main.transform.position).magnitude;
            var textPosition = new Vector3(_player.transform.position.x, _player.transform.position.y + _yOffset, _player.transform.position.z);

            Vector3 screenPos = Camera.main.WorldToScreenPoint(textPosition);
            _textRect.transform.position = screenPos;
            
            // Beyond 40 units from the camera, the tag is parked off screen even though it is
            // visible.
            if (distance > 40f) _textRect.transform.position = new Vector3(9999, 9999, 9999);
        }
    }
}
