using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xunit;

namespace PritaRo.Tests
{
    public class ConnectionWizardTests
    {
        /// <summary>
        /// Null clears the variable, and each test sets it back to "MN66" in finally.
        /// </summary>
        static void Wifi(string ssid) => Environment.SetEnvironmentVariable("PRITARO_WIFI_SSID", ssid);

        /// <summary>
        /// The recorder is stopped before the change and started after it, and callers restore the
        /// old value the same way.
        /// </summary>
        static void Restart(Action<StandIn.Recorder.Recorder> change)
        {
            var nvr = Phone.Recorder;
            nvr.Stop();
            change(nvr);
            nvr.Start();
        }

        [Fact]
        public void OffTheRecordersWifiProvisioningLeadsThroughTheWizardUntilVerifyFindsTheRecorder()
        {
            // Phone.Recorder is read only for what its getter does, with the value discarded.
            _ = Phone.Recorder;
            Wifi(null);
            try
            {
                Phone.Open("Recorder;8000 Series;;;", "Install and Upgrade", "Provisioning");
                var warning = (PlugInDongleWarningPage)Phone.WaitFor(p => p is PlugInDongleWarningPage);
                var wizard = Phone.OnMain(() => (ConnectionWizardMainPage)warning.Parent);
                // The series starts empty and is filled only after Verify finds the recorder.
                Assert.Equal("", wizard.NVRSeries);
                Assert.Equal("Insert the Wi-Fi dongle into the recorder USB port.", Phone.OnMain(() => warning.FindByName<Label>("Label2").Text));
                Phone.Tap(Phone.Find<Image>(warning, i => i.StyleId == "RightArrow"));
                var first = (ConnectionWizardFirstPage)Phone.WaitFor(p => p is ConnectionWizardFirstPage);
                // Before a serial is typed the wizard holds two pages; typing it raises the count
                // to five.
                Assert.Equal(2, Phone.OnMain(() => wizard.Children.Count));
                Phone.OnMain(() => first.FindByName<Entry>("SerialEntry").Text = "mn1234a566");
                Assert.Equal(5, Phone.OnMain(() => wizard.Children.Count));
                // Printed collects log lines until one starts with "outbox clipboard". The serial
                // "mn1234a566" is copied as "MNMN1234A566", uppercased and prefixed with "MN".
                var lines = Phone.Printed(() => Phone.Tap(Phone.Find<Image>(first, i => i.StyleId == "RightArrow")), l => l.Any(x => x.StartsWith("outbox clipboard")));
                var second = (ConnectionWizardSecondPage)Phone.WaitFor(p => p is ConnectionWizardSecondPage);
                Assert.Contains("outbox clipboard: MNMN1234A566", lines);
                // The network named on the page is MN66 for this serial.
                Assert.Contains("select the MN66 network", Phone.OnMain(() => second.FindByName<Label>("ConnectionLabel1").Text));
                // The Settings button sends the android.settings.SETTINGS intent.
                Assert.Contains("outbox intent: android.settings.SETTINGS", Phone.Printed(() => Phone.Tap(second, "Go to Settings"), l => l.Any(x => x.StartsWith("outbox intent"))));
                lines = Phone.Printed(() => Phone.Tap(Phone.Find<Image>(second, i => i.StyleId == "RightArrow")), l => l.Any(x => x.StartsWith("outbox clipboard")));
                var third = (ConnectionWizardThirdPage)Phone.WaitFor(p => p is ConnectionWizardThirdPage);
                Assert.Contains("outbox clipboard: 172.20.20.21", lines);
                Assert.Equal("Select the MN66 network connection.", Phone.OnMain(() => third.FindByName<Label>("ConnectionLabel").Text));
                Phone.Tap(Phone.Find<Image>(third, i => i.StyleId == "RightArrow"));
                var last = (ConnectionWizardLastPage)Phone.WaitFor(p => p is ConnectionWizardLastPage);
                // The phone joins MN66 only now, so Verify finds the recorder.
                Wifi("MN66");
                lines = Phone.Alerts(() => Phone.Tap(last, "Verify Connection"));
                Assert.Contains(lines, l => l.StartsWith("alert: Connection OK | GURU is correctly connected to the recorder"));
                Assert.Equal("8000 Series", wizard.NVRSeries);
                var provisioning = (ProvisioningMain)Phone.WaitFor(p => p is ProvisioningMain);
                // Provisioning is ready once its PopupLayout is visible.
                Phone.WaitFor(p => Phone.OnMain(() => provisioning.FindByName<View>("PopupLayout").IsVisible));
            }
            finally { Wifi("MN66"); }
        }

