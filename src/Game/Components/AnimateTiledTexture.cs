/*
 * Plays a sprite-sheet animation. The main texture is scaled to one cell of a columns-by-rows
 * grid, and the offset moves to the next cell framesPerSecond times a second.
 */
using System.Collections;
using UnityEngine;

namespace Game.Components
{
   public class AnimateTiledTexture : MonoBehaviour
   {
      int _index;
      Renderer _cachedRenderer;

      public int columns = 2;
      
      public int rows = 2;

      public float framesPerSecond = 10f;

      void OnEnable()
      {
         _cachedRenderer = GetComponent<Renderer>();

         StartCoroutine(UpdateTiling());

         Vector2 size = new Vector2(1f/columns, 1f/rows);
         _cachedRenderer.material.SetTextureScale("_MainTex", size);
      }

      IEnumerator UpdateTiling()
      {
         while (true)
         {
            _index++;
            if (_index >= rows * columns)
               _index = 0;
            
            // With 2 columns and 2 rows, index 3 gives x = 1.5 - 1 = 0.5 and y = 1 - 1/2 = 0.5.
            // The index is raised before use, so cell 0 appears only after wrapping.
            var offset = new Vector2((float)_index/columns - _index/columns, 1 - (float)(_index/columns)/(float)rows);
            _cachedRenderer.sharedMaterial.SetTextureOffset("_MainTex", offset);
   
            yield return new WaitForSeconds(1f / framesPerSecond);
         }
      }
   }
}
