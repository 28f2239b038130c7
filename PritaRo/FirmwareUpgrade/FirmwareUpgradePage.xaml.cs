/*
 * Guides the user through upgrading a recorder's software from a file named in a downloaded
 * firmware list. OnAppearing confirms the phone is on the recorder's Wi-Fi, builds the helper
 * utilities, takes the file name and target family from the list line matching the asset's title,
 * then asks for the admin password or reuses the stored one. InitHttpClient checks the
 * credentials, finds the HTTPS ports over SSH and from the info page, and reveals the upgrade
 * controls after the version and family checks. Upgrade then posts the file. State passes between
 * steps through page fields and App's provisioning user, password and port.
 */
using PritaRo.SourceCode.Utilities.HttpClientUtility;
using Renci.SshNet;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static PritaRo.FirmwareUpgrade.FirmwareUpgradeUtility;

namespace PritaRo.FirmwareUpgrade
{
    public partial class FirmwareUpgradePage : CustomContentPage
    {
        /// <summary>
        /// Both utilities are rebuilt on every OnAppearing that passes the connection check, before
        /// the firmware list is read, and Upgrade and InitHttpClient use whichever instances are
        /// current.
        /// </summary>
        FirmwareUpgradeUtility fwUpgradeUtility;
        PritaRo.SourceCode.FirmwareUpgrade.FirmwareUploadUtility fwUploadUtility;

        asset_item item;

        /// <summary>
        /// Port for the upgrade POST only: the info page's httpsPort entry, or
        /// App.provisioningHttpsPort when no info page was read. Login and logout use
        /// App.provisioningHttpsPort instead.
        /// </summary>
        string httpsPort;

        /// <summary>
        /// Drives one shared loading dialog: enabled creates a new one with a black mask and stores
        /// it in progressDialog, while disabled and changeTitle act on that stored dialog, so they
        /// need an earlier enabled call.
        /// </summary>
        public void ActivityIndicatorEnabled(ActivityIndicatorStatus status, string message)
        {
            switch (status)
            {
                case ActivityIndicatorStatus.enabled:
                    {
                        progressDialog = Acr.UserDialogs.UserDialogs.Instance.Loading(message, null, null, true, Acr.UserDialogs.MaskType.Black);
                        break;
                    }

                case ActivityIndicatorStatus.disabled:
                    {
                        progressDialog.Hide();
                        break;
                    }

                case ActivityIndicatorStatus.changeTitle:
                    {
                        progressDialog.Title = message;
                        break;
                    }
            }
        }
        /// <summary>
        /// Returns true only when the Wi-Fi name starts with "MN" and the recorder answers on its
        /// connection port. Otherwise it lets the user open the connection wizard or leave, and
        /// returns false in both cases so OnAppearing stops.
        /// </summary>
        private async Task<bool> CheckConnection()
        {
            bool connected = false;

            var wifiName = await DependencyService.Get<IWifiSettingsService>().GetCurrentWifiName();
            // An empty name fails here without any network probe; the prefix test uses the current
            // culture.
            if (wifiName == "" || !wifiName.StartsWith("MN", StringComparison.CurrentCulture))
            {
                // NOT Connected
                connected = false;
            }
            else
            {
                ActivityIndicatorEnabled(ActivityIndicatorStatus.enabled, "Verifying recorder connection status...");

                // If we are here, this means is connected to the recorder wifi, so let's verify this is the recorder connection (not the wifi repeater)
                await Task.Run(async () =>
                {
                    // Being on the right Wi-Fi is not enough, so this probes NVRMainAddress on the
                    // port from GetWifiConnectionPort; the loading dialog stays up until the
                    // background probe completes.
                    if (await DependencyService.Get<IWifiSettingsService>().CheckConnectionPort(
                       SecurityAuditUtilities.NVRMainAddress, ProvisioningUtilities.GetWifiConnectionPort(""), 6))
                    {
                        connected = true;
                    }
                });

                ActivityIndicatorEnabled(ActivityIndicatorStatus.disabled, "");
            }

            if (connected == true)
                return true;

            // Not connected, Wifi Setting is required
            if (await DisplayAlert("Recorder Connection Required", "You are not connected to the recorder. Click OK to open the connection wizard.", "OK", "Cancel") == true)
            {
                // The wizard receives the UseWifiDongle value set in the constructor, and this
                // page stays on the stack beneath it.
                await Navigation.PushAsync(new ConnectionWizardMainPage(true, "", UseWifiDongle));
            }
            else
            {
                // Cancel leaves the upgrade page entirely.
                await Navigation.PopAsync();
            }

            return false;
        }

