/*
 * Runs the wizard step in which the user joins the recorder's Wi-Fi network through the system
 * settings. CheckSerial takes the serial from the previous page. If the device is already on an
 * "MN" network and the recorder answers, the wizard exits. Otherwise CheckSerial rewrites the
 * network name in the instructions, copies text to the clipboard and passes the serial to the next
 * page. OnAppearing and BeforeAppearing share firstTimeAppearing, so the platform layout tweaks
 * run once, and ShowClickHere plays a hint animation guarded by a flag stored through
 * DatabaseHandler.
 */
using System;

using Xamarin.Forms;

using Acr.UserDialogs;
using System.Threading.Tasks;

namespace PritaRo
{
    public partial class ConnectionWizardSecondPage : CustomWizardPage, IWizardPage
    {
        /// <summary>
        /// Loading dialog created on its first use in CheckSerial and reused afterwards.
        /// </summary>
        IProgressDialog activityIndicator = null;

        public ConnectionWizardSecondPage(ConnectionWizardMainPage mainPage) : base(mainPage)
        {
            InitializeComponent();

            GoToSettingsButton.Clicked += async delegate (Object sender, EventArgs e)
            {
                // Opens the system settings through the platform service; the handler awaits
                // nothing.
                DependencyService.Get<IAppleService>().OpenSettings();
            };

        }

        /// <summary>
        /// Cleared after the first OnAppearing or BeforeAppearing, so the font scaling is not
        /// compounded on later appearances.
        /// </summary>
        bool firstTimeAppearing = true;

        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (firstTimeAppearing)
            {
                if (DeviceUtility.DeviceFamily == DeviceFamily.Apple)
                {
                    Label2.FontSize = Label2.FontSize * 0.7;
                    Label3.FontSize = Label3.FontSize * 0.7;
                    ConnectionLabel1.FontSize = ConnectionLabel1.FontSize * 0.7;
                    ConnectionLabel2.FontSize = ConnectionLabel2.FontSize * 0.7;
                    GoToSettingsButton.FontSize = GoToSettingsButton.FontSize * 0.8;
                }
                popup_image1_click_here.Source = ImageSource.FromFile(ImagesUtility.GetImageFullPath("click_here.png"));
                // On Android the instruction texts get Android wording, and the popup images are
                // hidden. The new ConnectionLabel1 text keeps the "MN00" placeholder that
                // CheckSerial rewrites, but the new ConnectionLabel2 text has none.
                if (DeviceUtility.DeviceFamily == DeviceFamily.Android)
                {
                    Label2.Text = "The following steps are performed in the Android Settings page. Read the steps, then tap the button at the bottom of this page, which exits GURU and opens the Android Settings.";
                    ConnectionLabel1.Text = "In Settings, under Connections/Wi-Fi, select the MN00 network.";
                    Label3.Text = "The required password was saved to the clipboard, paste this password when prompted.";
                    ConnectionLabel2.Text = "Exit Settings and return to GURU before the next step.";

                    Label2.Opacity = 1;
                    Label2.TextColor = Color.Black;

                    ConnectionLabel1.Opacity = 1;
                    ConnectionLabel1.TextColor = Color.Black;

                    ConnectionLabel1_1.Opacity = 1;
                    ConnectionLabel1_1.TextColor = Color.Black;

                    Label3.Opacity = 1;
                    Label3.TextColor = Color.Black;

                    Label3_1.TextColor = Color.Black;
                    Label3_1.Opacity = 1;

                    ConnectionLabel2.Opacity = 1;
                    ConnectionLabel2.TextColor = Color.Black;

                    ConnectionLabel2_1.TextColor = Color.Black;
                    ConnectionLabel2_1.Opacity = 1;

                    GoToSettingsButton.FontSize = GoToSettingsButton.FontSize * 0.9;

                    popup_image2.IsVisible = false;
                    popup_image1.IsVisible = false;
                }

            }

            firstTimeAppearing = false;
        }


        public override void ShowClickHere()
        {
            // The hint plays only if the stored flag says it has not been shown; the flag is set
            // before the animation starts, so a second call does nothing.
            if (!DatabaseHandler.ClickImageShowed.GetImageShowed())
            {
                DatabaseHandler.ClickImageShowed.SetImageShowed();
                click_here_layout.IsVisible = true;
                // Three chained animations run under the same name: fade in over 1000 ms, hold at
                // full opacity for 2000 ms, then fade out over 1000 ms before hiding the layout
                // and the image. Each repeat callback returns false, so every stage runs once.
                this.Animate("animation", (val) =>
                {
                    popup_image1_click_here.Opacity = val;
                }, 0, 1, 1, 1000, Easing.Linear, (v, c) =>
                {
                    this.Animate("animation", (val) =>
                    {
                        popup_image1_click_here.Opacity = val;
                    }, 1, 1, 1, 2000, Easing.Linear, (v1, c1) =>
                    {
                        this.Animate("animation", (val) =>
                        {
                            popup_image1_click_here.Opacity = val;
                        }, 1, 0, 1, 1000, Easing.Linear, (v2, c2) =>
                        {
                            click_here_layout.IsVisible = false;
                            popup_image1_click_here.IsVisible = false;
                        }, () => false);
                    }, () => false);
                }, () => false);

            }
        }


