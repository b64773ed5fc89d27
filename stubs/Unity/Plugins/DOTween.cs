// Stand-in for DOTween (DG.Tweening): tweens and sequences that interpolate over frames, driven by
// PluginLoop with Time.deltaTime (scaled). Autoplay, autoKill, default ease OutQuad, Duration()
// right after Append/Insert, OnComplete replaces the earlier callback, Kill without callback, and
// "safe mode": a tween whose target was destroyed is killed silently (inside a sequence, the whole
// sequence is killed, without its OnComplete). Sequence children capture their start value when they start.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public delegate void TweenCallback();
    public delegate void TweenCallback<in T>(T value);
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);

    public enum Ease { Linear, OutQuad }
    public enum PathType { Linear }
    public enum RotateMode { WorldAxisAdd }

    public abstract class Tween
    {
        internal float delay, duration, elapsed;
        internal bool completed, killed, nested;
        internal TweenCallback onComplete;
        internal TweenCallback<int> onWaypointChange;
        internal Ease ease = Ease.OutQuad;

        internal Tween() => DOTween.Register(this);

        public float Duration(bool includeLoops = true) => duration;

        public void Kill(bool complete = false)
        {
            if (killed) return;
            if (complete && !completed) Goto(delay + duration);
            killed = true;
        }

        // Moves the tween to local time t (delay included); fires OnComplete when it reaches the end.
        internal abstract void Goto(float t);

        internal void Finish()
        {
            completed = true;
            onComplete?.Invoke();
        }
    }

    public class Tweener : Tween
    {
        readonly UnityEngine.Object _target;
        readonly bool _hasTarget;
        internal Func<Action<float>> setup;
        Action<float> _apply;

        internal Tweener(UnityEngine.Object target, float duration)
        {
            _target = target;
            _hasTarget = !ReferenceEquals(target, null);
            this.duration = duration;
        }

        internal bool TargetDestroyed => _hasTarget && _target == null;

        internal override void Goto(float t)
        {
            if (completed || killed) return;
            elapsed = t;
            if (t < delay) return;
            _apply ??= setup();
            float p = duration <= 0 ? 1 : Mathf.Clamp01((t - delay) / duration);
            _apply(ease == Ease.Linear ? p : p * (2 - p));
            if (p >= 1) Finish();
        }
    }

    public sealed class Sequence : Tween
    {
        sealed class Item { public float at; public Tween tween; public TweenCallback callback; public bool fired; }
        readonly List<Item> _items = new();

        void Add(float at, Tween tween, TweenCallback callback, float length)
        {
            int i = _items.Count;
            while (i > 0 && _items[i - 1].at > at) i--;
            _items.Insert(i, new Item { at = at, tween = tween, callback = callback });
            duration = Mathf.Max(duration, at + length);
        }

        public Sequence Insert(float atPosition, Tween t)
        {
            t.nested = true;
            Add(atPosition, t, null, t.delay + t.duration);
            return this;
        }

        public Sequence Append(Tween t) => Insert(duration, t);
        public Sequence AppendInterval(float interval) { duration += interval; return this; }
        public Sequence AppendCallback(TweenCallback callback) { Add(duration, null, callback, 0); return this; }

        internal override void Goto(float t)
        {
            if (completed || killed) return;
            elapsed = t;
            // The Sequence's own ease is never applied here: children get the raw elapsed time,
            // whereas DOTween eases the whole Sequence timeline set with SetEase.
            float time = t - delay;
            if (time < 0) return;
            foreach (var it in _items)
            {
                if (time < it.at) break;
                if (it.callback != null) { if (!it.fired) { it.fired = true; it.callback(); } }
                else if (it.tween is Tweener tw && tw.TargetDestroyed) { killed = true; return; }
                else it.tween.Goto(time - it.at);
            }
            if (time >= duration) Finish();
        }
    }

    public static class DOTween
    {
        static readonly List<Tween> _tweens = new();
        static bool _hooked;

        internal static void Register(Tween t)
        {
            if (!_hooked)
            {
                _hooked = true;
                PluginLoop.Tick += Update;
                PluginLoop.Restarted += _tweens.Clear;
            }
            PluginLoop.Ensure();
            _tweens.Add(t);
        }

        static void Update()
        {
            float dt = Time.deltaTime;
            foreach (var t in _tweens.ToArray())
            {
                if (t.nested || t.killed) continue;
                if (t is Tweener tw && tw.TargetDestroyed) { t.killed = true; continue; }
                PluginLoop.Run(() => t.Goto(t.elapsed + dt));
                if (t.completed) t.killed = true;
            }
            _tweens.RemoveAll(t => t.killed || t.nested);
        }

        public static Sequence Sequence() => new Sequence();

        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
            => FloatTween(null, () => getter(), v => setter(v), endValue, duration);

        internal static Tweener FloatTween(UnityEngine.Object target, Func<float> get, Action<float> set, float end, float duration)
            => new Tweener(target, duration) { setup = () => { float s = get(); return e => set(s + (end - s) * e); } };

        internal static Tweener VectorTween(UnityEngine.Object target, Func<Vector3> get, Action<Vector3> set, Vector3 end, float duration, bool snapping = false)
            => new Tweener(target, duration)
            {
                setup = () =>
                {
                    Vector3 s = get();
                    return e =>
                    {
                        var v = new Vector3(s.x + (end.x - s.x) * e, s.y + (end.y - s.y) * e, s.z + (end.z - s.z) * e);
                        set(snapping ? new Vector3(Mathf.Round(v.x), Mathf.Round(v.y), Mathf.Round(v.z)) : v);
                    };
                }
            };

        internal static Tweener ColorTween(UnityEngine.Object target, Func<Color> get, Action<Color> set, Func<Color, Color> end, float duration)
            => new Tweener(target, duration)
            {
                setup = () =>
                {
                    Color s = get(), f = end(s);
                    return e => set(new Color(s.r + (f.r - s.r) * e, s.g + (f.g - s.g) * e, s.b + (f.b - s.b) * e, s.a + (f.a - s.a) * e));
                }
            };
    }

    public static class TweenSettingsExtensions
    {
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease; return t; }
        public static T SetDelay<T>(this T t, float delay) where T : Tween { t.delay = delay; return t; }
        public static T OnWaypointChange<T>(this T t, TweenCallback<int> action) where T : Tween { t.onWaypointChange = action; return t; }
    }

    public static class TweenExtensions
    {
        // Tweens autoplay; Play only matters for a tween that is neither killed nor nested.
        public static T Play<T>(this T t) where T : Tween => t;
    }

    public static class ShortcutExtensions
    {
        public static Tweener DOAnchorPosX(this RectTransform target, float endValue, float duration)
            => DOTween.FloatTween(target, () => target.anchoredPosition.x, v => { var p = target.anchoredPosition; p.x = v; target.anchoredPosition = p; }, endValue, duration);

        public static Tweener DOAnchorPosY(this RectTransform target, float endValue, float duration)
            => DOTween.FloatTween(target, () => target.anchoredPosition.y, v => { var p = target.anchoredPosition; p.y = v; target.anchoredPosition = p; }, endValue, duration);

        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration)
            => DOTween.FloatTween(target, () => target.alpha, v => target.alpha = v, endValue, duration);

        /// <summary>
        /// The end colour is computed once at start, so each frame writes back the red, green and
        /// blue read then and undoes any other change to them; DOTween's DOFade changes only the
        /// alpha of the current colour.
        /// </summary>
        public static Tweener DOFade(this Graphic target, float endValue, float duration)
            => DOTween.ColorTween(target, () => target.color, c => target.color = c, c => new Color(c.r, c.g, c.b, endValue), duration);

        public static Tweener DOColor(this Graphic target, Color endValue, float duration)
            => DOTween.ColorTween(target, () => target.color, c => target.color = c, _ => endValue, duration);

        public static Tweener DOFillAmount(this Image target, float endValue, float duration)
            => DOTween.FloatTween(target, () => target.fillAmount, v => target.fillAmount = v, endValue, duration);

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
            => DOTween.VectorTween(target, () => target.localScale, v => target.localScale = v, endValue, duration);

        public static Tweener DOScale(this Transform target, float endValue, float duration)
            => target.DOScale(new Vector3(endValue, endValue, endValue), duration);

        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
            => DOTween.VectorTween(target, () => target.position, v => target.position = v, endValue, duration, snapping);

        public static Tweener DOLocalMoveX(this Transform target, float endValue, float duration, bool snapping = false)
            => DOTween.FloatTween(target, () => target.localPosition.x,
                v => { var p = target.localPosition; p.x = snapping ? Mathf.Round(v) : v; target.localPosition = p; }, endValue, duration);

        // WorldAxisAdd: adds the Euler rotation around the world axes to the rotation at start.
        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode)
            => new Tweener(target, duration)
            {
                setup = () =>
                {
                    Quaternion s = target.rotation;
                    return e => target.rotation = Quaternion.Euler(endValue.x * e, endValue.y * e, endValue.z * e) * s;
                }
            };

        // Linear path from the position at start through the waypoints, at constant speed (eased on
        // the whole length). OnWaypointChange gets the index in `path` of each waypoint reached.
        public static Tweener DOPath(this Transform target, Vector3[] path, float duration, PathType pathType)
        {
            Tweener t = null;
            t = new Tweener(target, duration)
            {
                setup = () =>
                {
                    var pts = new List<Vector3> { target.position };
                    pts.AddRange(path);
                    var len = new float[pts.Count];
                    for (int i = 1; i < pts.Count; i++) len[i] = len[i - 1] + Vector3.Distance(pts[i - 1], pts[i]);
                    int reached = -1;
                    return e =>
                    {
                        float d = e * len[^1];
                        int seg = 1;
                        while (seg < pts.Count - 1 && len[seg] < d) seg++;
                        float segLen = len[seg] - len[seg - 1];
                        float f = segLen > 0 ? Mathf.Clamp01((d - len[seg - 1]) / segLen) : 1;
                        target.position = pts.Count > 1 ? Vector3.Lerp(pts[seg - 1], pts[seg], f) : pts[0];
                        int now = -1;
                        for (int i = 1; i < pts.Count && len[i] <= d; i++) now = i - 1;
                        while (reached < now) { reached++; t.onWaypointChange?.Invoke(reached); }
                    };
                }
            };
            return t;
        }

        public static Tweener DOFloat(this Material target, float endValue, string property, float duration)
            => DOTween.FloatTween(target, () => target.GetFloat(property), v => target.SetFloat(property, v), endValue, duration);

        public static Tweener DOColor(this Material target, Color endValue, string property, float duration)
            => DOTween.ColorTween(target, () => target.GetColor(property), c => target.SetColor(property, c), _ => endValue, duration);

        /// <summary>
        /// As with the Graphic overload, the other channels are rewritten with their values at
        /// start, while DOTween changes only the alpha.
        /// </summary>
        public static Tweener DOFade(this Material target, float endValue, string property, float duration)
            => DOTween.ColorTween(target, () => target.GetColor(property), c => target.SetColor(property, c), c => new Color(c.r, c.g, c.b, endValue), duration);

        public static Tweener DOFieldOfView(this Camera target, float endValue, float duration)
            => DOTween.FloatTween(target, () => target.fieldOfView, v => target.fieldOfView = v, endValue, duration);
    }
}
