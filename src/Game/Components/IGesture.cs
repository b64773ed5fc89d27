/*
 * Callbacks a gesture handler implements for Lean finger down, set, up and swipe events.
 */
using UnityEngine;
using Lean;

namespace Game.Components {
	public interface IGesture {
		void OnFingerDown(LeanFinger finger);
		void OnFingerSet(LeanFinger finger);
		void OnFingerUp(LeanFinger finger);
		void OnFingerSwipe(LeanFinger finger);
	}
}