        bool firstCheckNVRData = true;

        /// <summary>
        /// Recorder address set by InitHttpClient; Upgrade reuses it, so it is unset until
        /// InitHttpClient has run.
        /// </summary>
        string address;
        /// <summary>
        /// Set in OnAppearing from the firmware list; InitHttpClient parses the target version from
        /// it and Upgrade reads the file of this name from local app data.
        /// </summary>
        string fileName;

        /// <summary>
        /// Used only in InitHttpClient to read the agent HTTPS port; set to null when Connect
        /// throws.
        /// </summary>
        Renci.SshNet.SshClient sshClient;

        Acr.UserDialogs.IProgressDialog progressDialog;

        /// <summary>
        /// The Upgrade click handler is wired once here, unlike the password buttons, which
        /// OnAppearing wires.
        /// </summary>
        public FirmwareUpgradePage(asset_item item, bool? useWifiDongle = true)
        {
            InitializeComponent();
            this.item = item;
            UseWifiDongle = useWifiDongle;

            UpgradeButton.Clicked += Upgrade;
        }

        /// <summary>
        /// Runs on the Upgrade button: checks the admin credentials again, opens a session, uploads
        /// the firmware file and logs out, then either reports the error and leaves the page or
        /// reports success and goes home. The loading dialog is hidden before any alert or prompt.
        /// </summary>
        private async void Upgrade(object sender, EventArgs e)
        {
            ActivityIndicatorEnabled(ActivityIndicatorStatus.enabled, "Uploading software upgrade...");

            var commandUser = "";
            var commandPass = "";

            Exception exception = null;

            try
            {
                // Any exception from this lookup is taken as a wrong admin password.
                var (user, pass) = await fwUploadUtility.GetCommandPassword(address, 23, "admin", App.provisioningPass);
                commandUser = user;
                commandPass = pass;
            }
            catch (Exception)
            {
                ActivityIndicatorEnabled(ActivityIndicatorStatus.disabled, "");

                // Clearing the stored password makes ShowPasswordRequest open the popup instead of
                // retrying with the same value.
                App.provisioningPass = string.Empty;
                PasswordLabel.Text = "Credential Error - Incorrect admin password - Please retry";
                await ShowPasswordRequest();
                return;
            }

            var cookieFound = "";

            try
            {
                var (user, pass) = await fwUploadUtility.GetCommandPassword(address, 23, "admin", App.provisioningPass);
                commandUser = user;
                commandPass = pass;

                // Called with true here and with false in InitHttpClient; the returned cookie goes
                // with both the upload and the logout.
                cookieFound = HttpUtility.GetDeviceSession(address, App.provisioningHttpsPort, commandUser, commandPass, true);

                // The whole firmware file is loaded into memory before the request is sent.
                byte[] fileData = File.ReadAllBytes(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), fileName));

                // Example: with httpsPort "8443" and fileName "3.2.1_fw.bin" the URL ends in
                // ":8443/device/upgrade?name=3.2.1_fw.bin".
                string url = "https://" + address + ":" + httpsPort + "/device/upgrade?name=" + fileName;

                await fwUploadUtility.SendHttpRequest(url, "application/octet-stream", cookieFound, "POST", fileData, 180000);   // 180 seconds timeout to let the device receive the whole firmware file
            }
            catch (Exception ex)
            {
                // Kept rather than reported here, so the dialog is hidden and the session logged
                // out before any message appears.
                exception = ex;
            }

            ActivityIndicatorEnabled(ActivityIndicatorStatus.disabled, "");

