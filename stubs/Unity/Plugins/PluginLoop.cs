// Stand-in for the hidden per-frame driver object that plug-ins (DOTween's "[DOTween]", the IAP
// store's callbacks) keep in the scene: one DontDestroyOnLoad MonoBehaviour, created on demand and
// recreated after EngineHost.Reset destroyed it (work queued before that is dropped).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    internal sealed class PluginLoop : MonoBehaviour
    {
        static PluginLoop _instance;
        static readonly List<Action> _later = new();
        internal static event Action Tick;
        internal static event Action Restarted;

        internal static void Ensure()
        {
            if (_instance != null) return;
            _later.Clear();
            Restarted?.Invoke();
            var go = new GameObject("[PluginLoop]");
            DontDestroyOnLoad(go);
            _instance = go.AddComponent<PluginLoop>();
        }

        // Runs action in the Update of a later frame.
        internal static void Later(Action action) { Ensure(); _later.Add(action); }

        internal static void Run(Action action)
        {
            try { action(); } catch (Exception e) { Debug.LogException(e); }
        }

        void Update()
        {
            var now = _later.ToArray();
            _later.Clear();
            foreach (var a in now) Run(a);
            Tick?.Invoke();
        }
    }
}
