/*
 * End-to-end tests of the troubleshooting guide: the issue list, steps, LED filters, the steps
 * page's links and the alert (symptom) filter. Every view access goes through Phone.OnMain, and
 * every page change is awaited with Phone.WaitFor. Tests that change the shared recorder, App
 * statics or environment variables restore them in finally blocks, so later tests start from the
 * defaults set in Phone.Settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using StandIn;
using Xamarin.Forms;
using Xunit;

namespace PritaRo.Tests
{
    public class IssueAndAlertTroubleshootingTests
    {
        // Home, Troubleshooting, Troubleshooting Guide, with an 8000 recorder selected.
        static MainTroubleshootingPage Guide(string product = "Recorder;8000 Series;8516;;") =>
            (MainTroubleshootingPage)Phone.Open(product, "Troubleshooting", "Troubleshooting Guide");

        /// <summary>
        /// Copies the list's ItemsSource while on the main thread, so the caller can enumerate it
        /// from the test thread.
        /// </summary>
        static List<MainXMLHandler.Group> Items(Page page, string list) =>
            Phone.OnMain(() => ((IEnumerable<MainXMLHandler.Group>)page.FindByName<ListView>(list).ItemsSource).ToList());

        static void TapRow(Page page, string list, MainXMLHandler.Group item) => Phone.OnMain(() =>
        {
            var view = page.FindByName<ListView>(list);
            // The row index is the item's position in the current source, and IndexOf returns -1
            // if the item is not there. The lambda returns 0 only because OnMain needs a result.
            view.NotifyRowTapped(((IEnumerable<MainXMLHandler.Group>)view.ItemsSource).ToList().IndexOf(item), null);
            return 0;
        });

        /// <summary>
        /// Ignores the page and polls done every 50 ms. WaitFor throws a TimeoutException after 20
        /// s.
        /// </summary>
        static void Until(Func<bool> done) => Phone.WaitFor(_ => done());

        // Types the password once the page asks for it, and taps OK.
        static void Password(AgentAlertsFilterPage alerts, string password)
        {
            // Waiting for the popup ensures the entry is filled only after the page has asked for
            // it.
            Until(() => Phone.OnMain(() => alerts.FindByName<View>("PopupLayout").IsVisible));
            Phone.OnMain(() => { alerts.FindByName<Entry>("PasswordEntry").Text = password; return 0; });
            Phone.Tap(alerts, "OK");
        }

        [Fact]
        public void TheIssueListOpensAnIssuesStepsAndTheLedPage()
        {
            var guide = Guide();
            var issues = Items(guide, "TSListView");
            Assert.Contains("Overheating", issues.Select(i => i.title));
            TapRow(guide, "TSListView", issues.First(i => i.title == "Hard drive failure"));
            var steps = Phone.WaitFor<TroubleshootingStepsPage>();
            Assert.Contains("Check the hard drives", Phone.OnMain(() => ((IEnumerable<MainXMLHandler.Step>)steps.FindByName<ListView>("TSStepsListView").ItemsSource).Select(s => s.title).ToList()));

            // Popping and waiting for the guide again makes the following tap act on the guide
            // rather than on a closing page.
            Phone.OnMain(() => steps.Navigation.PopAsync());
            Phone.WaitFor<MainTroubleshootingPage>();
            Phone.Tap(guide, "LED Filter");
            var leds = Phone.WaitFor<FourLedsFilterPage>();
            Phone.OnMain(() => leds.Navigation.PopAsync());
            Phone.WaitFor<MainTroubleshootingPage>();
        }

        [Fact]
        public void AStepWithAPictureShowsThePackagedPicture()
        {
            var guide = Guide("Camera;All IP Cameras;;;");
            TapRow(guide, "TSListView", Items(guide, "TSListView").First(i => i.title == "No video"));
            var steps = Phone.WaitFor<TroubleshootingStepsPage>();
            // Row 1, the second step, is the one with a picture.
            Phone.OnMain(() => { steps.FindByName<ListView>("TSStepsListView").NotifyRowTapped(1, null); return 0; });
            var picture = Phone.WaitFor<GenericWebPage>();
            // The page sets the picture once its Internet check has answered.
            Until(() => Phone.OnMain(() => picture.FindByName<WebView>("WebBrowser").Source is HtmlWebViewSource));
            var html = Phone.OnMain(() => ((HtmlWebViewSource)picture.FindByName<WebView>("WebBrowser").Source).Html);
            // If the HTML has no such src, Groups[1].Value is empty, and the assert below fails.
            var src = System.Text.RegularExpressions.Regex.Match(html, "src=\"file:///android_asset/([^\"]+)\"").Groups[1].Value;
            Assert.Equal("troubleshooting/camerastream.jpg", src);
            // The path taken from the HTML must also name a file in the packaged assets directory.
            Assert.True(System.IO.File.Exists(System.IO.Path.Combine(DeviceSettings.AssetsDir, src)));
        }

        [Fact]
        public void ARedHddLedOnAnElRecorderFindsTheDriveFault()
        {
            Phone.Tap(Guide("Recorder;EL Series;EL16;;"), "LED Filter");
            var leds = Phone.WaitFor<ELRecorderLedsFilterPage>();
            Phone.Tap(Phone.OnMain(() => leds.FindByName<View>("HDDTapLayout")));
            // The page shows either the one-column popup or the other layout, so the red-solid
            // choice is taken from whichever one is in use.
            var popup = Phone.OnMain(() => leds.FindByName<View>("PopupLayout1Column").IsVisible) ? "PopupLedRedSolidLayout1Column" : "PopupLedRedSolidLayout";
            // The popup's first child is the tappable choice.
            Phone.Tap(Phone.OnMain(() => leds.FindByName<AbsoluteLayout>(popup).Children[0]));
            Assert.Equal(new[] { "Hard drive failure" }, Items(leds, "LedsELRecorderTypeListView").Select(g => g.title));
            Phone.OnMain(() => leds.Navigation.PopAsync());
            Phone.WaitFor<MainTroubleshootingPage>();
        }

        [Fact]
        public void ARedUnitLedOnA4000RecorderFindsTheDriveFault()
        {
            Phone.Tap(Guide("Recorder;4000 Series;4016;;"), "LED Filter");
            var leds = Phone.WaitFor<Leds4000FilterPage>();
            Phone.Tap(Phone.OnMain(() => leds.FindByName<View>("UnitTapLayout")));
            // The zoomed Unit LED shows green, amber and red: the red one is tapped once, to solid.
            var zoom = Phone.OnMain(() => leds.FindByName<AbsoluteLayout>("MainLayout").Children.OfType<ZoomedBoxLayout>().First(z => z.IsVisible));
            // ledBoxes may hold nulls, so only non-null boxes are considered.
            Phone.Tap(Phone.OnMain(() => zoom.zoomedBoxGrid.zoomedLedBoxLayout.ledBoxes.Last(b => b != null).BoxFlashing));
            // Tapping the background layout closes the zoom before the result list is read.
            Phone.Tap(Phone.OnMain(() => leds.FindByName<View>("DisableBackgroundLayout")));
            // The Network LED, left off, still matches "No network".
            Assert.Equal(new[] { "Hard drive failure", "No network" }, Items(leds, "Leds4000ListView").Select(g => g.title));
            // The Network green LED taps to solid first, which tells of an established link.
            Phone.Tap(Phone.OnMain(() => leds.FindByName<View>("NetworkTapLayout")));
            // Takes the last zoom layout in MainLayout, whatever its visibility.
            zoom = Phone.OnMain(() => leds.FindByName<AbsoluteLayout>("MainLayout").Children.OfType<ZoomedBoxLayout>().Last());
            Phone.Tap(Phone.OnMain(() => zoom.zoomedBoxGrid.zoomedLedBoxLayout.ledBoxes.First(b => b != null).BoxFlashing));
            Phone.Tap(Phone.OnMain(() => leds.FindByName<View>("DisableBackgroundLayout")));
            Assert.Contains("Network - Green LED - On", Phone.OnMain(() =>
                leds.FindByName<ListView>("DescriptionListView").ItemsSource.Cast<Leds4000FilterPage.LedDescriptionClass>().Select(d => d.title).ToList()));
            Phone.OnMain(() => leds.Navigation.PopAsync());
            Phone.WaitFor<MainTroubleshootingPage>();
        }

        [Fact]
        public void TheStepsPageOpensTheWarrantyPageAndTheKnowledgeBase()
        {
            // The knowledge-base page is opened for a user logged in to the portal.
            Phone.StoreLogin();
            // The login is removed in finally, so later tests start logged out even if this one
            // fails.
            try
            {
                var guide = Guide();
                TapRow(guide, "TSListView", Items(guide, "TSListView").First(i => i.title == "Hard drive failure"));
                var steps = Phone.WaitFor<TroubleshootingStepsPage>();
                Phone.Tap(steps, "Knowledge Base");
                var kb = Phone.WaitFor<PortalKnowledgeBasePage>();
                Phone.OnMain(() => kb.Navigation.PopAsync());
                Phone.WaitFor<TroubleshootingStepsPage>();

                Phone.Tap(steps, "Express RMA/Ticket");
                // The warranty page then asks for the portal login, so it is looked for under the page on top.
                var top = Phone.WaitFor(p => Phone.OnMain(() => p.Navigation.NavigationStack.OfType<WarrantyCheckPage>().Any()));
                var warranty = Phone.OnMain(() => top.Navigation.NavigationStack.OfType<WarrantyCheckPage>().First());
                // The flag and the static issue name carry the tapped issue from the steps page to
                // the warranty page.
                Assert.True(warranty.fromTroubleshooting);
                Assert.Equal("Hard drive failure", WarrantyCheckPage.issueFromTroubleshooting);
            }
            finally
            {
                Phone.ForgetLogin();
            }
        }

        [Fact]
        public void TheRecorderAlertsListTheFaultsTheyMatch() => WithSetsecure(() =>
        {
            var guide = Guide();
            Phone.Tap(guide, "Symptom Filter");
            var alerts = Phone.WaitFor<AgentAlertsFilterPage>();
            Password(alerts, "Str0ng-pass");
            // A filled description list is the sign the alerts have been read. The fault titles
            // must then match exactly, in this order.
            Until(() => Phone.OnMain(() => alerts.FindByName<ListView>("DescriptionListView").ItemsSource) != null);
            Assert.Equal(new[] { "Hard drive failure", "Camera offline", "Overheating" }, Items(alerts, "FaultsListView").Select(g => g.title));
        });

        [Fact]
        public void AWrongPasswordAsksForItAgain() => WithSetsecure(() =>
        {
            Phone.Tap(Guide(), "Symptom Filter");
            var alerts = Phone.WaitFor<AgentAlertsFilterPage>();
            Password(alerts, "wrong");
            // After a wrong password the popup comes back, with its label changed to the retry
            // text.
            Until(() => Phone.OnMain(() => alerts.FindByName<View>("PopupLayout").IsVisible && alerts.FindByName<Label>("PasswordLabel").Text == "Password incorrect. Please retry."));
            Password(alerts, "Str0ng-pass");
            Until(() => Phone.OnMain(() => alerts.FindByName<ListView>("DescriptionListView").ItemsSource) != null);
            Assert.Contains("Hard drive failure", Items(alerts, "FaultsListView").Select(g => g.title));
        });

        /// <summary>Acts with Setsecure on (the agent takes admin with the recorder's password) and no password remembered, then turns it off.</summary>
        static void WithSetsecure(Action act)
        {
            // The first access to Phone.Recorder starts the recorder; later accesses reuse it.
            var nvr = Phone.Recorder;
            try
            {
                nvr.SecureActive = true;
                nvr.SecureAdminPassword = nvr.Password;
                App.provisioningPass = "";
                act();
            }
            finally
            {
                // Restored even when act throws, so later tests meet a recorder without Setsecure.
                nvr.SecureActive = false;
                nvr.SecureAdminPassword = "";
                App.provisioningPass = "";
            }
        }

        [Fact]
        public void AnOldRecorderGetsTheAppsMessage()
        {
            var nvr = Phone.Recorder;
            // The version is kept so finally can restore it.
            var version = nvr.Version;
            try
            {
                // 5.7.2 is below the 5.7.8 the message names.
                nvr.Version = "5.7.2.0";
                App.provisioningPass = "";
                var guide = Guide();
                Func<List<string>, bool> told = l => l.Any(x => x.Contains("supported only for NVR software 5.7.8 and greater"));
                // Printed runs the tap and the password entry, then polls for up to 30 s until the
                // message line appears.
                Assert.True(told(Phone.Printed(() => { Phone.Tap(guide, "Symptom Filter"); Password(Phone.WaitFor<AgentAlertsFilterPage>(), "Str0ng-pass"); }, told)));
                // After the message, the app is back on the guide.
                Phone.WaitFor<MainTroubleshootingPage>();
            }
            finally
            {
                nvr.Version = version;
                App.provisioningPass = "";
            }
        }

        [Fact]
        public void WithoutTheRecordersWifiTheConnectionWizardOpens()
        {
            try
            {
                // Any SSID other than the recorder's makes the symptom filter open the wizard.
                Environment.SetEnvironmentVariable("PRITARO_WIFI_SSID", "HomeNet");
                Phone.Tap(Guide(), "Symptom Filter");
                // The wizard shows its first step.
                Phone.WaitFor(p => p is CustomWizardPage);
            }
            finally
            {
                // "MN66" is the value Phone.Settings sets, so later tests are on the recorder's
                // Wi-Fi again.
                Environment.SetEnvironmentVariable("PRITARO_WIFI_SSID", "MN66");
            }
        }
    }
}
