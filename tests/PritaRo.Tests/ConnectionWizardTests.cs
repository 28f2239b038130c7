using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Xamarin.Forms;
using Xunit;

namespace PritaRo.Tests
{
    public class ConnectionWizardTests
    {
        /// <summary>The lines printed (pages, alerts, outbox) while the action runs and until the condition holds.</summary>
        internal static List<string> Printed(Action act, Func<List<string>, bool> done)
        {
            var lines = new List<string>();
            Action<string> record = line => { lock (lines) lines.Add(line); };
            StandIn.Log.Printed += record;
            try
            {
                act();
                for (var end = DateTime.Now.AddSeconds(30); DateTime.Now < end; Thread.Sleep(50))
                    lock (lines)
                        if (done(lines))
                            break;
                lock (lines)
                    return lines.ToList();
            }
            finally { StandIn.Log.Printed -= record; }
        }

        static void Wifi(string ssid) => Environment.SetEnvironmentVariable("PRITARO_WIFI_SSID", ssid);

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
            Phone.Recorder.ToString();
            Wifi(null);
            try
            {
                Phone.Open("Recorder;8000 Series;;;", "Install and Upgrade", "Provisioning");
                var warning = (PlugInDongleWarningPage)Phone.WaitFor(p => p is PlugInDongleWarningPage);
                var wizard = Phone.OnMain(() => (ConnectionWizardMainPage)warning.Parent);
                Assert.Equal("", wizard.NVRSeries);
                Assert.Equal("Insert the Wi-Fi dongle into the recorder USB port.", Phone.OnMain(() => warning.FindByName<Label>("Label2").Text));
                Phone.Tap(Phone.Find<Image>(warning, i => i.StyleId == "RightArrow"));
                var first = (ConnectionWizardFirstPage)Phone.WaitFor(p => p is ConnectionWizardFirstPage);
                Assert.Equal(2, Phone.OnMain(() => wizard.Children.Count));
                Phone.OnMain(() => first.FindByName<Entry>("SerialEntry").Text = "mn1234a566");
                Assert.Equal(5, Phone.OnMain(() => wizard.Children.Count));
                var lines = Printed(() => Phone.Tap(Phone.Find<Image>(first, i => i.StyleId == "RightArrow")), l => l.Any(x => x.StartsWith("outbox clipboard")));
                var second = (ConnectionWizardSecondPage)Phone.WaitFor(p => p is ConnectionWizardSecondPage);
                Assert.Contains("outbox clipboard: MNMN1234A566", lines);
                Assert.Contains("select the MN66 network", Phone.OnMain(() => second.FindByName<Label>("ConnectionLabel1").Text));
                Assert.Contains("outbox intent: android.settings.SETTINGS", Printed(() => Phone.Tap(second, "Go to Settings"), l => l.Any(x => x.StartsWith("outbox intent"))));
                lines = Printed(() => Phone.Tap(Phone.Find<Image>(second, i => i.StyleId == "RightArrow")), l => l.Any(x => x.StartsWith("outbox clipboard")));
                var third = (ConnectionWizardThirdPage)Phone.WaitFor(p => p is ConnectionWizardThirdPage);
                Assert.Contains("outbox clipboard: 172.20.20.21", lines);
                Assert.Equal("Select the MN66 network connection.", Phone.OnMain(() => third.FindByName<Label>("ConnectionLabel").Text));
                Phone.Tap(Phone.Find<Image>(third, i => i.StyleId == "RightArrow"));
                var last = (ConnectionWizardLastPage)Phone.WaitFor(p => p is ConnectionWizardLastPage);
                Wifi("MN66");
                lines = Printed(() => Phone.Tap(last, "Verify Connection"), l => l.Any(x => x.StartsWith("alert:")));
                Assert.Contains(lines, l => l.StartsWith("alert: Connection OK | GURU is correctly connected to the recorder"));
                Assert.Equal("8000 Series", wizard.NVRSeries);
                var provisioning = (ProvisioningMain)Phone.WaitFor(p => p is ProvisioningMain);
                Phone.WaitFor(p => Phone.OnMain(() => provisioning.FindByName<View>("PopupLayout").IsVisible));
            }
            finally { Wifi("MN66"); }
        }

        [Fact]
        public void AScannedSerialOnTheRecordersWifiFindsAnRmpRecorderByItsPort()
        {
            Restart(nvr => nvr.SshPort = 2323);
            Environment.SetEnvironmentVariable("PRITARO_SCAN_TEXT", "MN1234A566");
            Action<string> leave = line => { if (line.StartsWith("alert: Connection OK")) StandIn.HeadlessPlatform.QueueAnswer(false); };
            StandIn.Log.Printed += leave;
            try
            {
                Phone.Open("Recorder;8000 Series;;;", "Install and Upgrade", "Provisioning");
                var warning = (PlugInDongleWarningPage)Phone.WaitFor(p => p is PlugInDongleWarningPage);
                var wizard = Phone.OnMain(() => (ConnectionWizardMainPage)warning.Parent);
                Phone.Tap(Phone.Find<Image>(warning, i => i.StyleId == "RightArrow"));
                var first = (ConnectionWizardFirstPage)Phone.WaitFor(p => p is ConnectionWizardFirstPage);
                var lines = Printed(() => Phone.Tap(first, "Scan"), l => l.Any(x => x.StartsWith("alert:")));
                Assert.Contains(lines, l => l.StartsWith("alert: Connection OK | Connected to the recorder."));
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
    }
}
