/*
 * Builds one connection-wizard step that tells the user how to turn the recorder's Wi-Fi on or
 * off. The image, title and label text depend on the disconnect flag, the platform and the
 * three-state mainPage.UseWifiDongle: null when the hardware kind is unknown, true for a USB
 * dongle, false for the front-panel Wi-Fi button. The constructor picks the image and, when
 * disconnecting, writes every instruction. The remaining text and styling are applied once, by
 * whichever of BeforeAppearing or OnAppearing runs first, since both share firstTimeOnAppearing.
 * Only OnAppearing asks for location permission before enabling Wi-Fi, and it leaves the page if
 * permission is refused.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PritaRo
{
    public partial class PlugInDongleWarningPage : CustomWizardPage, IWizardPage
    {
        /// <summary>
        /// True when the page guides turning the recorder's Wi-Fi off, false when it guides turning
        /// it on; set once in the constructor.
        /// </summary>
        bool disconnect;
        /// <summary>
        /// Shared one-time gate for OnAppearing and BeforeAppearing: once either clears it, the
        /// other skips its block, so the FontSize scaling and label text are applied only once per
        /// page instance.
        /// </summary>
        bool firstTimeOnAppearing = true;

        public PlugInDongleWarningPage(bool disconnect, ConnectionWizardMainPage mainPage) : base(mainPage)
        {
            InitializeComponent();

            this.disconnect = disconnect;
            // Android gets wider side padding around the image and tighter label spacing; other
            // platforms keep the XAML values.
            if (DeviceUtility.DeviceFamily == DeviceFamily.Android)
            {
                imm_layout.Padding = new Thickness(90, 0, 90, 0);
                label_layout.Padding = new Thickness(10, 0, 10, 0);
                label_layout.Spacing = 5;                
            }
            // The disconnect branch fills in the title and every instruction here, while the
            // connect branch only picks the image and leaves Label1 to Label3 to the
            // first-appearance code.
            if (disconnect)
            {
                Label0.Text = "DISABLE WI-FI";
                // Null means the kind of Wi-Fi hardware is not known, so the generic image and
                // text cover both the dongle and the front-panel button.
                if (mainPage.UseWifiDongle==null)
                {
                    imm.Source = ImageSource.FromFile(ImagesUtility.GetImageFullPath("all_recorder_wifi_connection.png"));
                    Title = "Disable recorder Wi-Fi";
                    Label1.Text = "Steps to disconnect GURU from the Recorder.";
                    Label2.Text = "Remove the Wi-Fi dongle from the recorder’s USB port, or, if working on an X Series NVR, push the Wi-Fi button on the recorder’s front panel.The Wi-Fi LED will turn off.";
                }
                else if(mainPage.UseWifiDongle.HasValue && mainPage.UseWifiDongle.Value == true)
                {
                    imm.Source = ImageSource.FromFile(ImagesUtility.GetImageFullPath("wifi_dongle_unplug.png"));
                    Title = "Unplug the Wi-Fi dongle";
                    Label1.Text = "Steps to disconnect GURU from the Recorder.";
                    Label2.Text = "Unplug the Wi-Fi dongle from the Recorder.";
                }
                else if (mainPage.UseWifiDongle.HasValue && mainPage.UseWifiDongle.Value == false)
                {
                    imm.Source = ImageSource.FromFile(ImagesUtility.GetImageFullPath("wifi_power_button.png"));
                    Title = "Turn off Wi-Fi";
                    Label1.Text = "Steps to disconnect GURU from the Recorder.";
                    Label2.Text = "Disable Wi-Fi using the Wi-Fi button on the recorder's front panel. Ensure Wi-Fi LED is off.";
                }
                // Label3 names the device that must regain an Internet connection: GURU on
                // Android, the iPhone/iPad on any other platform.
                if (DeviceUtility.DeviceFamily== DeviceFamily.Android)
                {
                    Label3.Text = "Wait for GURU to reconnect to an Internet enabled connection";
                }
                else
                {
                    Label3.Text = "Wait for the iPhone/iPad to reconnect to an Internet enabled connection";                    
                }
            }
            else
            {
                Label0.Text = "ENABLE WI-FI";
                // Same three-way split as the disconnect branch, but only the image is chosen
                // here; the connect instructions are written on first appearance.
                if (mainPage.UseWifiDongle==null)
                {
                    imm.Source = ImageSource.FromFile(ImagesUtility.GetImageFullPath("all_recorder_wifi_connection.png"));
                }
                else if(mainPage.UseWifiDongle.HasValue && mainPage.UseWifiDongle == true)
                {
                    imm.Source = ImageSource.FromFile(ImagesUtility.GetImageFullPath("wifi_dongle_plugin.png"));
                }
                else if (mainPage.UseWifiDongle.HasValue && mainPage.UseWifiDongle == false)
                {
                    imm.Source = ImageSource.FromFile(ImagesUtility.GetImageFullPath("wifi_power_button.png"));
                }

            }
        }

        /// <summary>
        /// Runs its setup on the first appearance only. If BeforeAppearing has already run, the
        /// flag is false and this whole block is skipped, including the permission request.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            if (firstTimeOnAppearing)
            {
                if (DeviceUtility.DeviceFamily == DeviceFamily.Android)
                {
                    if (!disconnect)
                    {
                        // The Android intro names GURU and ends with " dongle." only when
                        // UseWifiDongle is true, so both null and false end with ".".
                        Label1.Text = "This recorder Connection Wizard will help you connect GURU" +
                          " to the recorder Wi-Fi";
                        if (mainPage.UseWifiDongle.HasValue && mainPage.UseWifiDongle.Value == true)
                            Label1.Text += " dongle.";
                        else
                            Label1.Text += ".";
                    }
                    // On Android, every label is forced fully opaque and black, overriding the
                    // opacity and colour the labels had before.
                    Label0.Opacity = 1;
                    Label0.TextColor = Color.Black;
                    Label1.Opacity = 1;
                    Label1.TextColor = Color.Black;
                    Label2.Opacity = 1;
                    Label2.TextColor = Color.Black;
                    Label2_1.Opacity = 1;
                    Label2_1.TextColor = Color.Black;
                    Label3_1.Opacity = 1;
                    Label3_1.TextColor = Color.Black;
                    Label3.Opacity = 1;
                    Label3.TextColor = Color.Black;
                    Label4.Opacity = 1;
                    Label4.TextColor = Color.Black;
                }
                else
                {
                    if (!disconnect) {
                        Label1.Text = "This recorder Connection Wizard will help you connect your iPhone / iPad" +
                        " to the recorder Wi-Fi";
                        if (mainPage.UseWifiDongle.HasValue && mainPage.UseWifiDongle.Value == true)
                            Label1.Text += " dongle.";
                        else
                            Label1.Text += ".";
                        Label1.Text += " Some steps require that you exit GURU and go to your device Settings.";
                    }
                    // Text on platforms other than Android is shrunk to 70% of its current size,
                    // so 20 becomes 14. The shrink would compound on every run, which is why it
                    // sits behind the first-time flag.
                    Label0.FontSize *= 0.7;
                    Label1.FontSize *= 0.7;
                    Label2.FontSize *= 0.7;
                    Label3.FontSize *= 0.7;
                    Label4.FontSize *= 0.7;

                }
                if (!disconnect)
                {
                    // Location permission is requested only for the connect flow. If it is
                    // refused, the page is popped and the method returns before
                    // firstTimeOnAppearing is cleared.
                    if (!await RequestPermissionClass.RequestPermission(new[] { PermissionType.location }, this))
                    {
                        await Navigation.PopAsync();
                        return;
                    }
                    // The connect instructions overwrite Label2 and Label3: false selects the
                    // front-panel button, true the USB dongle, and null a combined text for both.
                    if (mainPage.UseWifiDongle.HasValue)
                    {
                        if (mainPage.UseWifiDongle.Value == false)
                        {
                            Label2.Text = "Enable the Wi-Fi by pushing the Wi-Fi button on the recorder's front panel.";
                            Label3.Text = "Wait for the Wi-Fi LED to turn green.";
                        }
                        else if (mainPage.UseWifiDongle.Value == true)
                        {
                            Label2.Text = "Insert the Wi-Fi dongle into the recorder USB port.";
                            Label3.Text = "Wait for the recorder to recognize the dongle (a few seconds).";
                        }
                    }
                    else
                    {
                        Label2.Text = "Insert the Wi-Fi dongle into the recorder’s USB port, or, if working on" +
                            " an X Series NVR, push the Wi-Fi button on the recorder’s front panel.";
                        Label3.Text = "Wait for the recorder to recognize the dongle or," +
                            " on the X Series NVR, wait for the Wi-Fi LED to turn green.";
                    }
                }
                // Cleared only on the success path; a refused permission returns earlier and
                // leaves the flag true.
                firstTimeOnAppearing = false;
            }
        }

        /// <summary>
        /// Synchronous version of the one-time setup in OnAppearing, with no permission request. On
        /// Android, Label4 is not restyled here.
        /// </summary>
        public void BeforeAppearing()
        {
            if (firstTimeOnAppearing)
            {
                if (DeviceUtility.DeviceFamily == DeviceFamily.Android)
                {
                    if (!disconnect)
                    {
                        Label1.Text = "This recorder Connection Wizard will help you connect GURU" +
                          " to the recorder Wi-Fi";
                        if (mainPage.UseWifiDongle.HasValue && mainPage.UseWifiDongle.Value == true)
                            Label1.Text += " dongle.";
                        else
                            Label1.Text += ".";
                    }
                    Label0.Opacity = 1;
                    Label0.TextColor = Color.Black;
                    Label1.Opacity = 1;
                    Label1.TextColor = Color.Black;
                    Label2.Opacity = 1;
                    Label2.TextColor = Color.Black;
                    Label2_1.Opacity = 1;
                    Label2_1.TextColor = Color.Black;
                    Label3_1.Opacity = 1;
                    Label3_1.TextColor = Color.Black;
                    Label3.Opacity = 1;
                    Label3.TextColor = Color.Black;
                }
                else
                {
                    if (!disconnect) {
                        Label1.Text = "This recorder Connection Wizard will help you connect your iPhone / iPad" +
                        " to the recorder Wi-Fi";
                        if (mainPage.UseWifiDongle.HasValue && mainPage.UseWifiDongle.Value == true)
                            Label1.Text += " dongle.";
                        else
                            Label1.Text += ".";
                        Label1.Text += " Some steps require that you exit GURU and go to your device Settings.";
                    }
                    Label0.FontSize *= 0.7;
                    Label1.FontSize *= 0.7;
                    Label2.FontSize *= 0.7;
                    Label3.FontSize *= 0.7;
                    Label4.FontSize *= 0.7;
                }
                if (!disconnect)
                {
                    if (mainPage.UseWifiDongle.HasValue)
                    {
                        if (mainPage.UseWifiDongle.Value == false)
                        {
                            Label2.Text = "Enable the Wi-Fi by pushing the Wi-Fi button on the recorder's front panel.";
                            Label3.Text = "Wait for the Wi-Fi LED to turn green.";
                        }
                        else if (mainPage.UseWifiDongle.Value == true)
                        {
                            Label2.Text = "Insert the Wi-Fi dongle into the recorder USB port.";
                            Label3.Text = "Wait for the recorder to recognize the dongle (a few seconds).";
                        }
                    }
                    else
                    {
                        // In the unknown-hardware case this wording differs from the text
                        // OnAppearing writes, which names the X Series NVR.
                        Label2.Text = "Enable the Wi-Fi by inserting the Wi-Fi dongle into USB port" +
                            " or by pushing the Wi-Fi button on the front panel.";
                        Label3.Text = "Wait for the recorder to recognize the dongle (a few seconds)" +
                            " or for the Wi-Fi LED to turn green.";
                    }
                }
            }
            // Cleared outside the if, so it is always cleared. A later OnAppearing then skips its
            // first-time block, including the location permission check.
            firstTimeOnAppearing = false;
        }
    }
}
