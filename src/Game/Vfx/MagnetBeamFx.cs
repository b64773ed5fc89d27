using UnityEngine;
using Utils.Optimizations;

namespace Game.Vfx
{
    /// <summary>
    /// Beam from a magnet-buffed player to the meal it pulls in: the beam object is stretched
    /// along its forward axis between the two points.
    /// </summary>
    public class MagnetBeamFx : MonoBehaviour
    {
        public Transform beam;

        public void Play(Vector3 from, Vector3 to)
        {
            Vector3 delta = to - from;
            beam.position = from + delta / 2f;
            if (delta != Vector3.zero)
            {
                beam.rotation = Quaternion.LookRotation(delta);
            }
            beam.localScale = new Vector3(beam.localScale.x, beam.localScale.y, delta.magnitude);
            beam.gameObject.SetActive(true);
        }

        /// <summary>
        /// Hides the beam and returns this effect to its pool.
        /// </summary>
        public void Stop()
        {
            beam.gameObject.SetActive(false);
            ObjectPool.Recycle(this);
        }
    }
}
