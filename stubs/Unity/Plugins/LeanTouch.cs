// Stand-in for old Lean Touch (namespace Lean): LeanTouch reads Input's touches every Update and
// raises OnFingerDown (new finger), OnFingerSet (every frame while down, the first one included),
// OnFingerSwipe (on release, when the finger moved more than SwipeThreshold pixels within the last
// TapThreshold seconds) and OnFingerUp (on release). The stand-in screen has no DPI, so the DPI
// scaling factor of the "scaled" deltas is 1.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Lean
{
    public class LeanTouch : MonoBehaviour
    {
        public static LeanTouch Instance;
        public static Action<LeanFinger> OnFingerDown, OnFingerSet, OnFingerUp, OnFingerSwipe;

        public float TapThreshold = 0.2f;
        public float SwipeThreshold = 50f;

        readonly Dictionary<int, LeanFinger> _fingers = new();

        void OnEnable() => Instance = this;

        void OnDisable()
        {
            if (Instance == this) Instance = null;
        }

        void Update()
        {
            var seen = new HashSet<int>();
            var up = new List<LeanFinger>();
            for (int i = 0; i < Input.touchCount; i++)
            {
                Touch touch = Input.GetTouch(i);
                bool ended = touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled;
                if (!_fingers.TryGetValue(touch.fingerId, out var finger))
                {
                    if (ended) continue;
                    finger = new LeanFinger(touch.fingerId, touch.position);
                    _fingers.Add(touch.fingerId, finger);
                    OnFingerDown?.Invoke(finger);
                }
                else finger.Move(touch.position, Time.unscaledDeltaTime);
                seen.Add(touch.fingerId);
                if (ended) up.Add(finger);
            }
            foreach (var pair in _fingers)
                if (!seen.Contains(pair.Key)) up.Add(pair.Value);
            foreach (var finger in _fingers.Values)
                if (!up.Contains(finger)) OnFingerSet?.Invoke(finger);
            foreach (var finger in up)
            {
                _fingers.Remove(finger.Index);
                if (finger.GetScaledSnapshotDelta(TapThreshold).magnitude > SwipeThreshold) OnFingerSwipe?.Invoke(finger);
                OnFingerUp?.Invoke(finger);
            }
        }
    }

    public class LeanFinger
    {
        public int Index;
        public float Age;
        public Vector2 StartScreenPosition, LastScreenPosition, ScreenPosition;
        readonly List<(float age, Vector2 position)> _snapshots = new();

        internal LeanFinger(int index, Vector2 position)
        {
            Index = index;
            StartScreenPosition = LastScreenPosition = ScreenPosition = position;
            _snapshots.Add((0, position));
        }

        internal void Move(Vector2 position, float deltaTime)
        {
            Age += deltaTime;
            LastScreenPosition = ScreenPosition;
            ScreenPosition = position;
            _snapshots.Add((Age, position));
        }

        // Always false: the stand-in has no UI raycaster.
        public bool IsOverGui => false;

        // How far the finger moved since it went down.
        public Vector2 SwipeDelta => ScreenPosition - StartScreenPosition;

        // How far the finger moved over the last deltaTime seconds (from the latest snapshot taken at
        // or before Age - deltaTime), times the DPI scaling factor (1 here).
        public Vector2 GetScaledSnapshotDelta(float deltaTime)
        {
            Vector2 from = StartScreenPosition;
            foreach (var s in _snapshots)
                if (s.age <= Age - deltaTime) from = s.position;
            return ScreenPosition - from;
        }
    }
}
