/*
 * Keeps a device unique id through a Java shared-preferences delegate, with a PlayerPrefs copy as
 * fallback. Init loads the Java class once and reads the stored id into UniqueId. Save and Read
 * need Init to have run first, since they call through javaClass.
 */
using UnityEngine;

namespace Garmerel.Native.Crossplatform
{
    public class SharedPrefs
    {
        public const string FILE_NAME = "Neon_100.id";

        private static string _uniqueId = string.Empty;

        public static string UniqueId
        {
            get
            {
                // Trims newlines, carriage returns and spaces at both ends on each read; the
                // stored value stays as it was set.
                char[] charsToTrim = { '\n', ' ', '\r' };
                var trimmedUniqueId = _uniqueId.Trim(charsToTrim);
                return trimmedUniqueId;
            }
            set { _uniqueId = value; }
        }

        private static AndroidJavaClass javaClass;

        public static void Init()
        {
            if (javaClass != null)
                return;

            javaClass = new AndroidJavaClass("unity.pfplugins.com.sharedpreferences.SharedPrefsDelegate");
            UniqueId = Read("/Garmerel/Neon_100.id");
        }

        public static void Save(string directory, string key, string val)
        {
            // An empty or null value is dropped, so neither store is overwritten with nothing.
            if (string.IsNullOrEmpty(val))
            {
                return;
            }

            // The PlayerPrefs copy is always stored under uniqueId whatever key is passed, and
            // that is the entry Read falls back to.
            PlayerPrefs.SetString("uniqueId", val);
            PlayerPrefs.Save();

            javaClass.CallStatic("Save", directory, key, val);
        }

        public static string Read(string key)
        {
            var value = string.Empty;

            value = javaClass.CallStatic<string>("Read", key);

            // The fallback is used only when the Java side returns null or empty.
            if (string.IsNullOrEmpty(value) && PlayerPrefs.HasKey("uniqueId"))
            {
                value = PlayerPrefs.GetString("uniqueId");
            }

            return value;
        }
    }
}