            // Logout
            if (!string.IsNullOrEmpty(cookieFound))
            {
                // Logout errors are ignored and never change the reported result.
                try
                {
                    DependencyService.Get<IStreamService>().HttpGet("https://" + address + ":" + App.provisioningHttpsPort + "/Logout",
                        cookieFound, "", "", "");
                }
                catch (Exception)
                {
                }
            }

            // On failure the user may view the text from GetExceptionErrorString, and the page is
            // popped either way.
            if (exception != null)
            {
                if (await DisplayAlert("Problems while uploading the software to the recorder", "Please check software upgrade version and Wi-Fi dongle connection", "Details", "OK") == true)
                {
                    await DisplayAlert("Error", fwUpgradeUtility.GetExceptionErrorString(exception), "OK");
                }

                await Navigation.PopAsync();
            }
            else
            {
                await DisplayAlert("Upload Success", "Please wait for the recorder to complete the upgrade. Front panel LEDs indicate when the recorder has completed the upgrade and is operating correctly.", "OK");
                
                NavigationClass.GoToHomePage(this);
            }

            return;
        }

        /// <summary>
        /// Returns the text between the first match of toExtract and the next "\r\n". Example: a
        /// page containing "system.details.version: 3.1.0\r\n" with that key gives "3.1.0". The key
        /// must be present and followed by CRLF; any space the key omits stays in the result, as
        /// with "system.details.serial:".
        /// </summary>
        public string ExtractFromInfoPage(string toExtract, string infoPage)
        {
            var startingIndex = infoPage.IndexOf(toExtract, StringComparison.CurrentCulture);
            startingIndex += toExtract.Length;

            var endingIndex = infoPage.IndexOf("\r\n", startingIndex, StringComparison.CurrentCulture);
            return infoPage.Substring(startingIndex, endingIndex - startingIndex);
        }

        /// <summary>
        /// Order matters: credentials first, then the agent HTTPS port over SSH, then a session
        /// used to fetch /info, then logout, and only then the version and family checks.
        /// Credential failures return through ShowPasswordRequest; a missing info page, an
        /// unreadable file version, a version not newer or a family mismatch pop the page.
        /// </summary>
        public async Task InitHttpClient()
        {
            // The recorder's address for the login, info and upgrade requests; the SSH step reads
            // SecurityAuditUtilities.NVRMainAddress directly.
            address = SecurityAuditUtilities.NVRMainAddress;
            ActivityIndicatorEnabled(ActivityIndicatorStatus.enabled, "Loading Recorder Info...");

            var responseString = string.Empty;
            var commandUser = string.Empty;
            var commandPass = string.Empty;

            try
            {
                // Same credential check as in Upgrade; failure clears the stored password and
                // reopens the popup.
                var (user, pass) = await fwUploadUtility.GetCommandPassword(address, 23, "admin", App.provisioningPass);
                commandUser = user;
                commandPass = pass;
            }
            catch (Exception)
            {
                ActivityIndicatorEnabled(ActivityIndicatorStatus.disabled, "");

                App.provisioningPass = string.Empty;
                PasswordLabel.Text = "Credential Error - Incorrect admin password - Please retry";
                await ShowPasswordRequest();
                return;
            }

            // GET SSH port
            sshClient = SSHClientUtility.GetSSHClient(SecurityAuditUtilities.NVRMainAddress, SecurityAuditUtilities.NVRSSHPort, App.provisioningUser, App.provisioningPass);
            // If Connect throws, the port falls back to "443" and the SSH read below is skipped.
            try
            {
                sshClient.Connect();
            }
            catch (Exception ex)
            {
                System.Console.WriteLine("ssh connection exception:" + ex.Message);

                sshClient = null;
                App.provisioningHttpsPort = "443";
                ActivityIndicatorEnabled(ActivityIndicatorStatus.disabled, "");
            }

            if (sshClient != null && sshClient.IsConnected == true)
            {
                await Task.Run(() =>
                {
                    try
                    {
                        // Example: output containing "Agent HTTPS port: 8443\n" gives "8443". When
                        // that text is absent, index [1] throws and the port falls back to "443".
                        App.provisioningHttpsPort = sshClient.RunCommand("./showagentports").Result.Split(new string[] { "Agent HTTPS port: " }, StringSplitOptions.None)[1].Split(new string[] { "\n" }, StringSplitOptions.None)[0];
                    }
                    catch (Exception)
                    {
                        App.provisioningHttpsPort = "443";
                        ActivityIndicatorEnabled(ActivityIndicatorStatus.disabled, "");
                    }
                });

                sshClient.Disconnect();
            }

            ActivityIndicatorEnabled(ActivityIndicatorStatus.disabled, "");

            var cookieFound = "";

            try
            {
                // The login counts only when the cookie contains "sessionId"; otherwise it is
                // blanked, which later leads to the password prompt.
                cookieFound = HttpUtility.GetDeviceSession(address, App.provisioningHttpsPort, commandUser, commandPass, false);

                if (cookieFound.Contains("sessionId"))
                {
                    var maybeResponseString = DependencyService.Get<IStreamService>().HttpGet("https://" + address + ":" + App.provisioningHttpsPort + "/info",
                        cookieFound, "", "", "");
                    if (maybeResponseString != null)
                        responseString = (string) maybeResponseString;
                }
                else
                    cookieFound = "";
            }
            catch (Exception)
            {
                responseString = string.Empty;
            }

            if (!string.IsNullOrEmpty(responseString))
            {
                // With an info page, uploads use its httpsPort entry; without one, they use the
                // port found above.
                httpsPort = ExtractFromInfoPage("system.interface.httpsPort: ", responseString);
            }
            else
            {
                httpsPort = App.provisioningHttpsPort;
            }

            // No session means the password failed, so the stored one is cleared and the popup
            // shown again.
            if (String.IsNullOrEmpty(cookieFound))
            {
                ActivityIndicatorEnabled(ActivityIndicatorStatus.disabled, "");

                App.provisioningPass = string.Empty;
                PasswordLabel.Text = "Credential Error - Incorrect admin password - Please retry";
                await ShowPasswordRequest();

                return;
            }

            // Disconnect the above session
            if (!string.IsNullOrEmpty(cookieFound))
            {
                // Logout
                try
                {
                    // The session was needed only to fetch /info, so it is closed before the
                    // checks.
                    DependencyService.Get<IStreamService>().HttpGet("https://" + address + ":" + App.provisioningHttpsPort + "/Logout",
                        cookieFound, "", "", "");
                }
                catch (Exception)
                {
                }
            }

            // responseString must be non-empty for ExtractFromInfoPage, so an empty info page
            // response stops here.
            if (string.IsNullOrEmpty(responseString))
            {
                await DisplayAlert("Recorder info unavailable", "The recorder info could not be retrieved", "OK");

                await Navigation.PopAsync();
                return;
            }
            CurrentFirmwareVersion.Text = "Current software version: " + ExtractFromInfoPage("system.details.version: ", responseString);

            // A recorder version that cannot be parsed leaves currentVersion null.
            Version.TryParse(ExtractFromInfoPage("system.details.version: ", responseString), out Version currentVersion);

            // The target version is the part of fileName before the first '_': "3.2.1_fw.bin"
            // gives 3.2.1. Version.TryParse needs at least major.minor, so a name like "3_fw.bin"
            // stops the flow here.
            Version.TryParse(fileName.Split(new char[] { '_' }).FirstOrDefault(), out Version firmwareVersion);
            if (firmwareVersion == null)
            {
                ActivityIndicatorEnabled(ActivityIndicatorStatus.disabled, "");

                await DisplayAlert("Unverified software version", "The software version to upgrade could not be retrieved from the file " + fileName, "OK");

                await Navigation.PopAsync();
                return;
            }

            FirmwareToUpgrade.Text = "Upgrade to version: " + firmwareVersion.ToString();
            SerialNumber.Text = "Serial Number: " + ExtractFromInfoPage("system.details.serial:", responseString);

            DVRInfoTitle.FontSize *= 1.5;

            ActivityIndicatorEnabled(ActivityIndicatorStatus.disabled, "");

            // Equal versions are rejected too, so the file must be strictly newer: recorder 3.2.1
            // with file 3.2.1 pops the page.
            if (currentVersion >= firmwareVersion)
            {
                await DisplayAlert("Wrong software version", "The software version to upgrade must be higher than the recorder one - Current version on recorder: " + currentVersion.ToString() +
                    " - Software to upgrade: " + firmwareVersion.ToString(), "OK");

                await Navigation.PopAsync();
                return;
            }

            var dvrModel = ExtractFromInfoPage("system.details.model: ", responseString);
            // Maps the recorder's model code from the info page to one of three family names,
            // which is compared with the family from the firmware list line.
            Dictionary<string, string> dvrModelFamilyMap = new Dictionary<string, string>()
            {
                // 8000
                { "2", "8000" }, { "3", "8000" }, { "4", "8000" }, { "5", "8000" }, { "6", "8000" }, 
                { "7", "8000" }, { "8", "8000" }, { "9", "8000" }, { "18", "8000" },
                // 9000
                { "21", "9000" }, { "22", "9000" }, { "23", "9000" },
                // X12
                { "48", "X12" }, { "49", "X12" }, { "50", "X12" }, { "51", "X12" }
            };

            try
            {
                // A model code absent from the map makes the indexer throw; the empty catch then
                // skips the family check and the controls are still shown.
                if (dvrModelFamilyMap[dvrModel] != this.dvrModel)
                {
                    await DisplayAlert("Wrong software recorder family", "The software version to upgrade must be for the same recorder family - recorder family: " + dvrModelFamilyMap[dvrModel] + 
                        " - Software family: " + this.dvrModel, "OK");

                    await Navigation.PopAsync();
                    return;
                }
            }
            catch (Exception)
            {
            }

            // Reached only after the version check passes and the family check passes or is
            // skipped.
            ListLayout.IsVisible = true;
            BottomLayout.IsVisible = true;
        }


        /// <summary>
        /// An empty stored password is the signal to ask, which is why credential failures clear
        /// App.provisioningPass; with no password it fades in the popup and waits for its buttons,
        /// otherwise it runs InitHttpClient directly as "admin".
        /// </summary>
        public async Task ShowPasswordRequest()
        {
            if (App.provisioningPass == "")
            {
                PopupLayout.Opacity = 0;
                PopupLayout.IsVisible = true;
                PasswordEntry.Text = "";

                // Fades the popup from transparent to opaque over 500 ms.
                await Task.Run(() =>
                {
                    this.Animate("animation", (double d) =>
                    {
                        PopupLayout.Opacity = d;
                    }, 0.0, 1.0, 1, 500);
                });
            }
            else
            {
                // Continue
                App.provisioningUser = "admin";

                await InitHttpClient();
                firstCheckNVRData = false;
            }
        }
        string dvrModel;
        bool passwordHandlersAdded;
        /// <summary>
        /// Each appearance stops if CheckConnection fails, otherwise adjusts the popup layout for
        /// the platform, wires the popup buttons once, rebuilds the utilities, resolves the file
        /// name and family, then asks for or reuses the password.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            if (await CheckConnection() == false)
            {
                return;
            }

            if (DeviceUtility.DeviceFamily == DeviceFamily.Android)
            {
                UpgradeButton.Text = "  Upgrade recorder  ";
            }

            // Deal with iPad self-sized keyboard
            if (DependencyService.Get<IDeviceInfoService>().IsTablet() == true &&
                DeviceUtility.DeviceFamily == DeviceFamily.Apple)
            {
                PasswordButtonsLayout.Spacing = 30;
                NotesLayout.Padding = new Thickness(10, 20, 10, 20);
                // On Apple tablets the password entry is replaced by a centred CustomEntry in a
                // filling ContentView at index 1; the handlers read PasswordEntry when clicked, so
                // they use the replacement.
                NotesLayout.Children.Remove(PasswordEntry);

                var containerView = new ContentView();
                containerView.HorizontalOptions = LayoutOptions.FillAndExpand;
                containerView.VerticalOptions = LayoutOptions.FillAndExpand;
                PasswordEntry = new CustomEntry
                {
                    IsPassword = true,
                    Text = "Insert recorder Password",
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                };

                containerView.Content = PasswordEntry;

                NotesLayout.Children.Insert(1, containerView);

                PasswordButtonsLayout.HorizontalOptions = LayoutOptions.Center;
                PasswordButtonsLayout.VerticalOptions = LayoutOptions.Center;

                PasswordLabel.HorizontalOptions = LayoutOptions.Fill;
                PasswordLabel.VerticalOptions = LayoutOptions.Start;

                PasswordOKButton.HorizontalOptions = LayoutOptions.End;
                PasswordOKButton.VerticalOptions = LayoutOptions.End;

                PasswordCancelButton.HorizontalOptions = LayoutOptions.Start;
                PasswordCancelButton.VerticalOptions = LayoutOptions.End;
            }
            else
            {
                // Other devices only size the button row to three times the OK button's font size.
                PasswordButtonsLayout.HeightRequest = PasswordOKButton.FontSize * 3;
            }

            // These handlers are added only on the first OnAppearing that gets here, so returning to
            // the page does not stack them.
            if (!passwordHandlersAdded)
            {
            passwordHandlersAdded = true;
            // Cancel fades the popup out, then hides it and leaves the page.
            PasswordCancelButton.Clicked += (object sender, EventArgs e) =>
            {
                PopupLayout.Opacity = 1;
                PasswordEntry.Text = "";

                this.Animate("animation", (double d) =>
                {
                    PopupLayout.Opacity = d;
                }, 1.0, 0.0, 1, 500, null, (double a, bool b) =>
                {
                    PopupLayout.IsVisible = false;
                    Navigation.PopAsync();
                });
            };

            // OK stores the typed password, or an empty string when null, with user "admin", then
            // runs InitHttpClient once the fade-out finishes.
            PasswordOKButton.Clicked += (object sender, EventArgs e) =>
            {
                firstCheckNVRData = false;
                PopupLayout.Opacity = 1;
                App.provisioningPass = PasswordEntry.Text == null ? "" : PasswordEntry.Text;
                App.provisioningUser = "admin";

                this.Animate("animation", (double d) =>
                {
                    PopupLayout.Opacity = d;
                }, 1.0, 0.0, 1, 500, null, async (double a, bool b) =>
                {
                    // Continue
                    App.provisioningUser = "admin";
                    // Read again after the animation, so InitHttpClient uses the entry's text at
                    // that moment.
                    App.provisioningPass = PasswordEntry.Text;
                    PopupLayout.IsVisible = false;

                    firstCheckNVRData = false;
                    await InitHttpClient();
                });
            };
            }

            // Both utilities report progress through ActivityIndicatorEnabled and therefore share
            // progressDialog with this page.
            fwUpgradeUtility = new FirmwareUpgradeUtility(new PritaRo.SourceCode.DependencyService.DependencyServiceWrapper(),
                new TestableJsonTokenHandler(), new PritaRo.SourceCode.Utilities.HttpClientUtility.HttpClientUtility(),
                ActivityIndicatorEnabled, "", 30);
            fwUploadUtility = new PritaRo.SourceCode.FirmwareUpgrade.FirmwareUploadUtility(ActivityIndicatorEnabled, new PritaRo.SourceCode.FirmwareUpgrade.CustomHttpWebRequestUtility());

            var list = await fwUpgradeUtility.GetAllLinesFromFirmwareList();

            // Each list line is '&'-separated: the first field is the file name, and the first
            // word of the last field is the family. Example: "3.2.1_fw.bin&...&9000 rev" gives
            // fileName "3.2.1_fw.bin" and dvrModel "9000". Both use the first line containing
            // item.title, so such a line must exist.
            fileName = list.Where(line => line.Contains(item.title)).Select(line => line.Split(new char[] { '&' }).First()).First();
            dvrModel = list.Where(line => line.Contains(item.title)).Select(line => line.Split(new char[] { '&' }).Last()).First();
            dvrModel = dvrModel.Split(new char[] { ' ' }).First();

            // Runs only after fileName and dvrModel are set, because InitHttpClient checks the
            // recorder against both.
            await ShowPasswordRequest();
        }
	}
}