        public override async Task CheckSerial()
        {
            bool found = false;
            string serial = previousPage.SerialScanned();
            // Two characters or fewer counts as missing, because the network name uses the last
            // two characters; for example, serial "1234" gives "MN34". The user is sent back to
            // the previous page.
            if (serial.Length <= 2)
            {
                await DisplayAlert("Missing Serial Number", "A serial number is required to continue with the wizard", "OK");
                mainPage.CurrentPage = previousPage;
            }
            else
            {
                string wifiName = await DependencyService.Get<IWifiSettingsService>().GetCurrentWifiName();
                // The recorder is probed only when the device is already on a network whose name
                // starts with "MN".
                if ((wifiName != "") && (wifiName.StartsWith("MN")))
                {
                    found = false;
                    if (activityIndicator == null)
                    {
                        activityIndicator = UserDialogs.Instance.Loading("Verifying recorder connection status...", null, null, true, null);
                    }
                    else
                    {
                        activityIndicator.Title = "Verifying recorder connection status...";
                        activityIndicator.Show();
                    }
                    await Task.Run(async () =>
                    {
                        // Unknown series: detect the family and record the series name. Known
                        // series: test the Wi-Fi port for that series.
                        if ((mainPage.NVRSeries == null) || (mainPage.NVRSeries == ""))
                        {
                            int recType = await DependencyService.Get<IWifiSettingsService>().CheckDeviceFamilyConnection("", SecurityAuditUtilities.NVRMainAddress, 6);
                            if (DeviceUtility.KnownRecorderType(recType))
                            {
                                found = true;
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
                            if (await DependencyService.Get<IWifiSettingsService>().CheckConnectionPort(SecurityAuditUtilities.NVRMainAddress, ProvisioningUtilities.GetWifiConnectionPort(mainPage.NVRSeries), 6))
                                found = true;
                        }
                    });
                    activityIndicator.Hide();
                    if (found)
                    {
                        await DisplayAlert("Connection OK", "Already connected to the correct recorder. The Connection Wizard will now exit.", "OK");
                        // Already connected, so the wizard is popped and no label or clipboard
                        // work is done.
                        await Navigation.PopAsync();
                        return;
                    }
                }

                // The placeholder position is remembered in posMN1, because after the first
                // replacement the label no longer contains "MN00". Later calls replace the four
                // characters at the saved position; for example, "MN34" becomes "MN57" for a new
                // serial ending in 57.
                int pos = ConnectionLabel1.Text.IndexOf("MN00");
                if (pos != -1)
                {
                    posMN1 = pos;
                }
                string oldText = ConnectionLabel1.Text.Substring(posMN1, 4);

                ConnectionLabel1.Text = ConnectionLabel1.Text.Replace(oldText, "MN" + serial.Substring(serial.Length - 2));

                pos = ConnectionLabel2.Text.IndexOf("MN00");
                if (pos != -1)
                {
                    posMN2 = pos;
                }
                // ConnectionLabel2 is rewritten only once a placeholder has been found in it on
                // some call.
                if (posMN2 != -1)
                {
                    oldText = ConnectionLabel2.Text.Substring(posMN2, 4);
                    ConnectionLabel2.Text = ConnectionLabel2.Text.Replace(oldText, "MN" + serial.Substring(serial.Length - 2));
                }
                // The clipboard gets "MN" plus the full serial, while the labels show only its
                // last two characters; the serial is then handed to the next page.
                DependencyService.Get<IAppleService>().SetClipboard("MN" + serial);
                nextPage.SetConnection(serial);
            }
        }


        /// <summary>
        /// Saved placeholder positions in the two connection labels; -1 means not found yet.
        /// </summary>
        int posMN1 = -1;
        int posMN2 = -1;

        /// <summary>
        /// If it runs before OnAppearing, it applies the same scaling as the Apple branch and loads
        /// the hint image, then clears the flag so OnAppearing skips its own tweaks.
        /// </summary>
        public void BeforeAppearing()
        {
            if (firstTimeAppearing)
            {
                Label2.FontSize = Label2.FontSize * 0.7;
                Label3.FontSize = Label3.FontSize * 0.7;
                ConnectionLabel1.FontSize = ConnectionLabel1.FontSize * 0.7;
                ConnectionLabel2.FontSize = ConnectionLabel2.FontSize * 0.7;
                GoToSettingsButton.FontSize = GoToSettingsButton.FontSize * 0.8;
                popup_image1_click_here.Source = ImageSource.FromFile(ImagesUtility.GetImageFullPath("click_here.png"));
            }
            firstTimeAppearing = false;
        }
    }
}
