// Stand-in for UnityEngine's Application and SystemLanguage: app identity, the persistent data folder
// (env var UNITY_PERSISTENT_DATA_PATH), log events, OpenURL (logged) and Quit (sets EngineHost.QuitRequested).
using System;
using System.Globalization;
using System.IO;

namespace UnityEngine
{
    public enum SystemLanguage
    {
        Afrikaans = 0, Arabic = 1, Basque = 2, Belarusian = 3, Bulgarian = 4, Catalan = 5, Chinese = 6, Czech = 7,
        Danish = 8, Dutch = 9, English = 10, Estonian = 11, Faroese = 12, Finnish = 13, French = 14, German = 15,
        Greek = 16, Hebrew = 17, Icelandic = 19, Indonesian = 20, Italian = 21, Japanese = 22, Korean = 23,
        Latvian = 24, Lithuanian = 25, Norwegian = 26, Polish = 27, Portuguese = 28, Romanian = 29, Russian = 30,
        SerboCroatian = 31, Slovak = 32, Slovenian = 33, Spanish = 34, Swedish = 35, Thai = 36, Turkish = 37,
        Ukrainian = 38, Vietnamese = 39, ChineseSimplified = 40, ChineseTraditional = 41, Unknown = 42, Hungarian = 18
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;
        static LogCallback registered;

        public static void RegisterLogCallback(LogCallback handler) => registered = handler;

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            registered?.Invoke(condition, stackTrace, type);
            logMessageReceived?.Invoke(condition, stackTrace, type);
        }

        public static string persistentDataPath
        {
            get
            {
                string p = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");
                if (string.IsNullOrEmpty(p))
                    p = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share", "arena-client");
                Directory.CreateDirectory(p);
                return p;
            }
        }

        public static string productName => "Arena client";
        public static string version => "1.0";
        public static string bundleIdentifier => "com.example.neon";
        public static bool isEditor => false;

        public static SystemLanguage systemLanguage
        {
            get
            {
                try
                {
                    string english = CultureInfo.GetCultureInfo(CultureInfo.CurrentUICulture.TwoLetterISOLanguageName).EnglishName;
                    // A language whose English name is not an enum member gives English, where
                    // Unity returns Unknown; Norwegian, named "Norwegian Bokmål" for nb, also
                    // lands on English here.
                    return Enum.TryParse(english, out SystemLanguage l) ? l : SystemLanguage.English;
                }
                catch (CultureNotFoundException) { return SystemLanguage.English; }
            }
        }

        /// <summary>
        /// This only logs; Unity hands the URL to the system to open.
        /// </summary>
        public static void OpenURL(string url) => Debug.Log("Application.OpenURL: " + url);
        public static void Quit() => EngineHost.QuitRequested = true;
    }
}
