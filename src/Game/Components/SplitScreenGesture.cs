/*
 * Turns the local player's target yaw while a finger is held outside the GUI. Each OnFingerSet
 * call adds or subtracts a fixed step that is read once, at construction, from the remote control
 * data. A finger going down places and shows the HUD touch marker, and a finger going up hides it.
 */
using Game.Match;
using Game.Network.RuntimeData;
using Garmerel.Utils;
using Lean;
using UnityEngine;

namespace Game.Components
{
	/// <summary>
	/// Steers by screen half: a finger held on the right half turns the local player right by
	/// _rotatePower, on the left half left.
	/// </summary>
	public class SplitScreenGesture : IGesture
	{
		private readonly float _rotatePower;

		public SplitScreenGesture()
		{
			// The remote control data must be loaded before this gesture is constructed.
			_rotatePower = RemoteMutableData.controlData.response.control.client.rotatePower;
		}

		public void OnFingerDown(LeanFinger finger)
		{
			if (finger.IsOverGui)
			{
				return;
			}
			FastSingleton<GMatch>.Instance.levelController.uiGameController.touchMarker.transform.position = finger.ScreenPosition;
			FastSingleton<GMatch>.Instance.levelController.uiGameController.touchMarkerImage.enabled = true;
		}

		public void OnFingerSet(LeanFinger finger)
		{
			if (finger.IsOverGui)
			{
				return;
			}
			// The step is applied per call, with no time scaling. A finger exactly on the midline
			// counts as left: with a width of 1080, x = 540 turns left.
			if (finger.ScreenPosition.x > Screen.width / 2f)
			{
				FastSingleton<GMatch>.Instance.levelController.LocalPlayer.TargetYAngle += _rotatePower;
			}
			else
			{
				FastSingleton<GMatch>.Instance.levelController.LocalPlayer.TargetYAngle -= _rotatePower;
			}
		}

		public void OnFingerUp(LeanFinger finger)
		{
			// Unlike the other handlers, this one has no IsOverGui check, so the marker is hidden
			// even when the finger lifts over GUI.
			FastSingleton<GMatch>.Instance.levelController.uiGameController.touchMarkerImage.enabled = false;
		}

		public void OnFingerSwipe(LeanFinger finger)
		{
		}
	}
}
