/*
 * Shows the average interval between tick-or-sync events and how many arrived in the last second.
 * OnTickOrSyncReceived writes each interval in milliseconds and its arrival time into the same
 * slot of two 20-entry ring buffers. A coroutine started in Initialize reads both buffers once a
 * second to refresh the label, and OnDismiss removes the event handler.
 */
using Game.Managers;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Garmerel.Log.Widget
{
    public class AverageTickWidget : HUDWidget
    {
        #region Custom Inspector
        [SerializeField]
        private Text _timeLabel;
        #endregion

        private float[] _deltas = new float[20];
        private int _deltaIndex;
        private float _lastTime;

        private float[] _stemps = new float[20];

        private readonly WaitForSeconds _waitSecond = new WaitForSeconds(1F);

        public override void Initialize()
        {
            EventManager.OnTickOrSyncReceived += OnTickOrSyncReceived;

            StartCoroutine(CalculateAverageTime());
        }

        #region Public Methods
        public override void OnDismiss()
        {
            base.OnDismiss();

            EventManager.OnTickOrSyncReceived -= OnTickOrSyncReceived;
        }

        public override void Draw()
        {
        }
        #endregion

        private IEnumerator CalculateAverageTime()
        {
            while (true)
            {
                yield return _waitSecond;

                var sum = 0F;
                var stampsSum = 0;
                for (var i = 0; i < _deltas.Length; i++)
                {
                    sum += _deltas[i];

                    if (_stemps[i] > Time.time - 1F)
                        stampsSum++;
                }

                // Divides by all 20 slots, so until 20 events have arrived the empty slots count
                // as zero and pull the average down; e.g. four 50 ms intervals show 10ms.
                var average = sum / _deltas.Length;
                _timeLabel.text = (Mathf.RoundToInt(average) + "ms / " + stampsSum);
            }
        }

        private void OnTickOrSyncReceived()
        {
            // _lastTime starts at zero, so the first interval equals the whole Time.time at that
            // event.
            _deltas[_deltaIndex] = (Time.time - _lastTime) * 1000;
            _lastTime = Time.time;

            _stemps[_deltaIndex] = Time.time;
            
            // 19 is the last slot of the 20-entry arrays; resizing the arrays needs this bound
            // changed to match.
            if (_deltaIndex < 19)
                _deltaIndex++;
            else
                _deltaIndex = 0;
        }
    }
}
