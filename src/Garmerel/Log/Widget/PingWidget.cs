/*
 * Measures round-trip time to the game server. Every two seconds the coroutine records Time.time
 * and sends a ping packet, and OnPingReceived turns the time since that stamp into milliseconds
 * for the label. The packet object is built once in Initialize and reused for each send, and
 * OnDismiss removes the event handler.
 */
using System.Collections;
using Game.Managers;
using Game.Network.SerializableData;
using UnityEngine;
using UnityEngine.UI;

namespace Garmerel.Log.Widget
{

    public class PingWidget : HUDWidget
    {
        #region Custom Inspector
        [SerializeField]
        private Text _pingLabel;
        #endregion

        private float _startCheckTime;

        private GPPing _gpPing;

        private readonly WaitForSeconds _waitTwoSeconds = new WaitForSeconds(2F);

        #region Public Methods
        public override void Initialize()
        {
            _gpPing = new GPPing();

            EventManager.OnPingReceived += OnPingReceived;

            StartCoroutine(CalculatePing());
        }

        public override void Draw()
        {
        }
        #endregion

        private IEnumerator CalculatePing()
        {
            while (true)
            {
                yield return _waitTwoSeconds;

                _startCheckTime = Time.time;

                Garmerel.Utils.Singleton<NetworkClientManager>.Instance.GameServer.Send(_gpPing.ToPacket());
            }
        }

        private void OnPingReceived()
        {
            // Time.time is the frame's start time, so the result moves in frame steps; e.g. sent
            // at 10.0 and received at 10.085 gives 85ms.
            var deltaMs = Time.time - _startCheckTime;
            var ms = Mathf.RoundToInt(deltaMs * 1000F);

            _pingLabel.text = ms + "ms";
        }

        #region Overrides of HUDWidget
        public override void OnDismiss()
        {
            base.OnDismiss();

            EventManager.OnPingReceived -= OnPingReceived;
        }
        #endregion
    }

}
