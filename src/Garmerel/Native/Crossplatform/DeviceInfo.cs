/*
 * Gives static access to Android device data and network checks. Init must run before any member
 * that calls through javaClass; it creates a GameObject carrying this component and loads the Java
 * delegate class, and it returns early once that class is set. Most properties forward to static
 * Java methods, some passing the current Unity activity. IsNetworkAvailable fetches a text file
 * over HTTP and caches the answer between checks, and MacAddress tries three sources in turn.
 */
using System;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using UnityEngine;
using Garmerel.Utils;

namespace Garmerel.Native.Crossplatform
{
    public class DeviceInfo : MonoBehaviour
    {
        #region Metadata

        /// <summary>
        /// Each call builds a new AndroidJavaClass for the Unity player and reads its
        /// currentActivity static field, so nothing is cached between calls.
        /// </summary>
        public class Android
        {
            public static AndroidJavaClass GetUnityPlayer()
            {
                return new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            }

            public static AndroidJavaObject GetUnityActivity()
            {
                return GetUnityPlayer().GetStatic<AndroidJavaObject>("currentActivity");
            }
        }


        public enum NETWORK_TYPE
        {
            GPRS = 1,
            EDGE = 2,
            UMTS = 3,
            HSDPA = 8,
            HSUPA = 9,
            HSPA = 10
        }

        #endregion

        #region Variables

        /// <summary>
        /// Value of Extensions.GetTimestamp when the last network check ran; compared in
        /// HasInternetCheckTimeoutPassed.
        /// </summary>
        private static int _prevTimestamp = 0;
        /// <summary>
        /// Answer of the last check, returned while the interval has not passed; false before any
        /// check.
        /// </summary>
        private static bool _lastResult = false;

        private static Func<string, bool> _pingFunc;

        /// <summary>
        /// Returns at once when javaClass is already set, so repeat calls add no further GameObject
        /// or Java class.
        /// </summary>
        public static void Init()
        {
            if(javaClass != null) return;

            var gobj = new GameObject("DeviceInfo");
            gobj.AddComponent<DeviceInfo>();

            javaClass = new AndroidJavaClass("unity.pfplugins.com.deviceinfo.DeviceInfoDelegate");
        }
        #endregion
        #region Properties

        public static string UsedRamMemory
        {
            get { return javaClass.CallStatic<string>("UsedRamMemory"); }
        }

        public static int SDKVersion
        {
            get { return javaClass.CallStatic<int>("APIVersion"); }
        }

        public static string OSVersion
        {
            get { return javaClass.CallStatic<string>("OSVersion"); }
        }

