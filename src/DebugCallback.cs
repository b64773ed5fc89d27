/*
 * Passes on every message Unity logs while this component is enabled. Each message goes first to
 * the static debugCallback, if one is set. In release builds, warnings, errors and exceptions then
 * go with their stack trace to DebugLogger, which writes the errors and exceptions to its file.
 */
using UnityEngine;

/// <summary>
/// 디버그 로그 콜벡을 받아 외부에서 처리한다.
/// </summary>
public class DebugCallback : MonoBehaviour
{
    /// <summary>
    /// Optional listener that gets each message, stack trace and type before any filtering. Left
    /// null, nothing is forwarded.
    /// </summary>
    public static System.Action<string, string, LogType> debugCallback;

    private void Awake()
    {
    }

    void OnEnable()
    {
        Application.RegisterLogCallback(ConsoleLog);
    }

    void OnDisable()
    {
        Application.RegisterLogCallback(null);
    }

    private void ConsoleLog(string logString, string stackTrace, LogType type)
    {
        if (debugCallback != null)
        {
            debugCallback(logString, stackTrace, type);
        }

        // Debug builds stop here, so DebugLogger only receives messages from release builds.
        if (Debug.isDebugBuild)
            return;

        // Assert has no case, so asserts reach only debugCallback.
        switch (type)
        {
            case LogType.Log:
                Log(logString, stackTrace);
                break;

            case LogType.Warning:
                LogWarning(logString, stackTrace);
                break;

            case LogType.Error:
                LogError(logString, stackTrace);
                break;

            case LogType.Exception:
                LogException(logString, stackTrace);
                break;
            
        }
    }


 public static void Log(object message, object stackTrace)
 {
 }

 public static void LogError(object message, object stackTrace)
 {
     DebugLogger.LogError(message, stackTrace);
 }

 public static void LogWarning(object message, object stackTrace)
 {
     DebugLogger.LogWarning(message, stackTrace);
 }

 public static void LogException(object message, object stackTrace)
 {
     DebugLogger.LogException(message,stackTrace);
 }
}
