// Stand-ins for the game's two Android Java plug-ins reached through AndroidJavaClass:
// SharedPrefsDelegate (files under Application.persistentDataPath) and DeviceInfoDelegate (answers from this machine).
using System;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;

namespace UnityEngine.AndroidStandIns
{
    // unity.pfplugins.com.sharedpreferences.SharedPrefsDelegate: Save(dir, key, value) writes <root><dir>/<key>; Read(path) reads <root><path>.
    internal sealed class SharedPrefsDelegate : JavaStandIn
    {
        public override string JavaName => "unity.pfplugins.com.sharedpreferences.SharedPrefsDelegate";

        static string Under(string relative) => Path.Combine(Application.persistentDataPath, relative.TrimStart('/'));

        public override object Call(string method, object[] args)
        {
            switch (method)
            {
                case "Save":
                    string dir = Under((string)args[0]);
                    Directory.CreateDirectory(dir);
                    File.WriteAllText(Path.Combine(dir, (string)args[1]), (string)args[2]);
                    return null;
                case "Read":
                    string file = Under((string)args[0]);
                    return File.Exists(file) ? File.ReadAllText(file) : "";
                default: return base.Call(method, args);
            }
        }
    }

    // unity.pfplugins.com.deviceinfo.DeviceInfoDelegate: device facts, network state and the accelerometer switch.
    internal sealed class DeviceInfoDelegate : JavaStandIn
    {
        public static int AccelerometerState = 1;

        public override string JavaName => "unity.pfplugins.com.deviceinfo.DeviceInfoDelegate";

        public override object Call(string method, object[] args)
        {
            switch (method)
            {
                case "UsedRamMemory": return (Environment.WorkingSet / (1024 * 1024)).ToString(CultureInfo.InvariantCulture);
                case "APIVersion": return Environment.OSVersion.Version.Major;
                case "OSVersion": return RuntimeInformation.OSDescription;
                case "GetBundleVersion": return Application.version;
                case "GetVersionCode": return 1;
                case "GetSystemLanguage":
                    string lang = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
                    return lang == "iv" ? "en" : lang;
                case "NetworkType": return 0;
                case "isWifiConnected": return WifiUp();
                case "SetAccelerometerState": AccelerometerState = (int)args[1]; return null;
                default: return base.Call(method, args);
            }
        }

        static bool WifiUp()
        {
            if (!Directory.Exists("/sys/class/net")) return false;
            foreach (var dev in Directory.GetDirectories("/sys/class/net"))
                if (Directory.Exists(Path.Combine(dev, "wireless")) && File.Exists(Path.Combine(dev, "operstate"))
                    && File.ReadAllText(Path.Combine(dev, "operstate")).Trim() == "up")
                    return true;
            return false;
        }
    }
}
