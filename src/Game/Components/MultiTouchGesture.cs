/*
 * Turns touch input into steering and acceleration for the local player. OnFingerDown remembers
 * the finger that brings the touch count to two and shows the touch marker when a touch lands in a
 * side zone. OnFingerSet routes each held finger by the live touch count: one finger turns by full
 * power, and two fingers first start acceleration and then steer at half power. OnFingerUp ends
 * acceleration and hides the marker. _isDoubleTap and _targetFinger carry the two-finger state
 * across these calls.
 */
using Game.Match;
using Lean;
using Garmerel.Utils;
using UnityEngine;
using Game.Managers;
using Game.Network.RuntimeData;

namespace Game.Components
{
	public class MultiTouchGesture : IGesture
	{
		/// <summary>
		/// Read once in the constructor from remote control data, so that data must be loaded
		/// before construction and later changes to it are not picked up.
		/// </summary>
		private readonly float _rotatePower;

		/// <summary>
		/// True while two-finger acceleration runs; set in HandleTwoFingers and cleared in
		/// OnFingerUp.
		/// </summary>
		private bool _isDoubleTap;

		/// <summary>
		/// Cleared only when an acceleration ends, so otherwise it keeps the last finger that made
		/// the count two.
		/// </summary>
		private LeanFinger _targetFinger;

		public MultiTouchGesture()
		{
			_rotatePower = RemoteMutableData.controlData.response.control.client.rotatePower;
		}

		public void OnFingerDown(LeanFinger finger)
		{
			if (finger.IsOverGui)
			{
				return;
			}

			// The finger that makes it two is the one that starts acceleration and then steers.
			if (Input.touchCount == 2)
			{
				_targetFinger = finger;
			}

			if (IsTapZone(finger))
			{
				FastSingleton<GMatch>.Instance.levelController.uiGameController.touchMarker.transform.position = finger.ScreenPosition;
				FastSingleton<GMatch>.Instance.levelController.uiGameController.touchMarkerImage.enabled = true;
			}
		}

		public void OnFingerSet(LeanFinger finger)
		{
			if (finger.IsOverGui)
			{
				return;
			}
			float tapThreshold = LeanTouch.Instance.TapThreshold;
			float swipeThreshold = LeanTouch.Instance.SwipeThreshold;

			// Input.touchCount is Unity's raw count, so three or more fingers fall through both
			// branches and do nothing.
			if (Input.touchCount == 1)
			{
				HandleOneFinger(finger, tapThreshold, swipeThreshold);
			}
			else if (Input.touchCount == 2)
			{
				HandleTwoFingers(finger, tapThreshold);
			}
		}

		public void OnFingerUp(LeanFinger finger)
		{
			// Lifting any finger ends acceleration, not just _targetFinger.
			if (_isDoubleTap)
			{
				_isDoubleTap = false;
				_targetFinger = null;
				FastSingleton<GMatch>.Instance.levelController.LocalPlayer.StopAcceleration();
			}

			// The marker is hidden only for finger indices 0 and 1.
			if (finger.Index == 0 || finger.Index == 1)
			{
				FastSingleton<GMatch>.Instance.levelController.uiGameController.touchMarkerImage.enabled = false;
			}
		}

		public void OnFingerSwipe(LeanFinger finger)
		{
		}

		private void HandleOneFinger(LeanFinger finger, float tapThreshold, float swipeThreshold)
		{
			Vector2 oneFingerDelta = finger.GetScaledSnapshotDelta(tapThreshold);

			HandleOneFingerTap(finger);
		}

