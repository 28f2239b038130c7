/*
 * Runs the wizard's final step, which confirms that the device can reach the recorder over its
 * Wi-Fi network. The verify button and OnAppearing both go through CheckLocalNetworkAccess. When
 * no series is known, that method detects the recorder family at the main address and fills
 * mainPage.NVRSeries from the answer; otherwise it tests the port for that series. The flag
 * firstTimeAppearing makes the font and colour tweaks run once, whichever of BeforeAppearing and
 * OnAppearing runs first. The flag needToCheckLocalNetworkAccess stops repeat probes once a probe
 * succeeded or the series needs none.
 */
using Xamarin.Forms;
using System;

using System.Threading.Tasks;

using Acr.UserDialogs;


namespace PritaRo
{
    public partial class ConnectionWizardLastPage : CustomWizardPage, IWizardPage
    {
        /// <summary>
        /// Loading dialog created on the first verify click and reused, retitled and shown again,
        /// on later clicks.
        /// </summary>
        IProgressDialog activityIndicator = null;

        bool firstTimeAppearing = true;
        bool needToCheckLocalNetworkAccess = true;

        public ConnectionWizardLastPage(ConnectionWizardMainPage mainPage) : base(mainPage)
        {
            InitializeComponent();

            VerifyConnectionButton.Clicked += async delegate (Object sender, EventArgs e)
            {
                bool connected = false;
                string wifiName = await DependencyService.Get<IWifiSettingsService>().GetCurrentWifiName();
                // The probe runs only when the current Wi-Fi name is non-empty and starts with
                // "MN"; otherwise connected stays false and the error alert appears without any
                // probe.
                if ((wifiName != "") && (wifiName.StartsWith("MN")))
                {
                    if (activityIndicator == null)
                    {
                        activityIndicator = UserDialogs.Instance.Loading("Verifying recorder connection status...", null, null, true, null);
                    }
                    else
                    {
                        activityIndicator.Title = "Verifying recorder connection status...";
                        activityIndicator.Show();
                    }
                    // The probe runs on a worker thread; connected is written there and read only
                    // after the await, so the alerts below see the result.
                    await Task.Run(async () =>
                    {
                        bool connectionOk = await CheckLocalNetworkAccess();
                        if (connectionOk)
                            connected = true;
                    });
                    activityIndicator.Hide();
                }
                if (connected)
                {
                    await DisplayAlert("Connection OK", "GURU is correctly connected to the recorder", "OK");
                    // On success this wizard page is popped off the navigation stack.
                    await Navigation.PopAsync();

                }
                else
                {
                    await DisplayAlert("Connection Error", "GURU is not connected to the recorder. Ensure the NVR’s Wifi and your Device’s Wifi are enabled and that you have selected the proper product. Please retry", "OK");
                }
            };

        }
        protected async override void OnAppearing()
        {
            base.OnAppearing();

            // Scaling runs only while the flag is still set; running it again would shrink the
            // fonts further on each appearance.
            if (firstTimeAppearing)
            {
                if (DeviceUtility.DeviceFamily == DeviceFamily.Android)
                {
                    Label.TextColor = Color.Black;
                    Label.Opacity = 1;
                    VerifyConnectionButton.FontSize = VerifyConnectionButton.FontSize * 0.9;
                }
                else
                    Label.FontSize = Label.FontSize * 0.7;
            }

            firstTimeAppearing = false;
            if (needToCheckLocalNetworkAccess)
            {
                // Only an unknown series, "x-series" or "el series" is probed here; any other
                // series turns the check off for good. A failed probe leaves the flag set, so the
                // next appearance tries again.
                if ((mainPage.NVRSeries == null) || (mainPage.NVRSeries == "") || (mainPage.NVRSeries.ToLower() == "x-series") || (mainPage.NVRSeries.ToLower() == "el series"))
                {
                    if (await CheckLocalNetworkAccess())
                    {
                        needToCheckLocalNetworkAccess = false;
                    }
                }
                else
                {
                    needToCheckLocalNetworkAccess = false;
                }
            }

        }

        /// <summary>
        /// Called before the page appears; if it runs first, it applies the 0.7 label scale itself
        /// and clears the flag, so OnAppearing skips its own tweaks.
        /// </summary>
        public void BeforeAppearing()
        {
            if (firstTimeAppearing)
            {
                Label.FontSize = Label.FontSize * 0.7;
            }

            firstTimeAppearing = false;
        }

        private async Task<bool> CheckLocalNetworkAccess()
        {
            bool canConnect = false;

            // With no series known, the recorder family is detected instead, and a known type also
            // stores a series name for later steps. A known type outside the four cases below
            // still counts as connected but leaves the series empty.
            if ((mainPage.NVRSeries == null) || (mainPage.NVRSeries == ""))
            {
                int recType = await DependencyService.Get<IWifiSettingsService>().CheckDeviceFamilyConnection("", SecurityAuditUtilities.NVRMainAddress, 6);
                if (DeviceUtility.KnownRecorderType(recType))
                {
                    canConnect = true;
                    if (recType == (int)RecorderFamilyType.FamilyType.marchr5Mobile)
                        mainPage.NVRSeries = "8000 Series";
                    else if (recType == (int)RecorderFamilyType.FamilyType.marchRMP_ELS)
                        mainPage.NVRSeries = "el series";
                    else if (recType == (int)RecorderFamilyType.FamilyType.marchRMP_UTG)
                        mainPage.NVRSeries = "ridesafe xt";
                    else if (recType == (int)RecorderFamilyType.FamilyType.marchRMP)
                        mainPage.NVRSeries = "x-series";
                }

            }
            else
            {
                // With a series known, success means the port that ProvisioningUtilities returns
                // for that series answers at the main address within the given limit of 6.
                if (await DependencyService.Get<IWifiSettingsService>().CheckConnectionPort(SecurityAuditUtilities.NVRMainAddress, ProvisioningUtilities.GetWifiConnectionPort(mainPage.NVRSeries), 6))
                    canConnect = true;
            }
            return canConnect;
        }
    }
}
