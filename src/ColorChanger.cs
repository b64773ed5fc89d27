/*
 * Fades the color property named by propertyName, starting from the color read in Start and ending
 * at targetColor, over transitionTime seconds. It writes through a MaterialPropertyBlock, and
 * InvokeUpdateColor sets the duration and starts the fade.
 */
using System.Collections;
using UnityEngine;

public class ColorChanger : MonoBehaviour 
{ 
   public Color targetColor;
   Renderer _mRenderer;
   MaterialPropertyBlock _block;
   Color _currentColor;
   public float transitionTime = 4.0f;
   public string propertyName = "_TintColor";

   void Start()
   {
      _block = new MaterialPropertyBlock ();
      _mRenderer = GetComponent<Renderer> ();
      _currentColor = _mRenderer.material.GetColor(propertyName);
   }

   IEnumerator UpdateColor()
   {
      while (true) 
      {
         float transitionRate = 0f;
         while (transitionRate < 1f)
         {
            // Reading the block first keeps any other properties already set on the renderer.
            _mRenderer.GetPropertyBlock (_block);
            _block.SetColor (propertyName, Color.Lerp (_currentColor, targetColor, transitionRate));
            _mRenderer.SetPropertyBlock (_block);
            // Each frame adds frame time over duration, so 4 seconds at 60 frames per second adds
            // about 0.0042, which is about 240 frames. A duration of 0 makes the step infinite and
            // ends the fade after one frame.
            transitionRate += Time.deltaTime / transitionTime;
            yield return null;
         }
         yield break;
      }
   }

   public void InvokeUpdateColor(float duration)
   {
      transitionTime = duration;
      StartCoroutine(UpdateColor());
   }
}