        [Fact]
        public void AScannedSerialOnTheRecordersWifiFindsAnRmpRecorderByItsPort()
        {
            // A port of 2323 instead of 23 is what the test relies on to have the recorder found
            // as RMP; finally restores 23.
            Restart(nvr => nvr.SshPort = 2323);
            Environment.SetEnvironmentVariable("PRITARO_SCAN_TEXT", "MN1234A566");
            // When the Connection OK alert is printed, a "no" is queued for the next prompt. The
            // handler is removed in finally so it does not reach other tests.
            Action<string> leave = line => { if (line.StartsWith("alert: Connection OK")) StandIn.HeadlessPlatform.QueueAnswer(false); };
            StandIn.Log.Printed += leave;
            try
            {
                Phone.Open("Recorder;8000 Series;;;", "Install and Upgrade", "Provisioning");
                var warning = (PlugInDongleWarningPage)Phone.WaitFor(p => p is PlugInDongleWarningPage);
                var wizard = Phone.OnMain(() => (ConnectionWizardMainPage)warning.Parent);
                Phone.Tap(Phone.Find<Image>(warning, i => i.StyleId == "RightArrow"));
                var first = (ConnectionWizardFirstPage)Phone.WaitFor(p => p is ConnectionWizardFirstPage);
                var lines = Phone.Alerts(() => Phone.Tap(first, "Scan"));
                Assert.Contains(lines, l => l.StartsWith("alert: Connection OK | Connected to the recorder."));
                // The series comes from the recorder found, "x-series", not from the 8000 Series
                // product that was opened.
                Assert.Equal("x-series", wizard.NVRSeries);
                Phone.WaitFor(p => p is MainBasePage);
            }
            finally
            {
                StandIn.Log.Printed -= leave;
                Environment.SetEnvironmentVariable("PRITARO_SCAN_TEXT", null);
                Restart(nvr => nvr.SshPort = 23);
            }
        }

        /// <summary>
        /// Page type names in order, read on the main thread.
        /// </summary>
        static List<string> Steps(ConnectionWizardMainPage wizard) => Phone.OnMain(() => wizard.Children.Select(c => c.GetType().Name).ToList());

