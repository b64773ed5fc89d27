// The example start: does the engine's part. It builds the first scene, registers the scene
// builders and the Resources prefabs, runs frames in real time (about 60 a second) and reads typed
// commands from standard input between frames (a file works too, so a run can be replayed).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading;
using Game.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Tests")]

static class Program
{
    /// <summary>
    /// The reader thread fills this queue and the main loop drains it, which is why it has to be a
    /// concurrent queue.
    /// </summary>
    static readonly ConcurrentQueue<string> Lines = new();
    static readonly List<Vector2> Fingers = new();
    /// <summary>
    /// Commands wait in the queue until Time.unscaledTime reaches this value; frames keep running
    /// in the meantime.
    /// </summary>
    static float _waitUntil;

    static void Main()
    {
        // With the invariant culture, both float.Parse and the console output use '.' as the
        // decimal separator on any machine.
        CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
        Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
        MenuScenes.First();
        GameScenes.Register();
        // The reader is a background thread, so it does not keep the process alive. It stops at
        // end of input, but the loop keeps running until "quit" or a quit request.
        new Thread(() => { for (string l; (l = Console.ReadLine()) != null;) Lines.Enqueue(l); }) { IsBackground = true }.Start();

        const double step = 1.0 / 60;
        var clock = Stopwatch.StartNew();
        double last = 0;
        while (!EngineHost.QuitRequested)
        {
            // Every line already queued runs before the next frame unless a "wait" is in force. A
            // "quit" line returns from Main immediately.
            while (Time.unscaledTime >= _waitUntil && Lines.TryDequeue(out var line))
                if (!Command(line.Trim())) return;
            double now = clock.Elapsed.TotalSeconds;
            // The frame delta is capped, so a 0.5 s stall becomes a single 0.1 s frame.
            EngineHost.Frame((float)Math.Min(now - last, 0.1));
            last = now;
            // The frame sleeps for whatever is left of its 1/60 s budget: a frame that took 0.004
            // s sleeps for about 0.0127 s.
            double sleep = step - (clock.Elapsed.TotalSeconds - now);
            if (sleep > 0) Thread.Sleep(TimeSpan.FromSeconds(sleep));
        }
    }

    /// <summary>
    /// Returns false only for "quit". Blank lines and lines starting with '#' are skipped without
    /// an echo, so replay files can carry notes.
    /// </summary>
    internal static bool Command(string line)
    {
        if (line.Length == 0 || line.StartsWith('#')) return true;
        Console.WriteLine("> " + line);
        var w = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        float F(int i) => float.Parse(w[i], CultureInfo.InvariantCulture);
        switch (w[0])
        {
            case "quit": return false;
            case "screen": Screen(); break;
            case "click":
                var b = Find<Button>(w[1], x => x.interactable && x.enabled);
                Console.WriteLine(b == null ? "no active button " + w[1] : EngineHost.Click(b) ? "clicked " + Path(b.transform) : "not clickable " + Path(b.transform));
                break;
            case "type":
                var input = Find<InputField>(w[1], _ => true);
                if (input == null) Console.WriteLine("no active input " + w[1]);
                else input.text = string.Join(' ', w.Skip(2));
                break;
            // The key name is matched without regard to case. An unknown key falls through to the
            // help text.
            case "key" when w.Length > 1 && Enum.TryParse<KeyCode>(w[1], true, out var key): EngineHost.PressKey(key); break;
            case "touch" or "move":
                // The previous first finger is captured before the list is cleared, because "move"
                // needs it to compute the drag.
                Vector2? before = Fingers.Count > 0 ? Fingers[0] : null;
                Fingers.Clear();
                // Numbers are read in x y pairs, and a number left without a partner is dropped.
                // For example, "touch 10 20 30" gives one finger at (10, 20).
                for (int i = 1; i + 1 < w.Length; i += 2) Fingers.Add(new Vector2(F(i), F(i + 1)));
                EngineHost.SetTouches(Fingers.ToArray());
                if (Fingers.Count == 0) break;
                // A "move" that follows existing fingers sends a Drag from the old first finger to
                // the new one. Anything else records the press position that later events carry.
                if (w[0] == "move" && before != null) Pointer(EventTriggerType.Drag, before.Value, Fingers[0]);
                else _press = Fingers[0];
                break;
            case "release":
                if (Fingers.Count > 0) Pointer(EventTriggerType.PointerUp, Fingers[0], Fingers[0]);
                Fingers.Clear();
                EngineHost.SetTouches();
                break;
            // "wait 2" at unscaled time 5 holds the queued commands until time 7.
            case "wait": _waitUntil = Time.unscaledTime + F(1); break;
            default: Console.WriteLine("commands: screen, click NAME[#N], type NAME[#N] TEXT, key escape, touch X Y [X Y], move X Y [X Y], release, wait SECONDS, quit"); break;
        }
        return true;
    }

