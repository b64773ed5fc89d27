/*
 * A meal object in the world. Awake caches its transform and the renderer of its body child;
 * SetRadius scales the meal uniformly and lowers it; two methods switch its map marker's isActive
 * flag.
 */
using Game.Entity;
using Game.Managers;
using Garmerel.Utils;
using UnityEngine;

namespace Game.Pawns
{
    public class Meal : MonoBehaviour
    {
        public Transform body;

        [SerializeField]
        private MapMarker mapMarker;

        private Transform _cachedTransform;
        public MealData data = new MealData();
        private Renderer _renderer;

        public Renderer BodyRenderer
        {
            get { return _renderer; }
        }

        private void Awake()
        {
            _cachedTransform = GetComponent<Transform>();
            // body must be assigned before Awake, because the renderer is read from it here.
            _renderer = body.GetComponent<Renderer>();
        }

        public void SetRadius(float val)
        {
            data.radius = val;

            _cachedTransform.localScale = new Vector3(val, val, val);

            // The drop is relative to the current position: a radius of 0.5 at y 10 gives y 9, and
            // a second call gives y 8.
            _cachedTransform.position = new Vector3(_cachedTransform.position.x, _cachedTransform.position.y - _cachedTransform.localScale.y*2, _cachedTransform.position.z);
        }

        public void ShowMapMarker()
        {
            mapMarker.isActive = true;
        }

        public void HideMapMarker()
        {
            mapMarker.isActive = false;
        }
    }
}
