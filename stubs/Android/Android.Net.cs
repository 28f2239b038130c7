// Stand-in for Android.Net: URIs, and Wi-Fi joined to the network the device stand-in names.
using System.Collections.Generic;

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        readonly string text;

        internal Uri(string text, string filePath = null) { this.text = text; FilePath = filePath; }

        /// <summary>The file a content:// URI gives access to.</summary>
        internal string FilePath { get; }

        public static Uri Parse(string uriString) => new Uri(uriString);

        public override string ToString() => text;
    }
}

namespace Android.Net.Wifi
{
    public enum SupplicantState { Disconnected, Completed }

    public class WifiConfiguration : Java.Lang.Object
    {
        public string Ssid { get; set; }
        public int NetworkId { get; set; }
    }

    public class WifiInfo : Java.Lang.Object
    {
        public string SSID { get; set; }
        public SupplicantState SupplicantState { get; set; }
    }

    public class WifiManager : Java.Lang.Object
    {
        public IList<WifiConfiguration> ConfiguredNetworks { get; } = new List<WifiConfiguration>();

        public WifiInfo ConnectionInfo => StandIn.DeviceSettings.WifiSsid == ""
            ? new WifiInfo { SSID = "<unknown ssid>", SupplicantState = SupplicantState.Disconnected }
            : new WifiInfo { SSID = "\"" + StandIn.DeviceSettings.WifiSsid + "\"", SupplicantState = SupplicantState.Completed };

        /// <summary>
        /// Returns true and changes nothing here; on Android these act on the Wi-Fi connection.
        /// </summary>
        public bool Disconnect() => true;
        public bool EnableNetwork(int netId, bool attemptConnect) => true;
        public bool Reconnect() => true;
    }
}
