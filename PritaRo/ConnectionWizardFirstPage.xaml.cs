/*
 * First wizard page: it collects a recorder serial, either by QR scan or by typing, and then tries
 * to confirm that the device is on that recorder's Wi-Fi. Both button handlers follow the same
 * path. They validate the serial, probe the recorder on Android, and ask the Wi-Fi service to join
 * the serial's network if the probe fails. Then they poll the recorder and either exit the wizard
 * or show an error. Probing stores a series name on the shared main page so later probes can check
 * a series-specific port. BeforeAppearing and OnAppearing share a one-time layout step guarded by
 * firstTimeAppearing.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Threading.Tasks;
using PdfSharpCore.Drawing.Layout;
using Plugin.Messaging;
using System.Xml.Serialization;
using System.Net.Http;
using Acr.UserDialogs;

namespace PritaRo
{
    public partial class ConnectionWizardFirstPage : CustomWizardPage, IWizardPage
    {
        /// <summary>
        /// Raw entry text, updated on every TextChanged; SerialScanned returns its upper-case form.
        /// </summary>
        public string serialNumber = "";
        /// <summary>
        /// One loading dialog shared by both button handlers, created on first use and then
        /// retitled and shown again.
        /// </summary>
        IProgressDialog activityIndicator;

        /// <summary>
        /// Whichever of BeforeAppearing or OnAppearing runs first does the one-time layout and
        /// clears this flag, so the other one skips it.
        /// </summary>
        bool firstTimeAppearing = true;

        /// <summary>
        /// Reset before each join attempt and set when SetWifi returns 2. On failure it selects the
        /// "forget the network" message instead of the generic error.
        /// </summary>
        bool androidWifiNotUpdated = false;

        public ConnectionWizardFirstPage(ConnectionWizardMainPage mainPage)
        :base(mainPage)
        {
            InitializeComponent();

            PleaseScanImage.Source = ImageSource.FromFile(ImagesUtility.GetImageFullPath("scan_qr_code.png"));

            // Scan flow: get the serial from the camera, then try to reach the recorder with it.
            ScanButton.Clicked += async (sender, e) =>
            {
                // scan

                bool permissionStatus = await RequestPermissionClass.RequestPermission(
                    new PermissionType[] { PermissionType.camera }, this);

                if (!permissionStatus)
                    return;

                var qrCodeScanner = DependencyService.Get<IQRCodeScanService>();

                string serial = "";
                bool connected = false;

                // Any exception from the scanner is treated the same as an empty result.
                try
                {
                    serial = await qrCodeScanner.ScanAsync();
                }
                catch (Exception)
                {
                    serial = "";
                }

                // Writing the entry fires TextChanged, which updates the buttons and serialNumber
                // even when the scan is empty.
                SerialEntry.Text = serial;

                // An empty scan leaves the page as it is, so the user can type the serial instead.
                if (serial == "")
                {
                    // continue as usually in the page (don't do anything)
                    return;
                }

                // The scanned value is checked as returned; the SetWifi handler upper-cases the
                // entry before checking.
                if (!VerifyDataUtility.VerifySerial(serial))
                {
                    await DisplayAlert("Serial Number Error", "The Serial number is not correct. Please retry", "OK");
                    return;
                }

                // Only on Android versions below 29 does this handler probe the recorder and join
                // its network itself; other devices go straight to the status check below.
                if ((DeviceUtility.DeviceFamily == DeviceFamily.Android) && 
                    (DependencyService.Get<IDeviceInfoService>().GetAndroidVersion() < 29))
                {
                    // Disabled during the attempt; TextChanged enables it again when the entry
                    // next holds a valid serial.
                    SetWifi.IsEnabled = false; // used to avoid several instances of connection

                    if (activityIndicator == null)
                        activityIndicator = UserDialogs.Instance.Loading("Connecting to the recorder...");
                    else
                    {
                        activityIndicator.Title = "Connecting to the recorder...";
                        activityIndicator.Show();
                    }

                    // With no known series, CheckDeviceFamilyConnection returns a family code, or
                    // -1, which leaves connected false. A known code is mapped to a series name
                    // stored on the main page, so later probes use the port check. For example,
                    // marchRMP_ELS stores its series name and sets connected. A code that is
                    // neither -1 nor a known type also leaves connected false.
                    if ((mainPage.NVRSeries == null) || (mainPage.NVRSeries == ""))
                    {
                        int result = await DependencyService.Get<IWifiSettingsService>().CheckDeviceFamilyConnection("",
                            SecurityAuditUtilities.NVRMainAddress, 6);

                        if (result == -1)
                        {
                            connected = false;
                        }
                        else 
                        {
                            if (DeviceUtility.KnownRecorderType(result))
                            {
                                connected = true;
                                // Here every known type other than the first three falls to the
                                // last name; the polling loop below maps only marchRMP to it.
                                if (result == (int)RecorderFamilyType.FamilyType.marchr5Mobile)
                                    mainPage.NVRSeries = "8000 Series";
                                else if (result == (int)RecorderFamilyType.FamilyType.marchRMP_ELS)
                                    mainPage.NVRSeries = "el series";
                                else if (result == (int)RecorderFamilyType.FamilyType.marchRMP_UTG)
                                    mainPage.NVRSeries = "ridesafe xt";
                                else // default
                                    mainPage.NVRSeries = "x-series";
                                }
                        }
                    }
                    else // use the known family
                    {
                        // With a series already chosen, only that series' Wi-Fi port at the
                        // recorder address is checked.
                        var result = await DependencyService.Get<IWifiSettingsService>().CheckConnectionPort(
                            SecurityAuditUtilities.NVRMainAddress,
                            ProvisioningUtilities.GetWifiConnectionPort(mainPage.NVRSeries),
                            6);

                        if (result)
                            connected = true;
                    }

                    androidWifiNotUpdated = false;

                    // Asks the service to join the network for the entered serial only when the
                    // probe failed; a return of 2 marks the network as not updated.
                    if (!connected)
                    {
                        var result = await DependencyService.Get<IWifiSettingsService>().SetWifi(SerialEntry.Text);
                        if (result == 2)
                            androidWifiNotUpdated = true;
                    }

                    activityIndicator.Hide();
                }

                string currentWifiName = await DependencyService.Get<IWifiSettingsService>().GetCurrentWifiName();
                // && binds tighter than ||, so this block runs on Android below 29, or on any
                // device whose current network name starts with "MN". In every other case the
                // handler ends silently.
                if ((DeviceUtility.DeviceFamily == DeviceFamily.Android) && 
                    (DependencyService.Get<IDeviceInfoService>().GetAndroidVersion() < 29) ||
                    ((currentWifiName != "") && currentWifiName.StartsWith("MN")))
                {
                    bool found = false;
                    // A successful probe above skips the polling and counts as found.
                    if (!connected) // not connected by WifiSettings (checked before)
                    {
                        if (activityIndicator == null)
                            activityIndicator = UserDialogs.Instance.Loading("Verifying recorder connection status...");
                        else
                        {
                            activityIndicator.Title = "Verifying recorder connection status...";
                            activityIndicator.Show();
                        }
                        // Up to 10 probes, one second apart. Because there is no wait after the
                        // last probe, a recorder that never answers costs nine seconds of delay
                        // plus probe time.
                        const int loopsLimit = 10;
                        for (int loop = 0; loop < loopsLimit; loop++)
                        {
                            // Same family-or-port choice as the first probe. Here a known type
                            // with no mapped name still counts as found, but NVRSeries is left
                            // unchanged.
                            if ((mainPage.NVRSeries == null) || (mainPage.NVRSeries == ""))
                            {
                                var result = await DependencyService.Get<IWifiSettingsService>().CheckDeviceFamilyConnection("",
                                    SecurityAuditUtilities.NVRMainAddress, 6);

                                if (DeviceUtility.KnownRecorderType(result))
                                {
                                    found = true;
                                    if (result == (int)RecorderFamilyType.FamilyType.marchr5Mobile)
                                        mainPage.NVRSeries = "8000 Series";
                                    else if (result == (int)RecorderFamilyType.FamilyType.marchRMP_ELS)
                                        mainPage.NVRSeries = "el series";
                                    else if (result == (int)RecorderFamilyType.FamilyType.marchRMP_UTG)
                                        mainPage.NVRSeries = "ridesafe xt";
                                    else if (result == (int)RecorderFamilyType.FamilyType.marchRMP)
                                        mainPage.NVRSeries = "x-series";

                                    break;
                                }
                            }
                            else
                            {
                                var result = await DependencyService.Get<IWifiSettingsService>().CheckConnectionPort(
                                    SecurityAuditUtilities.NVRMainAddress,
                                    ProvisioningUtilities.GetWifiConnectionPort(mainPage.NVRSeries),
                                    6);

                                if (result)
                                {
                                    found = true;
                                    break;
                                }
                            }
                            
                            
                            // No delay after the final attempt, since the loop ends anyway.
                            if (loop != loopsLimit-1)
                                await Task.Delay(1000);

                        }
                        activityIndicator.Hide();
                    }
                    else
                    {
                        found = true;
                    }

                    // The success text differs by platform. The page is then popped off the
                    // wizard's navigation stack and the handler returns.
                    if (found)
                    {
                        if (DeviceUtility.DeviceFamily == DeviceFamily.Android) 
                        {
                            await DisplayAlert("Connection OK", "Connected to the recorder. The Connection Wizard will now exit.", "OK");
                        }
                        else
                        {
                            await DisplayAlert("Connection OK", "Already connected to the correct recorder. The Connection Wizard will now exit.", "OK");
                        }

                        // It goes forward
                        await this.Navigation.PopAsync();

                        return;
                    }
                    else
                    {
                        // On failure only Android gets an alert; on other platforms the handler
                        // ends with no message.
                        if (DeviceUtility.DeviceFamily == DeviceFamily.Android)
                        {
                            // The length check keeps Substring valid. The network named is "MN"
                            // plus the serial's last two characters; for example, a serial ending
                            // in "7Q" gives "MN7Q".
                            if ((androidWifiNotUpdated) && 
                                (serial.Length > 2))
                            {
                                await DisplayAlert("Connection Error",
                                "Please open device Wi-Fi settings and manually \"forget\" the MN" +
                                serial.Substring(serial.Length - 2) +
                                " connection and retry", "OK");
                            }
                            else
                            {
                                await DisplayAlert("Connection Error",
                                    "Not connected to the recorder. Ensure the NVR’s Wifi" +
                                    " and your Device’s Wifi are enabled and that you have" +
                                    " selected the proper product. Please retry", "OK");
                            }
                        }
                    }
                }
            };


            // Manual flow: the same steps as the scan handler, but using the typed serial.
            SetWifi.Clicked += async (sender, e) =>
            {
                bool connected = false;

                // Upper-casing the entry in place fires TextChanged again, so serialNumber also
                // becomes upper case.
                SerialEntry.Text = SerialEntry.Text.ToUpper();
                string serial = SerialEntry.Text;

                if (!VerifyDataUtility.VerifySerial(serial))
                {
                    await DisplayAlert("Serial Number Error", "The Serial number is not correct. Please retry", "OK");
                    return;
                }

                // Unlike the scan handler, the probe-and-join step here runs on every Android
                // version.
                if (DeviceUtility.DeviceFamily == DeviceFamily.Android)
                {
                    if (activityIndicator == null)
                        activityIndicator = UserDialogs.Instance.Loading("Connecting to the Recorder...");
                    else
                    {
                        activityIndicator.Title = "Connecting to the recorder...";
                        activityIndicator.Show();
                    }

                    // The probe runs on a worker task. It writes the captured connected flag and
                    // mainPage.NVRSeries, which are read only after this await completes.
                    await Task.Run(async () =>
                    {
                        if ((mainPage.NVRSeries == null) || (mainPage.NVRSeries == ""))
                        {
                            int result = await DependencyService.Get<IWifiSettingsService>().CheckDeviceFamilyConnection("",
                            SecurityAuditUtilities.NVRMainAddress, 6);

                            if (result == -1)
                            {
                                connected = false;
                            }
                            else
                            {
                                if (DeviceUtility.KnownRecorderType(result))
                                {
                                    connected = true;
                                    if (result == (int)RecorderFamilyType.FamilyType.marchr5Mobile)
                                        mainPage.NVRSeries = "8000 Series";
                                    else if (result == (int)RecorderFamilyType.FamilyType.marchRMP_ELS)
                                        mainPage.NVRSeries = "el series";
                                    else if (result == (int)RecorderFamilyType.FamilyType.marchRMP_UTG)
                                        mainPage.NVRSeries = "ridesafe xt";
                                    else // Default
                                        mainPage.NVRSeries = "x-series";
                                }
                            }
                        }
                        else // use the known family
                        {
                            var result = await DependencyService.Get<IWifiSettingsService>().CheckConnectionPort(
                                SecurityAuditUtilities.NVRMainAddress,
                                ProvisioningUtilities.GetWifiConnectionPort(mainPage.NVRSeries),
                                6);

                            if (result)
                                connected = true;
                        }
                        });

                    // Reset so the result of an earlier click cannot pick the failure message.
                    androidWifiNotUpdated = false;

                    if (!connected)
                    {
                        var result = await DependencyService.Get<IWifiSettingsService>().SetWifi(SerialEntry.Text);
                        if (result == 2)
                            androidWifiNotUpdated = true;
                    }

                    activityIndicator.Hide();
                }

                string currentWifiName = await DependencyService.Get<IWifiSettingsService>().GetCurrentWifiName();
                // Unlike the scan handler, any Android device enters here; other platforms enter
                // only when the current network name starts with "MN".
                if ((DeviceUtility.DeviceFamily == DeviceFamily.Android) ||
                    ((currentWifiName != "") && currentWifiName.StartsWith("MN")))
                {
                    bool found = false;
                    if (!connected)
                    {
                        if (activityIndicator == null)
                            activityIndicator = UserDialogs.Instance.Loading("Verifying recorder connection status...");
                        else
                        {
                            activityIndicator.Title = "Verifying recorder connection status...";
                            activityIndicator.Show();
                        }

                        // Android polls up to 5 times and waits 1.5 seconds before each attempt,
                        // including the first, so a recorder that never answers costs 7.5 seconds
                        // plus probe time.
                        if (DeviceUtility.DeviceFamily == DeviceFamily.Android)
                        {
                            for (int loop = 0; loop < 5; loop++)
                            {
                                await Task.Delay(1500);
                                if ((mainPage.NVRSeries == null) || (mainPage.NVRSeries == ""))
                                {
                                    var result = await DependencyService.Get<IWifiSettingsService>().CheckDeviceFamilyConnection("",
                                    SecurityAuditUtilities.NVRMainAddress, 6);

                                    if (DeviceUtility.KnownRecorderType(result))
                                    {
                                        found = true;
                                        if (result == (int)RecorderFamilyType.FamilyType.marchr5Mobile)
                                            mainPage.NVRSeries = "8000 Series";
                                        else if (result == (int)RecorderFamilyType.FamilyType.marchRMP_ELS)
                                            mainPage.NVRSeries = "el series";
                                        else if (result == (int)RecorderFamilyType.FamilyType.marchRMP_UTG)
                                            mainPage.NVRSeries = "ridesafe xt";
                                        else if (result == (int)RecorderFamilyType.FamilyType.marchRMP)
                                            mainPage.NVRSeries = "x-series";

                                        break;
                                    }
                                }
                                else
                                {
                                    var result = await DependencyService.Get<IWifiSettingsService>().CheckConnectionPort(
                                        SecurityAuditUtilities.NVRMainAddress,
                                        ProvisioningUtilities.GetWifiConnectionPort(mainPage.NVRSeries),
                                        6);

                                    if (result)
                                    {
                                        found = true;
                                        break;
                                    }
                                }
                            }
                        }
                        else // iOS
                        {
                            // Other platforms make a single probe with no retry, using the same
                            // family-or-port choice.
                            if ((mainPage.NVRSeries == null) || (mainPage.NVRSeries == ""))
                            {
                                var result = await DependencyService.Get<IWifiSettingsService>().CheckDeviceFamilyConnection("",
                                SecurityAuditUtilities.NVRMainAddress, 6);

                                if (DeviceUtility.KnownRecorderType(result))
                                {
                                    found = true;
                                    if (result == (int)RecorderFamilyType.FamilyType.marchr5Mobile)
                                        mainPage.NVRSeries = "8000 Series";
                                    else if (result == (int)RecorderFamilyType.FamilyType.marchRMP_ELS)
                                        mainPage.NVRSeries = "el series";
                                    else if (result == (int)RecorderFamilyType.FamilyType.marchRMP_UTG)
                                        mainPage.NVRSeries = "ridesafe xt";
                                    else if (result == (int)RecorderFamilyType.FamilyType.marchRMP)
                                        mainPage.NVRSeries = "x-series";
                                }
                            }
                            else
                            {
                                var result = await DependencyService.Get<IWifiSettingsService>().CheckConnectionPort(
                                    SecurityAuditUtilities.NVRMainAddress,
                                    ProvisioningUtilities.GetWifiConnectionPort(mainPage.NVRSeries),
                                    6);

                                if (result)
                                {
                                    found = true;
                                }
                            }

                        }
                        // Hidden before the result alerts so they are not shown under the loading
                        // dialog.
                        activityIndicator.Hide();
                    }
                    else
                    {
                        found = true;
                    }

                    // Same exit path as the scan handler: a platform-specific alert, then the page
                    // is popped.
                    if (found)
                    {
                        if (DeviceUtility.DeviceFamily == DeviceFamily.Android)
                        {
                            await DisplayAlert("Connection OK", "Connected to the recorder. The Connection Wizard will now exit.", "OK");
                        }
                        else
                        {
                            await DisplayAlert("Connection OK", "Already connected to the correct recorder. The Connection Wizard will now exit.", "OK");
                        }
                        // It goes forward
                        await this.Navigation.PopAsync();
                        return;
                    }
                    else
                    {
                        // Only Android reports a failure; the forget message needs the join to
                        // have returned 2 and a serial longer than two characters.
                        if (DeviceUtility.DeviceFamily == DeviceFamily.Android)
                        {
                            if ((androidWifiNotUpdated) &&
                                (serial.Length > 2))
                            {
                                await DisplayAlert("Connection Error",
                                "Please open device Wi-Fi settings and manually \"forget\" the MN" +
                                serial.Substring(serial.Length - 2) +
                                " connection and retry", "OK");
                            }
                            else
                            {
                                await DisplayAlert("Connection Error",
                                    "Not connected to the recorder. Ensure the NVR’s Wifi" +
                                    " and your Device’s Wifi are enabled and that you have" +
                                    " selected the proper product. Please retry", "OK");
                            }
                        }
                    }
                }
            };

            // Validates the upper-cased text on every keystroke. On Android below 29, a valid
            // serial enables the SetWifi button. Elsewhere it enables the wizard's right arrow and
            // the main page's plugin pages instead, because those devices move on through the
            // wizard rather than joining the network here.
            SerialEntry.TextChanged += (object sender, TextChangedEventArgs e) =>
            {
                if ((DeviceUtility.DeviceFamily == DeviceFamily.Android) &&
                    (DependencyService.Get<IDeviceInfoService>().GetAndroidVersion() < 29))
                {
                    if (VerifyDataUtility.VerifySerial(e.NewTextValue.ToUpper()))
                    {
                        SetWifi.IsEnabled = true;
                    }
                    else
                    {
                        SetWifi.IsEnabled = false;
                    }
                }
                else
                {
                    if (VerifyDataUtility.VerifySerial(e.NewTextValue.ToUpper()))
                    {
                        EnableRightArrow(true);
                        mainPage.SetPluginPages(true);
                    }
                    else
                    {
                        EnableRightArrow(false);
                        mainPage.SetPluginPages(false);
                    }
                }
                // Stores the text as typed; upper-casing happens in SerialScanned and in the
                // SetWifi handler.
                serialNumber = e.NewTextValue;
            };
        }

        /// <summary>
        /// Upper-casing the entry fires TextChanged, which refreshes serialNumber; the return value
        /// is upper-cased either way.
        /// </summary>
        public override string SerialScanned()
        {
            SerialEntry.Text = SerialEntry.Text.ToUpper();
            return serialNumber.ToUpper();
        }

        /// <summary>
        /// One-time layout: it clears App.provisioningPass and the entry, and widens the scan
        /// button to 1.6 times its current width. On Apple, and on Android 29 or later, SetWifi is
        /// hidden and the scan button takes the entry's height. Otherwise both buttons get the same
        /// width. For example, a scan width of 100 becomes 160, and a 120-wide SetWifi is raised to
        /// 160. A 200-wide SetWifi becomes 240 and the scan button follows.
        /// </summary>
        public void BeforeAppearing()
        {
            if (firstTimeAppearing)
            {
                App.provisioningPass = "";
                var width = ScanButton.Width;
                width *= 1.6;
                ScanButton.WidthRequest = width;
                SerialEntry.Text = "";

                // resize scan button same height and serial edit
                if ((DeviceUtility.DeviceFamily == DeviceFamily.Apple) ||
                    ((DeviceUtility.DeviceFamily == DeviceFamily.Android) &&
                        (DependencyService.Get<IDeviceInfoService>().GetAndroidVersion() >= 29)))
                {
                    ScanButton.HeightRequest = SerialEntry.Height;
                    SetWifi.IsVisible = false;
                }
                else
                {
                    if (ScanButton.WidthRequest > SetWifi.Width)
                        SetWifi.WidthRequest = ScanButton.WidthRequest;
                    else
                    {
                        SetWifi.WidthRequest = SetWifi.Width * 1.2;
                        ScanButton.WidthRequest = SetWifi.WidthRequest;
                    }
                }

                // Android phones, but not tablets, get 10% smaller button fonts; Android labels
                // are made fully opaque and black, while other platforms shrink Label1 to 70%.
                if (DeviceUtility.DeviceFamily == DeviceFamily.Android)
                {
                    if (!DependencyService.Get<IDeviceInfoService>().IsTablet())
                    {
                        ScanButton.FontSize *= 0.9;
                        SetWifi.FontSize *= 0.9;
                    }

                    Label1.Opacity = 1;
                    Label1.TextColor = Color.Black;

                    Label1_1.Opacity = 1;
                    Label1_1.TextColor = Color.Black;
                }
                else
                {
                    Label1.FontSize *= 0.7;
                }
            }
            // Cleared after the first call of either method so the layout and font scaling are not
            // applied twice.
            firstTimeAppearing = false;
        }

        /// <summary>
        /// Repeats the one-time layout, for the case where it runs before BeforeAppearing. Apple
        /// hides SetWifi here, and Android 29 or later hides it inside the Android branch. On
        /// Android 29 or later this method also reveals the second labels and the warning grid.
        /// Those extras appear only if this method is the first of the two to run.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (firstTimeAppearing)
            {
                App.provisioningPass = "";
                var width = ScanButton.Width;
                width *= 1.6;
                ScanButton.WidthRequest = width;
                SerialEntry.Text = "";

                // resize scan button same height and serial edit
                if (DeviceUtility.DeviceFamily == DeviceFamily.Apple)
                {
                    ScanButton.HeightRequest = SerialEntry.Height;
                    SetWifi.IsVisible = false;
                }
                else // android
                {
                    if (ScanButton.WidthRequest > SetWifi.Width)
                        SetWifi.WidthRequest = ScanButton.WidthRequest;
                    else
                    {
                        // Widths are scaled only when SetWifi is already at least as wide as the
                        // enlarged scan button.
                        SetWifi.WidthRequest = SetWifi.Width * 1.2; // 20% more
                        ScanButton.WidthRequest = SetWifi.WidthRequest;
                    }
                    if ((DeviceUtility.DeviceFamily == DeviceFamily.Android) &&
                        (DependencyService.Get<IDeviceInfoService>().GetAndroidVersion() >= 29))
                    {
                        SetWifi.IsVisible = false;
                    }
                }

                if (DeviceUtility.DeviceFamily == DeviceFamily.Android)
                {
                    if (!DependencyService.Get<IDeviceInfoService>().IsTablet())
                    {
                        ScanButton.FontSize *= 0.9;
                        SetWifi.FontSize *= 0.9;
                    }

                    Label1.Opacity = 1;
                    Label1.TextColor = Color.Black;

                    Label1_1.Opacity = 1;
                    Label1_1.TextColor = Color.Black;

                    // Android 29 or later cannot join the recorder's network from the app, so the
                    // extra instruction labels and warning are made visible.
                    if (DependencyService.Get<IDeviceInfoService>().GetAndroidVersion() >= 29)
                    {
                        Label2.Opacity = 1;
                        Label2.TextColor = Color.Black;

                        Label2_2.Opacity = 1;
                        Label2_2.TextColor = Color.Black;

                        AndroidGridWarning.IsVisible = true;
                        AndroidWarningStep.IsVisible = true;
                    }
                }
                else
                {
                    Label1.FontSize *= 0.7;
                }
            }
            firstTimeAppearing = false;
        }
    }
}