        [Fact]
        public void TheSeriesAndTheAndroidVersionChooseTheSteps()
        {
            _ = Phone.Recorder;
            Wifi(null);
            try
            {
                // An RMP recorder's Wi-Fi is turned on at its front panel, and it needs no static address.
                Phone.Open("Recorder;X-Series;X1216R;;", "Install and Upgrade", "Provisioning");
                var power = (PowerOnWarning2Page)Phone.WaitFor(p => p is PowerOnWarning2Page);
                var wizard = Phone.OnMain(() => (ConnectionWizardMainPage)power.Parent);
                Assert.Equal("Enable the Wi-Fi by pushing the Wi-Fi button on the recorder's front panel.", Phone.OnMain(() => power.FindByName<Label>("Label2").Text));
                // Android 10 and later (API 33 here) shows its own texts: the serial step's warning, the Settings step's steps.
                Phone.Tap(Phone.Find<Image>(power, i => i.StyleId == "RightArrow"));
                var first = (ConnectionWizardFirstPage)Phone.WaitFor(p => p is ConnectionWizardFirstPage);
                Assert.True(Phone.OnMain(() => first.FindByName<View>("AndroidGridWarning").IsVisible && first.FindByName<View>("AndroidWarningStep").IsVisible));
                Phone.OnMain(() => first.FindByName<Entry>("SerialEntry").Text = "MN1234A566");
                // Four steps for an X-Series recorder: the static-address step is missing.
                Assert.Equal(new[] { "PowerOnWarning2Page", "ConnectionWizardFirstPage", "ConnectionWizardSecondPage", "ConnectionWizardLastPage" }, Steps(wizard));
                Phone.Tap(Phone.Find<Image>(first, i => i.StyleId == "RightArrow"));
                var settings = (ConnectionWizardSecondPage)Phone.WaitFor(p => p is ConnectionWizardSecondPage);
                Assert.Equal("In Settings, under Connections/Wi-Fi, select the MN66 network.", Phone.OnMain(() => settings.FindByName<Label>("ConnectionLabel1").Text));

                // Before Android 10 GURU joins the recorder's Wi-Fi itself: two steps, and Connect.
                Environment.SetEnvironmentVariable("PRITARO_SDK_INT", "28");
                // API 28 stands for a phone older than Android 10, and the 8000 Series opens on
                // the dongle page.
                Phone.Open("Recorder;8000 Series;8516;;", "Install and Upgrade", "Provisioning");
                var dongle = (PlugInDongleWarningPage)Phone.WaitFor(p => p is PlugInDongleWarningPage);
                wizard = Phone.OnMain(() => (ConnectionWizardMainPage)dongle.Parent);
                Phone.Tap(Phone.Find<Image>(dongle, i => i.StyleId == "RightArrow"));
                first = (ConnectionWizardFirstPage)Phone.WaitFor(p => p is ConnectionWizardFirstPage);
                var connect = Phone.Find<Button>(first, b => b.Text == "Connect");
                Assert.True(Phone.OnMain(() => connect.IsVisible));
                Phone.OnMain(() => first.FindByName<Entry>("SerialEntry").Text = "MN1234A566");
                // Connect is enabled once a serial is typed.
                Assert.True(Phone.OnMain(() => connect.IsEnabled));
                // Only two steps remain, because the first page connects by itself.
                Assert.Equal(new[] { "PlugInDongleWarningPage", "ConnectionWizardFirstPage" }, Steps(wizard));
                Wifi("MN66");
                var lines = Phone.Alerts(() => Phone.Tap(first, "Connect"));
                Assert.Contains(lines, l => l.StartsWith("alert: Connection OK | Connected to the recorder. The Connection Wizard will now exit."));
                Phone.WaitFor(p => p is ProvisioningMain);
            }
            finally
            {
                // Clearing the API level lets later tests use the default again.
                Environment.SetEnvironmentVariable("PRITARO_SDK_INT", null);
                Wifi("MN66");
            }
        }

        [Fact]
        public void WithoutInternetTheWizardLeadsOffTheRecordersWifiUntilTheInternetAnswers()
        {
            Phone.StoreLogin();
            var ticket = (WarrantyCheckPage)Phone.Open("Recorder;8000 Series;8516;;", "Express Ticket");
            // The phone's Internet probe finds no way out.
            var internet = System.Net.WebRequest.DefaultWebProxy;
            System.Net.WebRequest.DefaultWebProxy = new System.Net.WebProxy("http://127.0.0.1:9");
            try
            {
                Phone.Tap(ticket, "Submit");
                var dongle = (PlugInDongleWarningPage)Phone.WaitFor(p => p is PlugInDongleWarningPage);
                // With no Internet the dongle page asks for the dongle to be unplugged, not
                // plugged in.
                Assert.Equal("Unplug the Wi-Fi dongle from the Recorder.", Phone.OnMain(() => dongle.FindByName<Label>("Label2").Text));
                Phone.Tap(Phone.Find<Image>(dongle, i => i.StyleId == "RightArrow"));
                var unplug = (ConnectionUnplugPage)Phone.WaitFor(p => p is ConnectionUnplugPage);
                Assert.Contains(Phone.Alerts(() => Phone.Tap(unplug, "Verify Connection")),
                    l => l.StartsWith("alert: Connection Error | The Internet connection does not work correctly"));

                // Once the proxy is restored, the same Verify tap succeeds and the wizard returns
                // to the very ticket page it left.
                System.Net.WebRequest.DefaultWebProxy = internet;
                Assert.Contains(Phone.Alerts(() => Phone.Tap(unplug, "Verify Connection")),
                    l => l.StartsWith("alert: Connection OK | The Internet connection works correctly"));
                Assert.Same(ticket, Phone.WaitFor(p => p is WarrantyCheckPage));
            }
            finally
            {
                // Restored again in case an assertion failed before the line above.
                System.Net.WebRequest.DefaultWebProxy = internet;
                Phone.ForgetLogin();
            }
        }
    }
}
