/*
 * Scrolls a renderer's texture with a coroutine started in Start, adding rate to a stored offset
 * on each of framesPerSecond ticks per second. For example, 60 ticks with a rate of (0, 0.01) move
 * the texture 0.6 per second.
 */
using System.Collections;
using UnityEngine;

namespace Game.Components
{
    public class TextureOffseter : MonoBehaviour {
        public bool isSharedMaterial;
        public float framesPerSecond = 60f;
        public Vector2 rate = new Vector2 (0f, 0f);
        public string texture = "_MainTex";

		private Renderer _mRenderer;
	    private Vector2 _offset = Vector2.zero;

        // Use this for initialization
        private void Start () {
	        _mRenderer = GetComponent <Renderer>();
	        StartCoroutine(UpdateOffset());
        }

        private IEnumerator UpdateOffset() {
            while (true) 
            {
                // While the renderer is disabled the offset does not advance, so scrolling resumes
                // from where it stopped.
                if(_mRenderer.enabled) 
                {
                    _offset += rate;

                    if(isSharedMaterial) 
                    {
                        // sharedMaterial changes every renderer using that material, while
                        // material gives this renderer its own instance.
                        _mRenderer.sharedMaterial.SetTextureOffset (texture, _offset);
                    } 
                    else 
                    {
                        _mRenderer.material.SetTextureOffset (texture, _offset);
                    }
                }
                yield return new WaitForSeconds(1 / framesPerSecond);
            }
        }
    }
}
