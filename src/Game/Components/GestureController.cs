/*
 * Sets up touch control for a match. Start replaces the serialized swipe and sensitivity values
 * with control data from RuntimeData, picks a gesture object and hooks LeanTouch finger events to
 * it. It then starts a loop that sends the camera's yaw as a turn packet. OnDestroy drops the
 * finger handlers again.
 */
using System.Collections;
using Game.Network.SerializableData;
using Game.Managers;
using Game.Match;
using Game.Network;
using RuntimeData = Game.Network.RuntimeData;
using Game.User;
using Garmerel.Network;
using Garmerel.Utils;
using UnityEngine;
using Lean;

namespace Game.Components
{
   public class GestureController : MonoBehaviour
   {
      [SerializeField] float _minSwipeMagnitude = 20f;
      [SerializeField] float _maxSwipeMagnitude = 500f;
      [SerializeField] float _touchSensitivity = 5f;

      IGesture _gesture;
      LeanFinger _swipingFinger;
      int _touchTime;
      float _lastApplyAngle;
      float _rotatePower;
      GPTurn _gpTurn;
      NetPacket _cachedTurnGP;
      IEnumerator _sendTurnUpdater;
      readonly WaitForSeconds _waitZZFiveSeconds = new WaitForSeconds(0.05f);

      void Start()
      {
         var clientCtlData = RuntimeData.RemoteMutableData.controlData.response.control.client;
         _minSwipeMagnitude = clientCtlData.minSwipeMagnitude;
         _maxSwipeMagnitude = clientCtlData.maxSwipeMagnitude;
         _touchSensitivity = clientCtlData.touchSensitivity;

         _gpTurn = default(GPTurn);
         _cachedTurnGP = NetPool.Instance.CreatePacket();
         _rotatePower = RuntimeData.RemoteMutableData.controlData.response.control.client.rotatePower;
         _sendTurnUpdater = SendTurnUpdate();

         // RefreshGesture must run before SubscribeTouchManager, which binds the handlers of
         // whatever gesture is current. Calling RefreshGesture later does not rebind them.
         RefreshGesture();
         SubscribeTouchManager();

         StartCoroutine(_sendTurnUpdater);
      }

      void Update()
      {
      }

      void OnDestroy()
      {
         UnsubscribeTouchManager();
      }

      IEnumerator SendTurnUpdate()
      {
         while (true)
         {
            yield return _waitZZFiveSeconds;
            // Every 0.05 seconds the additional camera's yaw is negated and converted to radians,
            // so a yaw of 90 degrees sends about -1.571.
            UpdateTurn(-FastSingleton<GMatch>.Instance.levelController.additionalCamGo.localRotation.eulerAngles.y * Mathf.Deg2Rad);
         }
      }

      public void UpdateTurn(float val)
      {
         _gpTurn.a = val;
         // The angle is stored either way, but the packet is sent only while at least one finger
         // touches the screen.
         if (Input.touchCount > 0)
         {
            Singleton<NetworkClientManager>.Instance.GameServer.Send(_gpTurn.ToPacket());
         }
      }

      public void RefreshGesture()
      {
         // ControlsMode is written as MultiTouch just before the switch reads it.
         LocalData.Instance.ControlsMode = EControlsMode.MultiTouch;

         switch (LocalData.Instance.ControlsMode)
         {
            case EControlsMode.SplitScreen:
               SetGesture(new SplitScreenGesture());
               break;

            case EControlsMode.Swipe:
               SetGesture(new SwipeGesture());
               break;

            case EControlsMode.MultiTouch:
               SetGesture(new MultiTouchGesture());
               break;
         }
      }

      public void SubscribeTouchManager()
      {
         LeanTouch.OnFingerDown += _gesture.OnFingerDown;
         LeanTouch.OnFingerSet += _gesture.OnFingerSet;
         LeanTouch.OnFingerUp += _gesture.OnFingerUp;
         LeanTouch.OnFingerSwipe += _gesture.OnFingerSwipe;
      }

      public void UnsubscribeTouchManager()
      {
         // Assigning null clears every handler on these LeanTouch delegates, not only the ones
         // this controller added.
         LeanTouch.OnFingerDown = null;
         LeanTouch.OnFingerSet = null;
         LeanTouch.OnFingerUp = null;
         LeanTouch.OnFingerSwipe = null;
      }

      void SetGesture(IGesture gesture)
      {
         _gesture = gesture;
      }
   }
}
