using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Xamarin.Forms;
using Xunit;

namespace PritaRo.Tests
{
    public class SecurityAuditTests
    {
        /// <summary>
        /// Opens the security audit of the product from its menu row, with the recorder in the state
        /// set (undone after), types the admin password when the page asks for it, and returns the
        /// page once it shows its ratings (row title to rating).
        /// </summary>
        internal static (SecurityAuditMainPage page, Dictionary<string, string> ratings) Audit(string product, Action<StandIn.Recorder.Recorder> state)
        {
            var nvr = Phone.Recorder;
            // The state change and the reset in finally both lock the recorder object, so neither
            // interleaves with other code that takes that lock.
            lock (nvr)
                state(nvr);
            try
            {
                // Each audit starts from a stored portal login and no cached recorder session.
                Phone.StoreLogin();
                Phone.ForgetRecorderSession();
                var page = (SecurityAuditMainPage)Phone.Open(product, "Audit and Asset", "Security Audit");
                bool typed = false;
                // Polls every 50 ms for up to 40 s; the audit counts as done once the page's
                // toolbar gains an item. The typed flag keeps the password from being entered more
                // than once, even if the popup stays visible for a while after OK.
                for (var end = DateTime.Now.AddSeconds(40); Phone.OnMain(() => page.ToolbarItems.Count) == 0; Thread.Sleep(50))
                {
                    Assert.True(DateTime.Now < end, "the audit showed no ratings");
                    if (!typed && Phone.OnMain(() => page.FindByName<View>("PopupLayout").IsVisible))
                    {
                        Phone.OnMain(() => page.FindByName<Entry>("PasswordEntry").Text = "Str0ng-pass");
                        Phone.Tap(page, "OK");
                        typed = true;
                    }
                }
                // Status texts are trimmed before comparison, and titles become keys, so a
                // duplicated title would make ToDictionary throw.
                return (page, Phone.OnMain(() => ((IEnumerable<forSecurityAuditMainList>)page.FindByName<ListView>("MainList").ItemsSource).ToDictionary(r => r.title, r => r.status.Trim())));
            }
            finally
            {
                lock (nvr)
                {
                    // Puts back secure mode off, ESM unregistered, an empty admin password and
                    // SNMP on, whatever the state action changed.
                    nvr.SecureActive = nvr.EsmRegistered = false;
                    nvr.SecureAdminPassword = "";
                    nvr.SnmpEnabled = true;
                }
            }
        }

        /// <summary>Acts and returns the outbox item that follows, with the copies of its attachments.</summary>
        internal static (string text, string[] attachments) Sent(Action act)
        {
            // The outbox sits under PRITARO_DATA_DIR; CreateDirectory also returns the folder when
            // it already exists.
            var outbox = Directory.CreateDirectory(Path.Combine(Environment.GetEnvironmentVariable("PRITARO_DATA_DIR"), "outbox")).FullName;
            // Files present before the action are excluded, so only an item produced by the action
            // is returned.
            var before = Directory.GetFiles(outbox).ToHashSet();
            act();
            for (var end = DateTime.Now.AddSeconds(20); DateTime.Now < end; Thread.Sleep(50))
            {
                var item = Directory.GetFiles(outbox, "*.txt").Where(f => !before.Contains(f)).FirstOrDefault();
                if (item != null)
                    return (File.ReadAllText(item), Directory.GetFiles(outbox, Path.GetFileNameWithoutExtension(item) + "-*"));
            }
            throw new TimeoutException("nothing was sent");
        }

        [Fact]
        public void TheAuditRatesTheRecordersStateAndMailsItsPdf()
        {
            var (page, ratings) = Audit("Recorder;8000 Series;8516;;", nvr =>
            {
                nvr.SecureActive = true;
                nvr.SecureAdminPassword = "Str0ng-pass";
                nvr.SnmpEnabled = false;
            });
            Assert.Equal(new Dictionary<string, string>
            {
                ["Communication Ports"] = "Bad", ["Admin Password"] = "Good", ["Remote Shell"] = "Bad", ["Client Passwords"] = "Good", ["SNMP"] = "Good",
            }, ratings);

            // The first toolbar item's command sends the report; it runs on the main thread.
            var (mail, attachments) = Sent(() => Phone.OnMain(() => { page.ToolbarItems[0].Command.Execute(null); return 0; }));
            Assert.Contains("subject: Security Audit - NVR serial: MN1234A566", mail);
            Assert.Matches(@"attachment: .*security_audit\.pdf \(application/pdf\)", mail);
            var text = AuditReportTests.PdfText(Assert.Single(attachments));
            Assert.Contains("Serial Number: MN1234A566", text);
            Assert.Contains("Unit Software: 5.7.10.0", text);
            Assert.Contains("Model Name: 8516R", text);
            Assert.Matches(@"Current Recorder Time \(UTC\): \d{4}-\d\d-\d\d \d\d:\d\d:\d\d", text);
            Assert.Contains("Client Passwords\n Good \n", text);
            Assert.Contains("SNMP\n Good \n", text);
            // five items: two on the first page, three on the second, which is numbered
            Assert.EndsWith("\n2\n", text);
        }

        [Theory]
        [InlineData(false, false, "Client Passwords", "Bad")]
        [InlineData(true, true, "Client Passwords – Managed NVR", "Caution")]
        public void TheClientPasswordRatingFollowsSetsecureAndManagement(bool setsecure, bool esm, string title, string rating)
        {
            // Row one has secure mode off and no ESM, and rates "Client Passwords" Bad. Row two
            // has both on, which renames the row to its managed variant and rates it Caution.
            var (_, ratings) = Audit("Recorder;8000 Series;8516;;", nvr =>
            {
                nvr.SecureActive = setsecure;
                nvr.SecureAdminPassword = "Str0ng-pass";
                nvr.EsmRegistered = esm;
            });
            Assert.Equal(rating, ratings[title]);
        }

        [Fact]
        public void AnRmpRecorderIsRatedFromItsInfoPage()
        {
            // This X-Series product yields only the ports and client password rows, against the
            // five rows of the 8000 Series audit.
            var (_, ratings) = Audit("Recorder;X-Series;X1232S;;", nvr =>
            {
                nvr.SecureActive = true;
                nvr.SecureAdminPassword = "Str0ng-pass";
            });
            Assert.Equal(new Dictionary<string, string> { ["Communication Ports"] = "Bad", ["Client Passwords"] = "Good" }, ratings);
        }
    }
}