    static Vector2 _press;

    // The pointer events of finger 0 for the active EventTriggers (page swipes, the draggable HUD);
    // the stand-in has no raycaster, so every active trigger gets them.
    static void Pointer(EventTriggerType type, Vector2 from, Vector2 to)
    {
        var data = new PointerEventData(EventSystem.current) { pressPosition = _press, position = to, delta = to - from };
        // The roots are copied first, because handlers that run on these events may change them.
        foreach (var root in EngineHost.Roots.ToArray())
            foreach (var t in root.GetComponentsInChildren<EventTrigger>())
                EngineHost.SendPointer(t.gameObject, type, data);
    }

    /// <summary>
    /// A path looks like "Canvas/Menu/BarRight/SETTINGS".
    /// </summary>
    static string Path(Transform t) => t.parent == null ? t.name : Path(t.parent) + "/" + t.name;

    /// <summary>
    /// An object counts as off-screen when its own anchored x, or any ancestor's, is 2000 or more
    /// away from zero; panels moved that far aside are treated as hidden.
    /// </summary>
    static bool OnScreen(Transform t) => Math.Abs(((RectTransform)t).anchoredPosition.x) < 2000 && (t.parent == null || OnScreen(t.parent));

    // The active, on-screen component whose object name or path ends with name: the last one (drawn
    // on top), or with "#N" the N-th in screen order.
    static T Find<T>(string name, Func<T, bool> ok) where T : Component
    {
        var parts = name.Split('#');
        var all = EngineHost.Roots.SelectMany(r => r.GetComponentsInChildren<T>())
            .Where(c => c.gameObject.activeInHierarchy && ok(c) && OnScreen(c.transform) && Path(c.transform).EndsWith(parts[0])).ToList();
        // Without a "#", or when the number after it does not parse, the last match is chosen.
        // With three matches, "#2" gives the second and "#5" gives null.
        int n = parts.Length > 1 && int.TryParse(parts[1], out var k) ? k : all.Count;
        return n >= 1 && n <= all.Count ? all[n - 1] : null;
    }

    // Each active, on-screen object under the canvases that shows something: texts, inputs, buttons
    // (with their images' sprites), views and bar items, indented by depth.
    static void Screen()
    {
        foreach (var root in EngineHost.Roots.Where(r => r.GetComponent<Canvas>() != null))
            Print(root.transform, 0);
    }

    static void Print(Transform t, int depth)
    {
        var go = t.gameObject;
        // The check is on activeSelf, and returning here also skips the children. A hidden or
        // off-screen parent therefore hides its whole subtree.
        if (!go.activeSelf || Math.Abs(((RectTransform)t).anchoredPosition.x) >= 2000) return;
        var text = go.GetComponent<Text>();
        var input = go.GetComponent<InputField>();
        var button = go.GetComponent<Button>();
        bool shown = text != null || input != null || button != null || go.GetComponent<Canvas>() != null
                     || go.GetComponent<UIView>() != null || go.GetComponent<UIBarItem>() != null;
        if (shown)
        {
            string s = new string(' ', depth * 2) + go.name;
            if (input != null) s += " [input: \"" + input.text + "\"]";
            else if (text != null) s += " \"" + text.text + "\"";
            if (button != null) s += button.interactable ? " [button]" : " [button, off]";
            // Sprites are listed only for buttons. They are taken from the button object's own
            // Images and from its direct children's Images.
            var sprites = go.GetComponents<Image>().Concat(Enumerable.Range(0, t.childCount).SelectMany(i => t.GetChild(i).GetComponents<Image>()))
                .Where(i => i.sprite != null && button != null).Select(i => i.sprite.name).ToList();
            if (sprites.Count > 0) s += " {" + string.Join(", ", sprites) + "}";
            Console.WriteLine(s);
        }
        // Depth grows only below objects that were printed, so unlisted wrapper objects add no
        // indentation.
        for (int i = 0; i < t.childCount; i++) Print(t.GetChild(i), shown ? depth + 1 : depth);
    }
}
