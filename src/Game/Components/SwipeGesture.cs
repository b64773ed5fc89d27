/*
 * Turns the local player by a fixed step on each frame that a single finger, held away from the
 * UI, moves sideways, and moves the touch marker to that finger. Lifting the finger hides the
 * marker.
 */
using Game.Match;
using Game.Network.RuntimeData;
using Garmerel.Utils;
using Lean;
using UnityEngine;

namespace Game.Components
{
	/// <summary>
	/// Steers by a one-finger drag: while the finger moves right or left, the local player turns
	/// that way by _rotatePower.
	/// </summary>
	public class SwipeGesture : IGesture
	{
		private readonly float _rotatePower;

		public SwipeGesture()
		{
			_rotatePower = RemoteMutableData.controlData.response.control.client.rotatePower;
		}

		public void OnFingerDown(LeanFinger finger)
		{
		}

		public void OnFingerSet(LeanFinger finger)
		{
			// Touches over the UI and any touch with more than one finger do not steer.
			if (finger.IsOverGui || Input.touchCount != 1)
			{
				return;
			}
			Vector2 delta = finger.GetScaledSnapshotDelta(LeanTouch.Instance.TapThreshold);
			// Only the sign of the sideways movement counts. Each frame adds or subtracts the same
			// _rotatePower, whatever the length of the drag. A still or purely vertical finger
			// returns before the marker is shown.
			if (delta.normalized.x > 0)
			{
				FastSingleton<GMatch>.Instance.levelController.LocalPlayer.TargetYAngle += _rotatePower;
			}
			else if (delta.normalized.x < 0)
			{
				FastSingleton<GMatch>.Instance.levelController.LocalPlayer.TargetYAngle -= _rotatePower;
			}
			else
			{
				return;
			}
			FastSingleton<GMatch>.Instance.levelController.uiGameController.touchMarker.transform.position = finger.ScreenPosition;
			FastSingleton<GMatch>.Instance.levelController.uiGameController.touchMarkerImage.enabled = true;
		}

		public void OnFingerUp(LeanFinger finger)
		{
			FastSingleton<GMatch>.Instance.levelController.uiGameController.touchMarkerImage.enabled = false;
		}

		public void OnFingerSwipe(LeanFinger finger)
		{
		}
	}
}