        /// <summary>
        /// Each read calls Java again with the current activity; the private setter discards any
        /// value given.
        /// </summary>
        public static string BundleVersion
        {
            get { return javaClass.CallStatic<string>("GetBundleVersion", Android.GetUnityActivity()); }
            private set { }
        }
        public static int VersionCode
        {
            get { return javaClass.CallStatic<int>("GetVersionCode", Android.GetUnityActivity()); }
            private set { }
        }
        public static string SystemVersion
        {
            get
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Returns "and" on every call.
        /// </summary>
        public static string Platform
        {
            get
            {
                var platform = string.Empty;
                
                platform = "and";

                return platform;
            }
        }
        public static string SystemLanguage
        {
            get
            {
                var lang = string.Empty;
                lang = javaClass.CallStatic<string>("GetSystemLanguage");
                return lang;
            }
        }

        /// <summary>
        /// The first source with a non-empty result wins: network interfaces, then the wlan0 sysfs
        /// file, then WifiManager. The last two strip colons so their format matches the colon-free
        /// PhysicalAddress string of the first.
        /// </summary>
        public static string MacAddress
        {
            get
            {
                var itemMacAddress = GetAndroidMacAddress1();
                
                if (!string.IsNullOrEmpty(itemMacAddress))
                    return itemMacAddress;

                itemMacAddress = GetAndroidMacAddress2();

                if (string.IsNullOrEmpty(itemMacAddress))
                    itemMacAddress = GetAndroidMacAddress3();

                return itemMacAddress;
            }
        }

        public static int NetworkType
        {
            get { return javaClass.CallStatic<int>("NetworkType", Android.GetUnityActivity()); }
        }

        public static bool IsWiFiConnected
        {
            get { return javaClass.CallStatic<bool>("isWifiConnected", Android.GetUnityActivity()); }
        }
        #endregion

        #region Public Methods

        private static AndroidJavaClass javaClass;

        /// <summary>
        /// Between checks, the cached _lastResult is returned with no network traffic. Otherwise
        /// the second URL is tried only when the first fails, and the outcome is logged and cached.
        /// Each request runs synchronously and waits up to its 2500 ms timeout for a response.
        /// </summary>
        public static bool IsNetworkAvailable()
        {
            if (!HasInternetCheckTimeoutPassed())
            {
                return _lastResult;
            }

            // Assigns the delegate on every check, so _pingFunc points at Ping whenever it is
            // called.
            SetPingFunction();

            var result = _pingFunc("http://cdn5.ping-host.example/ping.txt");

            if (!result)
            {
                result = _pingFunc("http://cdn2.ping-host.example/ping.txt");
            }

            PrintPingResult(result);

            _lastResult = result;

            return result;
        }

        public static void SetAccelerometerState(int flag)
        {
            javaClass.CallStatic("SetAccelerometerState", Android.GetUnityActivity(), flag);
        }

        public static bool IsAppInstalled(string parameter)
        {
            return IsAppInstalledOnAndroid(parameter);
        }

        #endregion

        #region Helper Methods

        /// <summary>
        /// A non-null launch intent counts as installed. An exception from
        /// getLaunchIntentForPackage is logged as a warning and leaves the intent null, and any
        /// other exception is logged as an error; both give false.
        /// </summary>
        private static bool IsAppInstalledOnAndroid(string bundleId)
        {
            try
            {
                var up = Android.GetUnityActivity();
                var packageManager = up.Call<AndroidJavaObject>("getPackageManager");
                AndroidJavaObject launchIntent = null;

                try
                {
                    launchIntent =
                        packageManager.Call<AndroidJavaObject>("getLaunchIntentForPackage", bundleId);
                }
                catch (Exception ex)
                {
                    Debug.LogWarning("AppDetector: Can't find app: " + ex);
                }

                return launchIntent != null;
            }
            catch (Exception e)
            {
                Debug.LogError("AppDetector: Caught exception: " + e);
            }
            return false;
        }

        private static bool IsAppInstalledOnIos(string urlScheme)
        {
            return false;
        }

        /// <summary>
        /// Lets at most one check run per 5 units of Extensions.GetTimestamp: with _prevTimestamp
        /// at 100, a timestamp of 103 returns false and keeps 100, while 105 returns true and
        /// stores 105.
        /// </summary>
        private static bool HasInternetCheckTimeoutPassed()
        {
            var currentTimestamp = Extensions.GetTimestamp();

            if (currentTimestamp - _prevTimestamp < 5)
            {
                return false;
            }

            _prevTimestamp = currentTimestamp;
            return true;
        }

        private static void SetPingFunction()
        {
            _pingFunc = Ping;
        }

        /// <summary>
        /// Only a status from 200 to 298 counts, and then the body must contain OK within its first
        /// 80 characters. Any exception, including a timeout or an error status for which
        /// GetResponse throws, gives false.
        /// </summary>
        private static bool Ping(string url)
        {
            var result = string.Empty;

            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Timeout = 2500;

            try
            {
                using (var response = (HttpWebResponse)request.GetResponse())
                {
                    var internetIsAvailable = ((int)response.StatusCode < 299) && ((int)response.StatusCode >= 200);

                    if (!internetIsAvailable)
                    {
                        return false;
                    }

                    using (var reader = new StreamReader(response.GetResponseStream()))
                    {
                        // Slots the read does not fill stay as null characters and are appended
                        // too; Contains still finds OK among them.
                        var dataString = new char[80];
                        reader.Read(dataString, 0, dataString.Length);

                        foreach (var l in dataString)
                        {
                            result += l;
                        }

                        return result.Contains("OK");
                    }
                }
            }
            catch (Exception)
            {
            }

            return false;
        }

        private static void PrintPingResult(bool isAvbl)
        {
            Debug.Log((isAvbl)
                ? ("Ping has been successfully done, internet is <color=green>available</color>")
                : ("Ping failed, internet is <color=red>not available</color>"));
        }

        /// <summary>
        /// Takes the first interface whose PhysicalAddress string is non-empty and does not start
        /// with four zero digits; any exception yields an empty string.
        /// </summary>
        private static string GetAndroidMacAddress1()
        {
            var itemMacAddress = string.Empty;

            try
            {
                var nics = NetworkInterface.GetAllNetworkInterfaces();

                foreach (var netInterface in nics)
                {
                    var address = netInterface.GetPhysicalAddress();
                    var mac = address.ToString();

                    if (string.IsNullOrEmpty(mac) || mac.StartsWith("0000"))
                    {
                        continue;
                    }
                    itemMacAddress = mac;
                    break;
                }
            }
            catch
            {
            }

            return itemMacAddress;
        }

        /// <summary>
        /// A missing or unreadable file is swallowed and the empty string is kept. If the file is
        /// empty, ReadLine gives null and Replace throws, so null is returned; MacAddress treats
        /// null like empty.
        /// </summary>
        private static string GetAndroidMacAddress2()
        {
            var itemMacAddress = string.Empty;
            
            try
            {
                using (var sr = new StreamReader("/sys/class/net/wlan0/address"))
                {
                    itemMacAddress = sr.ReadLine();
                    itemMacAddress = itemMacAddress.Replace(":", string.Empty);
                }
            }
            catch
            {
            }

            return itemMacAddress;
        }

        /// <summary>
        /// Unlike the other two sources, exceptions from these Java calls are not caught here and
        /// reach the caller of MacAddress.
        /// </summary>
        private static string GetAndroidMacAddress3()
        {
            var itemMacAddress = string.Empty;

            var unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            var currentActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
            var context = new AndroidJavaClass("android.content.Context");
            var wifiService = context.GetStatic<string>("WIFI_SERVICE");
            var wm = currentActivity.Call<AndroidJavaObject>("getSystemService", wifiService);
            var info = wm.Call<AndroidJavaObject>("getConnectionInfo");

            // getMacAddress gives null when Wi-Fi has no address, which reads as no address.
            itemMacAddress = info.Call<string>("getMacAddress") ?? string.Empty;
            itemMacAddress = itemMacAddress.Replace(":", string.Empty);

            return itemMacAddress;
        }

        #endregion
    }
}
