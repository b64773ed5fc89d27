/*
 * A coroutine started in Initialize sets the memory label's text and then waits half a second,
 * repeating for as long as the widget's coroutines run; Draw does nothing.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Garmerel.Log.Widget
{
    public class MemoryWidget : HUDWidget
    {
        #region Custom Inspector
        [SerializeField]
        private Text _memoryText;
        #endregion

        private string _memorySize;

        /// <summary>
        /// Cached once so the loop does not allocate a new wait object every half second.
        /// </summary>
        private readonly WaitForSeconds _waitZFiveSeconds = new WaitForSeconds(0.5F);

        public override void Initialize()
        {
            StartCoroutine(CalculateCoroutine());
        }

        public override void Draw()
        {
        }

        private IEnumerator CalculateCoroutine()
        {
            while (true)
            {
                _memoryText.text = "TODO";

                yield return _waitZFiveSeconds;
            }
        }
    }
}
