/*
 * Intro step of the connection wizard before the recorder's Wi-Fi is enabled. OnAppearing writes
 * Label1 to Label3 from the platform and mainPage.UseWifiDongle (true for a USB dongle, false for
 * the front-panel button, null when unknown), and does so on the first appearance only. That text
 * comes after a location permission request, which pops the page if it is refused. BeforeAppearing
 * does nothing, so all setup waits for the page to appear.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PritaRo
{
    public partial class PowerOnWarning2Page : CustomWizardPage, IWizardPage
    {
        /// <summary>
        /// Guards the one-time text and font scaling so that returning to this page does not shrink
        /// the fonts again; it stays true if permission is refused.
        /// </summary>
        bool appearingFirstTime = true;

        public PowerOnWarning2Page(ConnectionWizardMainPage mainPage) : base(mainPage)
        {
            InitializeComponent();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            if (appearingFirstTime)
            {
                if ((DeviceUtility.DeviceFamily == DeviceFamily.Android))
                {                    
                    Label1.Text = "This recorder Connection Wizard will help you connect GURU" +
                        " to the recorder Wi-Fi";
                    // The intro ends with " dongle." only when UseWifiDongle is true; null and
                    // false both end with ".".
                    if (mainPage.UseWifiDongle.HasValue && mainPage.UseWifiDongle.Value == true)
                        Label1.Text += " dongle.";
                    else
                        Label1.Text += ".";
                }
                else
                {
                    Label1.Text = "This recorder Connection Wizard will help you connect your iPhone / iPad" +
                        " to the recorder Wi-Fi";
                    if (mainPage.UseWifiDongle.HasValue && mainPage.UseWifiDongle.Value == true)
                        Label1.Text += " dongle.";
                    else
                        Label1.Text += ".";
                    Label1.Text += " Some steps require that you exit GURU and go to your device Settings.";                
                    // Fonts on platforms other than Android are scaled to 70% of their current
                    // size, so 20 becomes 14.
                    Label0.FontSize *= 0.7;
                    Label1.FontSize *= 0.7;
                    Label2.FontSize *= 0.7;
                    Label3.FontSize *= 0.7;
                    Label4.FontSize *= 0.7;
                }
                // A refused location permission pops the page and returns before
                // appearingFirstTime is cleared, so the Label2 and Label3 instructions are never
                // written.
                if (!await RequestPermissionClass.RequestPermission(new[] { PermissionType.location }, this))
                {
                    await Navigation.PopAsync();
                    return;
                }                
                // False selects the front-panel button text, true the USB dongle text, and null a
                // combined text covering both.
                if (mainPage.UseWifiDongle.HasValue)
                {
                    if (mainPage.UseWifiDongle.Value == false)
                    {
                        Label2.Text = "Enable the Wi-Fi by pushing the Wi-Fi button on the recorder's front panel.";
                        Label3.Text = "Wait for the Wi-Fi LED to turn green.";
                    }
                    else if (mainPage.UseWifiDongle.Value == true)
                    {
                        Label2.Text = "Insert the Wi-Fi dongle into the recorder's USB port.";
                        Label3.Text = "Wait for the recorder to recognize the dongle (a few seconds).";
                    }
                }
                else
                {
                    Label2.Text = "Insert the Wi-Fi dongle into the recorder's USB port or," +
                        " an X Series NVR, push the Wi-Fi button on the recorder's front panel.";
                    Label3.Text = "Wait for the recorder to recognize the dongle or, on the" +
                        " X Series NVR, wait for the Wi-Fi LED to turn green.";
                }
            }  
            appearingFirstTime = false;
        }
        /// <summary>
        /// Empty: this page does all its setup in OnAppearing.
        /// </summary>
        public void BeforeAppearing()
        { }
    }
}
