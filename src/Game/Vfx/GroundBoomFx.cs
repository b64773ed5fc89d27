/*
 * Pooled ground-impact effect. Play spawns a floor-sparks object from the pool at this position.
 * It then runs a DOTween sequence that scales this object up while fading its material's
 * _TintColor alpha in and then out. When the sequence completes, it recycles both objects.
 * OnPoolRecycle resets the scale to zero, so the next Play grows from nothing.
 */
using UnityEngine;
using Game.Match;
using DG.Tweening;
using Garmerel.Utils;
using Utils.Optimizations;
using Utils;

namespace Game.Vfx
{
    public class GroundBoomFx : MonoBehaviour
    {
        private Material _material;


        void Awake()
        {
            // Reading .material gives this renderer its own material instance, so fades and
            // SetColor affect only this effect.
            _material = GetComponent<MeshRenderer>().material;
        }

        public void OnPoolRecycle()
        {
            transform.localScale = Vector3.zero;
        }
       
        public void Play(float size)
        {
            size *= 4;

            GameObject groundParticle = ObjectPool.Spawn(FastSingleton<GMatch>.Instance.levelController.sparksFloorFx, transform.position, Quaternion.identity);

            var bumgAnim = DOTween.Sequence();

            bumgAnim.Append(transform.DOScale(size, 0.1f));
            bumgAnim.Insert(0, _material.DOFade(1, "_TintColor", 0.1f));
            bumgAnim.Append(_material.DOFade(0, "_TintColor", 0.4f));
            // Example with size 1, which becomes 4 above: the scale reaches 4 at 0.1s as alpha
            // reaches 1. By 0.5s the object has grown to 12 while alpha fades to 0.
            bumgAnim.Insert(0.1f, transform.DOScale(size * 3, 0.4f));
            bumgAnim.OnComplete(() => OnGroundBoomFxComplete(groundParticle));
            bumgAnim.Play();
        }

        public void SetColor(Color color)
        {
            _material.SetColor("_TintColor", color);
        }

        private void OnGroundBoomFxComplete(GameObject groundParticle)
        {                             
              ObjectPool.Recycle(groundParticle);              
              ObjectPool.Recycle(gameObject);
        }
    }
}
