/*
 * Shows a data-loading error alert whose wording depends on whether the device's Wi-Fi looks like
 * a recorder network. It asks the platform Wi-Fi service for the current network name, and for a
 * matching name it probes the recorder's main address to pick between a "still connected to the
 * NVR" alert and a generic internet error. Any other network name gets the default loading message
 * or the caller's own message.
 */
using System;
using System.Threading.Tasks;
using System.Net.NetworkInformation;
using Xamarin.Forms;

namespace PritaRo
{
    public static class AlertsClass
    {
        public static async Task AlertInternetConnection(Page form, string nvrSeries = "", string newMessage = "") //check internet connection
        {
            string wifiName = "";

            try
            {
                // If the lookup throws, the name stays empty, which fails the recorder-name test
                // and falls through to the loading-error branches.
                wifiName = await DependencyService.Get<IWifiSettingsService>().GetCurrentWifiName();
            }
            catch (Exception) 
            {
                wifiName = "";
            }

            // For example "MN12" matches, while "MN123" or "XMN1" do not.
            if (wifiName.StartsWith("MN", StringComparison.CurrentCulture) && wifiName.Length == 4)
            {              
                bool connectedToNVR = false;

                // Without a series the recorder family is probed at the main address; with a
                // series only that series' Wi-Fi port is checked.
                if (nvrSeries == null || nvrSeries == "")
                {              
                    if (DeviceUtility.KnownRecorderType(await DependencyService.Get<IWifiSettingsService>().CheckDeviceFamilyConnection(nvrSeries, SecurityAuditUtilities.NVRMainAddress, 6)))
                    {
                        connectedToNVR = true;
                    }
                }
                else
                {             
                    if (await DependencyService.Get<IWifiSettingsService>().CheckConnectionPort(SecurityAuditUtilities.NVRMainAddress, ProvisioningUtilities.GetWifiConnectionPort(nvrSeries), 6))
                    {
                        connectedToNVR = true;
                    }
                }


                if (connectedToNVR)
                {
                    await form.DisplayAlert("Alert", "Your Wi-Fi is still connected to the NVR. Please go to your device’s settings to alter this", "OK");
                }
                else
                {
                    await form.DisplayAlert("Error", "Please verify your internet connection", "OK");
                }
            }
            else if (newMessage == "")
                await form.DisplayAlert("Error While Loading Data", "Please verify your Internet connection", "OK");
            else
                await form.DisplayAlert("Error While Loading Data", newMessage, "OK");
        }
    }
}
