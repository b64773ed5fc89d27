using Game.Pawns;
using UnityEngine;

namespace Game.UI
{
    /// <summary>
    /// The minimap: each frame it places the marker of every shown MapMarker at the meal's offset
    /// from playerTransform on the ground plane, north up.
    /// </summary>
    public class MapCanvasController : MonoBehaviour
    {
        public Transform playerTransform;

        [SerializeField]
        private float _mapUnitsPerWorldUnit = 1f;

        private void Update()
        {
            if (playerTransform == null)
            {
                return;
            }
            Vector3 center = playerTransform.position;
            for (int i = 0; i < MapMarker.Shown.Count; i++)
            {
                MapMarker marker = MapMarker.Shown[i];
                Vector3 offset = marker.transform.position - center;
                marker.Icon.localPosition = new Vector3(offset.x, offset.z, 0f) * _mapUnitsPerWorldUnit;
            }
        }
    }
}
