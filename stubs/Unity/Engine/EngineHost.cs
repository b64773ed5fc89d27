// Stand-in for the engine's player loop (EngineHost: frames, lifecycle messages by reflection, coroutines,
// deferred Destroy, scene loads, host input) and for UnityEngine's Time, Input, Touch, KeyCode, Resources
// and SceneManagement.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine
{
    public static partial class EngineHost
    {
        internal static readonly List<GameObject> objects = new();
        static readonly List<MonoBehaviour> behaviours = new();
        static readonly List<Coroutine> routines = new();
        static readonly List<Object> pendingDestroy = new();
        static readonly List<(string name, Action build, AsyncOperation op, bool additive)> pendingLoads = new();
        static readonly Dictionary<string, Action> scenes = new();
        static readonly Dictionary<string, Object> resources = new();
        static readonly Dictionary<(Type, string), MethodInfo> messages = new();

        public static bool QuitRequested { get; set; }

        public static IReadOnlyList<GameObject> Roots =>
            objects.FindAll(g => g.transform.parentInternal == null && !g.isPrefab && !g.destroyed);

        public static void RegisterScene(string name, Action build) => scenes[name] = build;
        public static void RegisterResource(string path, Object asset) => resources[path] = asset;
        public static void PressKey(KeyCode key) => Input.pendingKeys.Add(key);
        public static void SetTouches(params Vector2[] screenPositions) => Input.pendingTouches.Enqueue(screenPositions ?? Array.Empty<Vector2>());

        /// <summary>
        /// Runs one frame without sending FixedUpdate, which Unity calls at its fixed timestep
        /// ahead of Update.
        /// </summary>
        public static void Frame(float deltaTime)
        {
            Time.Advance(deltaTime);
            Input.BeginFrame();
            RunStarts();
            foreach (var mb in behaviours.ToArray()) if (mb.started && mb.enabledState) Send(mb, "Update");
            foreach (var c in routines.ToArray())
                if (!c.done && !c.endOfFrame && c.frame < Time.frameCount && Ready(c)) Resume(c);
            foreach (var mb in behaviours.ToArray()) if (mb.started && mb.enabledState) Send(mb, "LateUpdate");
            foreach (var c in routines.ToArray())
                if (!c.done && c.endOfFrame) Resume(c);
            ProcessDestroys();
            while (pendingLoads.Count > 0)
            {
                var load = pendingLoads[0];
                pendingLoads.RemoveAt(0);
                if (!load.additive)
                    foreach (var g in objects.ToArray())
                        if (g.transform.parentInternal == null && !g.isPrefab && !g.dontDestroy) DestroyNow(g);
                Call(load.build);
                load.op.isDone = true;
                ProcessDestroys();
            }
            routines.RemoveAll(c => c.done);
        }

        public static void Reset()
        {
            pendingLoads.Clear();
            // An OnDestroy may create objects (a singleton asked for again): those go too.
            for (int pass = 0; pass < 4 && objects.Count > 0; pass++)
                foreach (var g in objects.ToArray()) if (g.transform.parentInternal == null) DestroyNow(g);
            objects.Clear(); behaviours.Clear(); routines.Clear(); pendingDestroy.Clear();
            scenes.Clear(); resources.Clear();
            Input.Clear(); Time.Clear(); Camera.all.Clear();
            QuitRequested = false;
            EventSystem.current = null;
            RenderSettings.skybox = RenderSettings.DefaultSkybox();
        }

        public static bool Click(Button button)
        {
            if (button == null || !button.gameObject.activeInHierarchy || !button.interactable || !button.enabled) return false;
            if (EventSystem.current != null && !EventSystem.current.enabled) return false;
            Call(button.onClick.Invoke);
            return true;
        }

        public static void SendPointer(GameObject target, EventTriggerType type, PointerEventData data)
        {
            foreach (var trigger in target.GetComponents<EventTrigger>())
                foreach (var entry in trigger.triggers.ToArray())
                    if (entry.eventID == type) Call(() => entry.callback.Invoke(data));
        }

        // ---- lifecycle ----
        internal static void Call(Action a)
        {
            try { a(); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            catch (Exception e) { Debug.LogException(e); }
        }

        static MethodInfo Message(Type type, string name)
        {
            if (messages.TryGetValue((type, name), out var m)) return m;
            for (var t = type; m == null && t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
                m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
            return messages[(type, name)] = m;
        }

        internal static void Send(Component c, string name)
        {
            var m = Message(c.GetType(), name);
            if (m == null) return;
            Call(() => { if (m.Invoke(c, null) is IEnumerator e && c is MonoBehaviour mb) mb.StartCoroutine(e); });
        }

        internal static void Attach(GameObject go, Component c)
        {
            c.go = go;
            go.components.Add(c);
            if (c is MonoBehaviour mb) behaviours.Add(mb);
        }

        // Brings one component in line with its object's state: Awake on first activation, OnEnable/OnDisable.
        internal static void Reconcile(Component c)
        {
            var go = c.gameObject;
            if (c.destroyed || go == null) return;
            if (c is Behaviour b)
            {
                if (go.activeInHierarchy && !b.awoken) { b.awoken = true; Send(b, "Awake"); }
                bool on = go.activeInHierarchy && b.enabled && !b.destroyed;
                if (on && !b.enabledState) { b.enabledState = true; Send(b, "OnEnable"); }
                else if (!on && b.enabledState) { b.enabledState = false; Send(b, "OnDisable"); }
                if (!go.activeInHierarchy && b is MonoBehaviour mb) StopRoutines(mb, null, null);
            }
            else if (c is Renderer) UpdateVisible(go);
        }

        internal static void Refresh(GameObject go)
        {
            foreach (var c in go.components.ToArray()) if (c.gameObject == go) Reconcile(c);
            UpdateVisible(go);
            foreach (var child in go.transform.children.ToArray()) if (child.go != null) Refresh(child.go);
        }

        internal static void UpdateVisible(GameObject go)
        {
            foreach (var r in go.GetComponents<Renderer>())
            {
                if (r.isVisible == r.visibleSent) continue;
                r.visibleSent = r.isVisible;
                string msg = r.visibleSent ? "OnBecameVisible" : "OnBecameInvisible";
                foreach (var c in go.components.ToArray()) if (c is MonoBehaviour && !c.destroyed) Send(c, msg);
            }
        }

        static void RunStarts()
        {
            for (int pass = 0; pass < 10; pass++)
            {
                bool any = false;
                foreach (var mb in behaviours.ToArray())
                    if (!mb.started && mb.enabledState && !mb.destroyed) { mb.started = true; any = true; Send(mb, "Start"); }
                if (!any) return;
            }
        }

        // ---- destroy ----
        internal static void DestroyLater(Object obj)
        {
            if (obj != null && !pendingDestroy.Contains(obj)) pendingDestroy.Add(obj);
        }

        static void ProcessDestroys()
        {
            while (pendingDestroy.Count > 0)
            {
                var now = pendingDestroy.ToArray();
                pendingDestroy.Clear();
                foreach (var o in now) DestroyNow(o);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (ReferenceEquals(obj, null) || obj.destroyed) return;
            if (obj is GameObject go)
            {
                if (go.destroying) return;
                go.destroying = true;
                Refresh(go);
                SendDestroy(go);
                go.transform.parentInternal?.children.Remove(go.transform);
                MarkDestroyed(go);
            }
            else if (obj is Transform) Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
            else if (obj is Component c)
            {
                if (c is Behaviour b)
                {
                    if (b.enabledState) { b.enabledState = false; Send(b, "OnDisable"); }
                    if (b.awoken) Send(b, "OnDestroy");
                    if (b is MonoBehaviour mb) { StopRoutines(mb, null, null); behaviours.Remove(mb); }
                }
                c.gameObject?.components.Remove(c);
                c.destroyed = true;
            }
            else obj.destroyed = true;
        }

        static void SendDestroy(GameObject go)
        {
            foreach (var c in go.components.ToArray()) if (c is Behaviour b && b.awoken) Send(b, "OnDestroy");
            foreach (var child in go.transform.children.ToArray()) if (child.go != null) SendDestroy(child.go);
        }

        static void MarkDestroyed(GameObject go)
        {
            go.destroyed = true;
            objects.Remove(go);
            foreach (var c in go.components)
            {
                c.destroyed = true;
                if (c is MonoBehaviour mb) { StopRoutines(mb, null, null); behaviours.Remove(mb); }
            }
            foreach (var child in go.transform.children) if (child.go != null) MarkDestroyed(child.go);
        }

        // ---- coroutines ----
        internal static Coroutine StartRoutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) { Debug.LogError("StartCoroutine: routine is null"); return null; }
            if (owner.gameObject == null || !owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var c = new Coroutine { owner = owner, root = routine };
            c.stack.Push(routine);
            routines.Add(c);
            Resume(c);
            return c;
        }

        internal static void StopRoutines(MonoBehaviour owner, IEnumerator routine, Coroutine handle)
        {
            foreach (var c in routines)
                if (c.owner == (object)owner && (routine == null || c.root == routine) && (handle == null || c == (object)handle))
                    c.done = true;
        }

        static bool Ready(Coroutine c) =>
            Time.time >= c.until && (c.op == null || c.op.isDone) && (c.other == null || c.other.done);

        static void Resume(Coroutine c)
        {
            c.endOfFrame = false; c.op = null; c.other = null; c.until = float.NegativeInfinity;
            while (!c.done)
            {
                var top = c.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); c.done = true; return; }
                if (c.done) return;
                if (!more)
                {
                    c.stack.Pop();
                    if (c.stack.Count == 0) { c.done = true; return; }
                    continue;
                }
                switch (top.Current)
                {
                    case IEnumerator nested: c.stack.Push(nested); continue;
                    case WaitForSeconds w: c.until = Time.time + w.seconds; break;
                    case WaitForEndOfFrame: c.endOfFrame = true; break;
                    case AsyncOperation op: c.op = op; break;
                    case Coroutine other: c.other = other; break;
                }
                c.frame = Time.frameCount;
                return;
            }
        }

        // ---- scenes and resources ----
        internal static AsyncOperation QueueLoad(string name, bool additive)
        {
            if (!scenes.TryGetValue(name, out var build) && !scenes.TryGetValue(System.IO.Path.GetFileNameWithoutExtension(name), out build))
            {
                Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
                return null;
            }
            var op = new AsyncOperation();
            pendingLoads.Add((name, build, op, additive));
            return op;
        }

        internal static Object FindResource(string path) => resources.TryGetValue(path, out var o) ? o : null;
    }

    public static class Time
    {
        static readonly Stopwatch clock = Stopwatch.StartNew();
        static float scale = 1f;
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static int frameCount { get; private set; }
        public static float realtimeSinceStartup => (float)clock.Elapsed.TotalSeconds;
        public static float timeScale { get => scale; set => scale = Math.Max(0f, value); }

        internal static void Advance(float dt)
        {
            frameCount++;
            unscaledDeltaTime = dt; unscaledTime += dt;
            // deltaTime is the given step times timeScale with no upper cap, while Unity clamps it
            // to Time.maximumDeltaTime; for example a 1 s step at scale 1 adds a full 1 to time
            // here.
            deltaTime = dt * scale; time += deltaTime;
        }

        internal static void Clear()
        {
            time = deltaTime = unscaledTime = unscaledDeltaTime = 0f;
            frameCount = 0; scale = 1f; clock.Restart();
        }
    }

    public enum TouchPhase { Began = 0, Moved = 1, Stationary = 2, Ended = 3, Canceled = 4 }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public TouchPhase phase { get; set; }
        public int tapCount { get; set; }
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127, UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276, Menu = 319,
        Mouse0 = 323, Mouse1 = 324, Mouse2 = 325
    }

    public static class Input
    {
        internal static readonly HashSet<KeyCode> pendingKeys = new();
        internal static readonly Queue<Vector2[]> pendingTouches = new();
        static HashSet<KeyCode> keysDown = new();
        static Vector2[] fingers = Array.Empty<Vector2>();
        static Touch[] current = Array.Empty<Touch>();
        static bool mouseDown, mouseUp;

        public static int touchCount => current.Length;
        public static Touch[] touches => (Touch[])current.Clone();
        public static Touch GetTouch(int index) => current[index];
        public static Vector3 mousePosition { get; private set; }
        /// <summary>
        /// Only button 0 responds, and it follows the first queued touch; buttons 1 and 2 always
        /// read false here.
        /// </summary>
        public static bool GetMouseButton(int button) => button == 0 && fingers.Length > 0;
        public static bool GetMouseButtonDown(int button) => button == 0 && mouseDown;
        public static bool GetMouseButtonUp(int button) => button == 0 && mouseUp;
        public static bool GetKeyDown(KeyCode key) => keysDown.Contains(key);
        /// <summary>
        /// A key queued with PressKey counts only for the one frame in which BeginFrame applies it,
        /// so GetKey here behaves like GetKeyDown; in Unity GetKey stays true on every frame the
        /// key is held.
        /// </summary>
        public static bool GetKey(KeyCode key) => keysDown.Contains(key);
        public static bool anyKeyDown => keysDown.Count > 0 || mouseDown;
        /// <summary>
        /// Always returns 0 whatever the name, whereas Unity returns the axis value and throws an
        /// ArgumentException for an axis that is not set up in the Input Manager.
        /// </summary>
        public static float GetAxis(string axisName) => 0f;

        internal static void BeginFrame()
        {
            keysDown = new HashSet<KeyCode>(pendingKeys);
            pendingKeys.Clear();
            var prev = fingers;
            var now = pendingTouches.Count > 0 ? pendingTouches.Dequeue() : prev;
            var list = new List<Touch>();
            for (int i = 0; i < Math.Max(prev.Length, now.Length); i++)
            {
                if (i >= now.Length) list.Add(new Touch { fingerId = i, position = prev[i], phase = TouchPhase.Ended });
                else if (i >= prev.Length) list.Add(new Touch { fingerId = i, position = now[i], phase = TouchPhase.Began, tapCount = 1 });
                else list.Add(new Touch { fingerId = i, position = now[i], deltaPosition = now[i] - prev[i], tapCount = 1,
                    phase = now[i] == prev[i] ? TouchPhase.Stationary : TouchPhase.Moved });
            }
            current = list.ToArray();
            mouseDown = now.Length > 0 && prev.Length == 0;
            mouseUp = now.Length == 0 && prev.Length > 0;
            if (now.Length > 0) mousePosition = now[0];
            fingers = now;
        }

        internal static void Clear()
        {
            pendingKeys.Clear(); pendingTouches.Clear(); keysDown.Clear();
            fingers = Array.Empty<Vector2>(); current = Array.Empty<Touch>();
            mouseDown = mouseUp = false; mousePosition = Vector3.zero;
        }
    }

    public static class Resources
    {
        public static Object Load(string path) => EngineHost.FindResource(path);

        public static T Load<T>(string path) where T : Object
        {
            var o = EngineHost.FindResource(path);
            if (o is T t) return t;
            if (o is GameObject go && typeof(Component).IsAssignableFrom(typeof(T))) return go.GetComponent<T>();
            if (o is Component c && typeof(T) == typeof(GameObject)) return c.gameObject as T;
            return null;
        }

        /// <summary>
        /// Completes at once and unloads nothing, whereas Unity's operation finishes on a later
        /// frame after freeing unreferenced assets.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() => new AsyncOperation { isDone = true };
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    public static class SceneManager
    {
        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
        public static void LoadScene(string sceneName, LoadSceneMode mode) => EngineHost.QueueLoad(sceneName, mode == LoadSceneMode.Additive);
        public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);
        /// <summary>
        /// The returned operation's isDone turns true at the end of the next Frame call, after
        /// LateUpdate, whereas Unity's async load usually spreads over several frames.
        /// </summary>
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) => EngineHost.QueueLoad(sceneName, mode == LoadSceneMode.Additive);
    }
}
