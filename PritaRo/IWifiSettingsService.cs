using System.Net;
using System.Threading.Tasks;

namespace PritaRo
{
    public interface IWifiSettingsService
    {
        void SetHttpTimeout(HttpWebRequest request, int timeout);
        bool SendTwitter(string title, string hashTag, string url, string quote);
        bool SendFacebook(string title, string hashTag, string url, string quote);
        /// <summary>
        /// timeoutSeconds is in seconds; CheckWiFiConnectivity passes 6 to CheckConnectionPort.
        /// </summary>
        Task<int> CheckDeviceFamilyConnection(string nvrseries, string NVRAddress, int timeoutSeconds);
        Task<bool> CheckConnectionPort(string NVRAddress, int port, int timeoutSeconds);
        Task<int> SetWifi(string serialNum);
        Task<bool> SwitchCurrentConnectionAsync(string nvrConnectionSSID);
        Task<bool> CheckInternetConnectionAsync();
        /// <summary>
        /// ProvisioningUtilities compares the name with "" and expects four characters starting
        /// with "MN".
        /// </summary>
        Task<string> GetCurrentWifiName();
    }
}
