// Stand-in for UnityEngine's Debug, LogType and StackTraceUtility: log lines go to stdout as "[Log] text" etc.
// and to Application.logMessageReceived and the RegisterLogCallback handler.
using System;
using System.Diagnostics;
using System.Text;

namespace UnityEngine
{
    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

    public static class Debug
    {
        static readonly object gate = new object();
        [ThreadStatic] static bool dispatching;

        // A release build, as players run it (DebugCallback forwards to DebugLogger only there).
        public static bool isDebugBuild => false;

        public static void Log(object message) => Write(LogType.Log, Text(message), null);
        public static void LogWarning(object message) => Write(LogType.Warning, Text(message), null);
        public static void LogError(object message) => Write(LogType.Error, Text(message), null);
        public static void LogFormat(string format, params object[] args) => Log(string.Format(format, args));
        public static void LogWarningFormat(string format, params object[] args) => LogWarning(string.Format(format, args));
        public static void LogErrorFormat(string format, params object[] args) => LogError(string.Format(format, args));
        public static void LogException(Exception e) =>
            Write(LogType.Exception, e.GetType().Name + ": " + e.Message, e.StackTrace ?? "");

        static string Text(object message) => message == null ? "Null" : message.ToString();

        static void Write(LogType type, string text, string stackTrace)
        {
            stackTrace ??= StackTraceUtility.ExtractStackTrace();
            lock (gate)
            {
                string tag = type == LogType.Log ? "Log" : type == LogType.Warning ? "Warning" : type == LogType.Exception ? "Exception" : "Error";
                Console.Out.WriteLine("[" + tag + "] " + text);
                if (type == LogType.Exception && stackTrace.Length > 0)
                    foreach (var line in stackTrace.Split('\n', StringSplitOptions.RemoveEmptyEntries)) Console.Out.WriteLine("  " + line.TrimEnd());
                Console.Out.Flush();
                if (dispatching) return;
                dispatching = true;
                try { Application.RaiseLog(text, stackTrace, type); }
                finally { dispatching = false; }
            }
        }
    }

    public static class StackTraceUtility
    {
        public static string ExtractStackTrace()
        {
            var sb = new StringBuilder();
            foreach (var f in new StackTrace(1, false).GetFrames())
            {
                var m = f.GetMethod();
                var t = m?.DeclaringType;
                if (t == null || t == typeof(Debug) || t == typeof(StackTraceUtility)) continue;
                // Frames are written as Type:Method() without parameter types, which Unity's trace
                // lists in the parentheses.
                sb.Append(t.FullName).Append(':').Append(m.Name).Append("()\n");
            }
            return sb.ToString();
        }
    }
}
