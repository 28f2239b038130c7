/*
 * Drives the running app through the Phone helper to cover the warranty check, RMA status and
 * tracking, Express RMA creation, and Express Ticket with recorder logs. Each test opens a
 * home-menu row and fills entries. It taps buttons, then waits for either an alert or a visible
 * result, so success is checked as "no alert" plus the expected text. The Express tests reset the
 * stored product type and the portal credentials, then restart the app so that it asks for a
 * login. In finally blocks they restore shared state (login, environment variable, recorder
 * settings) so later tests start clean.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Xamarin.Forms;
using Xunit;

namespace PritaRo.Tests
{
    public class WarrantyAndRmaTests
    {
        /// <summary>Opens the home menu row with this name and returns the page it opens.</summary>
        static T OpenRow<T>(string name) where T : Page
        {
            var home = Phone.Home();
            Phone.SelectRow(home, name);
            // The page must be of type T and differ from home. This skips the moment when home is
            // still the current page.
            return (T)Phone.WaitFor(p => p is T && p != home);
        }

        /// <summary>Acts, then waits until an alert is shown or the condition holds; returns the alerts.</summary>
        static List<string> Alerts(Action act, Func<bool> done) => Phone.Alerts(act, a => a.Count > 0 || done());

        [Fact]
        public void ATypedSerialGetsItsWarranty()
        {
            var page = OpenRow<WarrantyCheckPage>("Warranty Check");
            // Controls are looked up and their properties read inside Phone.OnMain, which returns
            // the lambda's value. Every UI access in these tests goes through it.
            var description = Phone.OnMain(() => page.FindByName<Editor>("Description"));
            // The wait ends at the first alert or when the description becomes visible. An empty
            // alert list therefore means the lookup succeeded.
            Assert.Empty(Alerts(() => { Phone.OnMain(() => page.FindByName<Entry>("SerialNumberEntry").Text = "MN1234A566"); Phone.Tap(page, "Check Warranty"); },
                () => Phone.OnMain(() => description.IsVisible)));
            var text = Phone.OnMain(() => description.Text);
            Assert.Contains("8516 R NVR 16 ch 4 TB", text);
            Assert.Contains("8516R-4TB", text);
            Assert.Contains("In Warranty", text);
        }
    
        [Fact]
        public void AScannedSerialGetsItsWarranty()
        {
            var page = OpenRow<WarrantyCheckPage>("Warranty Check");
            var description = Phone.OnMain(() => page.FindByName<Editor>("Description"));
            // PRITARO_SCAN_TEXT supplies the serial the scan should yield. It is cleared in
            // finally so that later scans don't inherit it.
            Environment.SetEnvironmentVariable("PRITARO_SCAN_TEXT", "MN2210B001");
            try
            {
                Assert.Empty(Alerts(() => Phone.Tap(page, "Scan QR Code"), () => Phone.OnMain(() => description.IsVisible)));
            }
            finally
            {
                Environment.SetEnvironmentVariable("PRITARO_SCAN_TEXT", null);
            }
            // MN2210B001 must come back out of warranty. The Express tests reuse this serial.
            Assert.Contains("Out of Warranty", Phone.OnMain(() => description.Text));
        }

        [Theory]
        [InlineData("", "alert: Error | Please scan QR code or enter a correct serial number")]
        [InlineData("MN9999Z999", "alert: Error | Serial number not found")]
        public void AnEmptyOrUnknownSerialGetsTheAppsMessage(string serial, string message)
        {
            var page = OpenRow<WarrantyCheckPage>("Warranty Check");
            // This uses the one-argument Phone.Alerts because no description is expected to
            // appear. StartsWith allows extra text after the message.
            var alerts = Phone.Alerts(() => { Phone.OnMain(() => page.FindByName<Entry>("SerialNumberEntry").Text = serial); Phone.Tap(page, "Check Warranty"); });
            Assert.StartsWith(message, Assert.Single(alerts));
            // On a rejected serial, the description stays hidden.
            Assert.False(Phone.OnMain(() => page.FindByName<Editor>("Description").IsVisible));
        }
    
        [Fact]
        public void AnRmaNumberShowsItsShippingAndTrackOpensTheCarriersPage()
        {
            var page = OpenRow<RMAShippingStatus>("RMA Status");
            var description = Phone.OnMain(() => page.FindByName<Editor>("Description"));
            Assert.Empty(Alerts(() => { Phone.OnMain(() => page.FindByName<Entry>("RMAIDEntry").Text = "RMA104211"); Phone.Tap(page, "Get Status"); },
                () => Phone.OnMain(() => description.IsVisible)));
            var text = Phone.OnMain(() => description.Text);
            // The tracking number checked here, 794612345678, is the one that must later appear in
            // the carrier URL.
            foreach (var part in new[] { "RMA104211", "794612345678", "MN4411B002", "2024" })
                Assert.Contains(part, text);
            // The toolbar item is fired through IMenuItemController.Activate. The block returns 0
            // because every Phone.OnMain call is given a lambda that yields a value.
            Phone.OnMain(() => { ((IMenuItemController)page.ToolbarItems.Single(t => t.Text == "Track")).Activate(); return 0; });
            var web = Phone.WaitFor<GenericWebPage>();
            var browser = Phone.Find<WebView>(web, w => true);
            string url = null;
            // Polls every 50 ms, for up to 20 s, until the WebView has a URL source. If none
            // appears, url stays null and the next assert fails.
            for (var end = DateTime.Now.AddSeconds(20); DateTime.Now < end && url == null; Thread.Sleep(50))
                url = Phone.OnMain(() => (browser.Source as UrlWebViewSource)?.Url);
            // The tracking number from the status text is passed as tracknumbers to the FedEx
            // page.
            Assert.Equal("https://www.fedex.com/apps/fedextrack/?action=track&cntry_code=ca_english&tracknumbers=794612345678", url);
        }
    
        [Theory]
        [InlineData("RMA999999", "alert: Error | RMA not found")]
        [InlineData("RMA104230", null)]
        public void AnUnknownRmaGetsTheAppsMessageAndAnUnshippedOneHasNothingToTrack(string rma, string message)
        {
            var page = OpenRow<RMAShippingStatus>("RMA Status");
            var description = Phone.OnMain(() => page.FindByName<Editor>("Description"));
            var alerts = Alerts(() => { Phone.OnMain(() => page.FindByName<Entry>("RMAIDEntry").Text = rma); Phone.Tap(page, "Get Status"); },
                () => Phone.OnMain(() => description.IsVisible));
            // A null message marks the known but unshipped RMA. Its description must show N/A for
            // tracking instead of raising an alert.
            if (message != null)
                Assert.StartsWith(message, Assert.Single(alerts));
            else
                Assert.Contains("RMA Tracking:\nN/A", Phone.OnMain(() => description.Text));
            // Neither case adds a Track item, since there is no tracking number to open.
            Assert.Empty(Phone.OnMain(() => page.ToolbarItems.Where(t => t.Text == "Track").ToList()));
        }

        /// <summary>Logs in through the login page the app opens when it asks for the partner portal credentials.</summary>
        static T LogInWhenAsked<T>() where T : Page
        {
            var login = Phone.WaitFor<PartnersPortalLoginPage>();
            // The login page sits on top of the navigation stack. Reverse().Skip(1).First() takes
            // the page just below it, the one that asked for the login. The cast throws if that
            // page is not a T.
            var asking = Phone.OnMain(() => (T)login.Navigation.NavigationStack.Reverse().Skip(1).First());
            Phone.LogIn(login);
            // Returning to that page confirms the login finished and navigation popped back.
            Phone.WaitFor(p => p == asking);
            return asking;
        }

        [Fact]
        public void AnExpressRmaIsCreatedFromTheMenu()
        {
            // Deleting stored credentials forces the login page to appear. Setting the last
            // product type gives later screens a known recorder series.
            Phone.OnMain(() => { DatabaseHandler.LastSelectedProductType.SetLastProductType("Recorder;8000 Series;8516;;"); DatabaseHandler.PartnersPortalCredentialsHandler.DeleteUserCredentials(); return 0; });
            // Restarting makes the app read the changed database state.
            Phone.Restart();
            try
            {
                var troubleshooting = OpenRow<MainBasePage>("Troubleshooting");
                Phone.SelectRow(troubleshooting, "Express RMA");
                var page = LogInWhenAsked<WarrantyCheckPage>();
                var description = Phone.OnMain(() => page.FindByName<Editor>("Description"));
                Assert.Empty(Alerts(() => { Phone.OnMain(() => page.FindByName<Entry>("SerialNumberEntry").Text = "MN2210B001"); Phone.Tap(page, "Check Warranty"); },
                    () => Phone.OnMain(() => description.IsVisible)));
                Phone.Tap(page, "Next");
                var next = Phone.WaitFor(p => p != page);
                var faults = Assert.IsType<MainTroubleshootingPage>(next);
                // Taps the first fault row. The test doesn't depend on which fault it is.
                Phone.OnMain(() => { faults.FindByName<ListView>("TSListView").NotifyRowTapped(0, null); return 0; });
                var steps = Phone.WaitFor<TroubleshootingStepsPage>();
                Phone.Tap(steps, "Continue with RMA");
                var form = Phone.WaitFor<RMAExpressDescriptionPage>();
                // Tapping Next with no fault text must be rejected with a validation alert before
                // the real text is entered.
                Assert.Contains("Please type a valid Fault", Assert.Single(Phone.Alerts(() => Phone.Tap(form, "Next"))));
                Phone.OnMain(() =>
                {
                    form.FindByName<Editor>("TroubleshootinDescriptionEditor").Text = "Reboots every hour";
                    form.FindByName<Entry>("CustomerReferenceNumberEntry").Text = "PO-77";
                    return 0;
                });
                Phone.Tap(form, "Next");
                var shipping = Phone.WaitFor<RMAExpressShippingPage>();
                var city = Phone.OnMain(() => shipping.FindByName<Entry>("CityEntry"));
                // Waits up to 20 s for the city field to get any text before writing "Lyon". That
                // way the test value is written after whatever fills the field.
                for (var end = DateTime.Now.AddSeconds(20); DateTime.Now < end && string.IsNullOrEmpty(Phone.OnMain(() => city.Text)); Thread.Sleep(50)) { }
                Phone.OnMain(() => city.Text = "Lyon");
                var lines = Phone.Printed(() => { Phone.Tap(shipping, "Submit"); Phone.WaitFor<MainHomePage>(); }, _ => true);
                // Takes the number as the second space-separated token after the first '#'. For
                // example, "... # 12345 created" splits to ["", "12345", "created"] and yields
                // "12345".
                var number = lines.Single(l => l.StartsWith("alert: Success")).Split('#')[1].Split(' ')[1];
                Assert.Contains("outbox clipboard: " + number, lines);
                Assert.Contains(lines, l => l.StartsWith("alert: RMA Pending Completion"));
                // Phone.Web keeps each submitted RMA by number, so the posted JSON fields can be
                // checked. The entry is removed afterwards.
                var rma = Phone.Web.Rmas[number];
                Assert.Equal("MN2210B001", (string)rma["serial"]);
                Assert.Equal("Lyon", (string)rma["shippingDetails"]["shipToAddress"]["shipToCity"]);
                Assert.Contains("Reboots every hour", (string)rma["productInformation"]["faultDescription"]);
                Assert.Equal("PO-77", (string)rma["productInformation"]["customerReferenceNum"]);
                Phone.Web.Rmas.Remove(number);
            }
            finally
            {
                // Runs even when an assert fails, so later tests start logged out.
                Phone.ForgetLogin();
            }
        }
    
        [Fact]
        public void AnExpressTicketWithTheRecordersLogsIsCreatedAndMailedToSupport()
        {
            Phone.OnMain(() => { DatabaseHandler.LastSelectedProductType.SetLastProductType("Recorder;8000 Series;8516;;"); DatabaseHandler.PartnersPortalCredentialsHandler.DeleteUserCredentials(); return 0; });
            Phone.Restart();
            var nvr = Phone.Recorder;
            // Saves the recorder's secure settings and turns them on with a known admin password.
            // The finally block restores them.
            var (secure, securePassword) = (nvr.SecureActive, nvr.SecureAdminPassword);
            (nvr.SecureActive, nvr.SecureAdminPassword) = (true, "Str0ng-pass");
            // A new start is a new process: no password and no symptom from an earlier troubleshooting.
            Phone.OnMain(() => App.provisioningPass = WarrantyCheckPage.issueFromTroubleshooting = "");
            try
            {
                var troubleshooting = OpenRow<MainBasePage>("Troubleshooting");
                Phone.SelectRow(troubleshooting, "Express RMA");
                var page = LogInWhenAsked<WarrantyCheckPage>();
                // Tapping the "Express Ticket" label switches the page from RMA to ticket entry.
                Phone.Tap(Phone.Find<CustomLabel>(page, l => l.Text == "Express Ticket"));
                Phone.OnMain(() =>
                {
                    page.FindByName<Entry>("TicketTitleEntry").Text = "No video on channel 3";
                    page.FindByName<Editor>("TicketDescriptionEditor").Text = "Black since Monday";
                    page.FindByName<CustomSelector>("PrioritySelector").Text = "Major Impact";
                    page.FindByName<Entry>("TicketReferenceEntry").Text = "SITE-9";
                    return 0;
                });
                Phone.Tap(page, "Get NVR Logs");
                // Waits up to 20 s for the password popup before filling it. Typing into a hidden
                // popup would not be seen.
                for (var end = DateTime.Now.AddSeconds(20); DateTime.Now < end && !Phone.OnMain(() => page.FindByName<View>("PopupLayout").IsVisible); Thread.Sleep(50)) { }
                Phone.OnMain(() => page.FindByName<Entry>("PasswordEntry").Text = "Str0ng-pass");
                Phone.Tap(page, "OK");
                var gathered = Phone.OnMain(() => page.FindByName<Label>("GatheredLogsFrom"));
                // The label keeps its "No logs gathered" text until the logs arrive, so the test
                // polls for a change for up to 20 s.
                for (var end = DateTime.Now.AddSeconds(20); DateTime.Now < end && Phone.OnMain(() => gathered.Text) == "No logs gathered"; Thread.Sleep(50)) { }
                Assert.Equal("Gathered logs from NVR: " + nvr.Serial, Phone.OnMain(() => gathered.Text));
                // Capture continues until an "outbox intent" line is printed. That line is the
                // mail hand-off to support.
                var lines = Phone.Printed(() => { Phone.Tap(page, "Submit"); Phone.WaitFor(p => p != page); }, l => l.Any(x => x.StartsWith("outbox intent")));
                var number = lines.Single(l => l.StartsWith("alert: Success")).Split('#')[1].Split(' ')[1];
                Assert.Contains("outbox clipboard: " + number, lines);
                var mail = lines.Single(l => l.StartsWith("outbox intent"));
                Assert.Contains("techsupport@vendor.example", mail);
                Assert.Contains("SUBJECT: " + number + " - NVR Logs", mail);
                // The intent line ends with the attachment path in brackets. The file there must
                // be non-empty, so the logs were really written.
                Assert.True(new System.IO.FileInfo(mail.Split('[').Last().TrimEnd(']')).Length > 0);
                var ticket = Phone.Web.Tickets[number]["ticket"];
                // "Major Impact" is sent as priority 2. The description is prefixed with the
                // series from the product type set at the start: "Recorder;8000 Series;..." gives
                // "8000 Series - ".
                Assert.Equal(("No video on channel 3", "8000 Series - Black since Monday", 2, "SITE-9"),
                    ((string)ticket["title"], (string)ticket["description"], (int)ticket["priority"], (string)ticket["referenceNum"]));
                Phone.Web.Tickets.Remove(number);
            }
            finally
            {
                (nvr.SecureActive, nvr.SecureAdminPassword) = (secure, securePassword);
                // Resets the provisioning password to empty, as at the start, so it does not reach
                // later tests.
                Phone.OnMain(() => App.provisioningPass = "");
                Phone.ForgetLogin();
            }
        }
    }
}