		private void HandleOneFingerTap(LeanFinger finger)
		{
			// This runs on every OnFingerSet call, so a held finger keeps turning: with
			// rotatePower 3, ten calls shift TargetYAngle by 30.
			if (IsRightTap(finger))
			{
				FastSingleton<GMatch>.Instance.levelController.LocalPlayer.TargetYAngle += _rotatePower;
				FastSingleton<GMatch>.Instance.levelController.uiGameController.touchMarker.transform.position = finger.ScreenPosition;
				
				// Tutorial events need the finger held for more than one second, and they fire
				// again on each call after that.
				if (TutorialManager.Instance.TutorialAvailable && finger.Age > 1)
				{
					EventManager.Instance.CallOnRightTurnCompleted();
				}
			}
			else if (IsLeftTap(finger))
			{
				FastSingleton<GMatch>.Instance.levelController.LocalPlayer.TargetYAngle -= _rotatePower;
				FastSingleton<GMatch>.Instance.levelController.uiGameController.touchMarker.transform.position = finger.ScreenPosition;
				
				if (TutorialManager.Instance.TutorialAvailable && finger.Age > 1)
				{
					EventManager.Instance.CallOnLeftTurnCompleted();
				}
			}
		}

		private void HandleOneFingerSwipe(LeanFinger finger, Vector2 oneFingerDelta)
		{
			// The sign of the horizontal delta picks the direction, and a delta with zero x turns
			// nothing.
			if (oneFingerDelta.normalized.x > 0)
			{
				FastSingleton<GMatch>.Instance.levelController.uiGameController.touchMarkerImage.enabled = true;
				FastSingleton<GMatch>.Instance.levelController.LocalPlayer.TargetYAngle += _rotatePower;
				FastSingleton<GMatch>.Instance.levelController.uiGameController.touchMarker.transform.position = finger.ScreenPosition;
			}
			else if (oneFingerDelta.normalized.x < 0)
			{
				FastSingleton<GMatch>.Instance.levelController.uiGameController.touchMarkerImage.enabled = true;
				FastSingleton<GMatch>.Instance.levelController.LocalPlayer.TargetYAngle -= _rotatePower;
				FastSingleton<GMatch>.Instance.levelController.uiGameController.touchMarker.transform.position = finger.ScreenPosition;
			}
		}

		private void HandleTwoFingers(LeanFinger finger, float tapThreshold)
		{

			if (_isDoubleTap)
			{
				
				if (_targetFinger != null)
				{
					// Direction comes from _targetFinger's start and last positions, not from the
					// finger passed in, and the turn uses half power, so rotatePower 4 gives 2 per
					// call.
					if (_targetFinger.StartScreenPosition.x < _targetFinger.LastScreenPosition.x)
					{
						FastSingleton<GMatch>.Instance.levelController.LocalPlayer.TargetYAngle += _rotatePower / 2;
						FastSingleton<GMatch>.Instance.levelController.uiGameController.touchMarker.transform.position = _targetFinger.ScreenPosition;
					}
					else if (_targetFinger.StartScreenPosition.x > _targetFinger.LastScreenPosition.x)
					{
						FastSingleton<GMatch>.Instance.levelController.LocalPlayer.TargetYAngle -= _rotatePower / 2;
						FastSingleton<GMatch>.Instance.levelController.uiGameController.touchMarker.transform.position = _targetFinger.ScreenPosition;
					}
					FastSingleton<GMatch>.Instance.levelController.uiGameController.touchMarkerImage.enabled = true;
				}
				else
				{
					FastSingleton<GMatch>.Instance.levelController.uiGameController.touchMarkerImage.enabled = false;
				}
			}
			else
			{
				// Acceleration starts only after the second finger has been held longer than 0.2
				// seconds.
				if (_targetFinger != null && _targetFinger.Age > 0.2f)
				{
					_isDoubleTap = true;
					FastSingleton<GMatch>.Instance.levelController.LocalPlayer.StartAcceleration();
				}
			}
		}

		private bool IsTapZone(LeanFinger finger)
		{
			// With a width of 1000, x above 600 is right and x below 400 is left, while 400 to 600
			// is a dead zone.
			return finger.ScreenPosition.x > Screen.width * 0.6f || finger.ScreenPosition.x < Screen.width * 2f / 5f;
		}

		private bool IsRightTap(LeanFinger finger)
		{
			return finger.ScreenPosition.x > Screen.width * 0.6f;
		}

		private bool IsLeftTap(LeanFinger finger)
		{
			return finger.ScreenPosition.x < Screen.width * 2f / 5f;
		}
	}
}
