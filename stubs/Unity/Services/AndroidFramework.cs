// Stand-ins for the Android framework objects the game reaches through AndroidJavaClass/AndroidJavaObject:
// UnityPlayer.currentActivity, Context.WIFI_SERVICE, the activity, its PackageManager, WifiManager and WifiInfo.
using System.Linq;
using System.Net.NetworkInformation;

namespace UnityEngine.AndroidStandIns
{
    // com.unity3d.player.UnityPlayer: the static field currentActivity.
    internal sealed class UnityPlayer : JavaStandIn
    {
        static readonly Activity activity = new Activity();
        public override string JavaName => "com.unity3d.player.UnityPlayer";
        public override object GetStatic(string field) => field == "currentActivity" ? activity : base.GetStatic(field);
    }

    // android.content.Context: the WIFI_SERVICE constant.
    internal sealed class AndroidContext : JavaStandIn
    {
        public override string JavaName => "android.content.Context";
        public override object GetStatic(string field) => field == "WIFI_SERVICE" ? "wifi" : base.GetStatic(field);
    }

    // android.app.Activity: getPackageManager and getSystemService("wifi").
    internal sealed class Activity : JavaStandIn
    {
        public override string JavaName => "android.app.Activity";
        public override object Call(string method, object[] args) => method switch
        {
            "getPackageManager" => new PackageManager(),
            "getSystemService" when (string)args[0] == "wifi" => new WifiManager(),
            "getSystemService" => null,
            _ => base.Call(method, args),
        };
    }

    // android.content.pm.PackageManager: no other app is installed here, so there is no launch intent.
    internal sealed class PackageManager : JavaStandIn
    {
        public override string JavaName => "android.content.pm.PackageManager";
        public override object Call(string method, object[] args) => method == "getLaunchIntentForPackage" ? null : base.Call(method, args);
    }

    // android.net.wifi.WifiManager: getConnectionInfo.
    internal sealed class WifiManager : JavaStandIn
    {
        public override string JavaName => "android.net.wifi.WifiManager";
        public override object Call(string method, object[] args) => method == "getConnectionInfo" ? new WifiInfo() : base.Call(method, args);
    }

    // android.net.wifi.WifiInfo: getMacAddress, this machine's first hardware address (Android's fixed answer when none).
    internal sealed class WifiInfo : JavaStandIn
    {
        public override string JavaName => "android.net.wifi.WifiInfo";
        public override object Call(string method, object[] args)
        {
            if (method != "getMacAddress") return base.Call(method, args);
            var bytes = NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .Select(n => n.GetPhysicalAddress().GetAddressBytes()).FirstOrDefault(b => b.Length == 6 && b.Any(x => x != 0));
            return bytes == null ? "02:00:00:00:00:00" : string.Join(":", bytes.Select(b => b.ToString("x2")));
        }
    }
}
