using System;
using System.IO;
using System.Linq;
using System.Threading;
using PdfSharpCore.Pdf;
using PdfSharpCore.Pdf.IO;
using PritaRo.SourceCode.AuditReport;
using StandIn;
using Xamarin.Forms;
using Xunit;

namespace PritaRo.Tests
{
    public class AuditReportJobTests
    {
        /// <summary>
        /// Opens the installation audit from its menu row with the recorder's Setsecure on or off,
        /// types the admin password when asked, taps Generate Report with these answers queued for
        /// its alerts, and waits until the audit is over: Setsecure switched off again when it was
        /// off, else the warnings shown.
        /// </summary>
        static AuditPage Generate(bool setsecure, params bool[] answers)
        {
            var nvr = Phone.Recorder;
            // The recorder's Setsecure fields are written under its lock; the same lock is taken
            // again in the finally of SetsecureFoundOnIsUsedWithoutAskingAndLeftOn.
            lock (nvr)
            {
                nvr.SecureActive = setsecure;
                nvr.SecureAdminPassword = setsecure ? "Str0ng-pass" : "";
                // Clearing SecureUntil keeps a value left by an earlier test from carrying over.
                nvr.SecureUntil = null;
            }
            // When Setsecure starts off, the audit is expected to switch it off again at the end,
            // so that log command marks the end; otherwise the end is marked by the warnings
            // appearing.
            bool restores = !setsecure;
            Phone.StoreLogin();
            Phone.ForgetRecorderSession();
            var page = (AuditPage)Phone.Open("Recorder;8000 Series;8516;;", "Audit and Asset", "Installation Audit");
            var serial = Phone.OnMain(() => page.FindByName<Label>("NVRSerialLabel"));
            for (var end = DateTime.Now.AddSeconds(20); Phone.OnMain(() => serial.Text) == null; Thread.Sleep(50))
            {
                Assert.True(DateTime.Now < end, "the page did not read the recorder");
                // The check for an empty entry keeps the password from being typed again on each
                // 50 ms pass while the popup is still visible.
                if (Phone.OnMain(() => page.FindByName<View>("PopupLayout").IsVisible && page.FindByName<Entry>("PasswordEntry").Text == ""))
                {
                    Phone.OnMain(() => page.FindByName<Entry>("PasswordEntry").Text = "Str0ng-pass");
                    Phone.Tap(page, "OK");
                }
            }
            // The answers are queued before the tap so that the alerts raised by Generate Report
            // take them in order; Generate(false, false) queues a single no.
            foreach (var answer in answers)
                HeadlessPlatform.QueueAnswer(answer);
            // The count is taken before the tap, so Logged(logged) returns only the commands this
            // run sent.
            int logged = nvr.Log.Count;
            Phone.Tap(page, "Generate Report");
            var warnings = Phone.OnMain(() => page.FindByName<Editor>("EditorWarnings"));
            // Waits up to 40 s. In the source the "\\n" is a literal backslash followed by n, as
            // it appears in the logged command text.
            for (var end = DateTime.Now.AddSeconds(40); restores ? !Logged(logged).Any(l => l.Contains("auditProv ./setsecure\\nAUTH_ACTIVE=n")) : Phone.OnMain(() => warnings.Text) == null; Thread.Sleep(50))
                Assert.True(DateTime.Now < end, "the audit did not end");
            return page;
        }

        /// <summary>The recorder's log lines after the first ones.</summary>
        static string[] Logged(int skip)
        {
            // The lines are copied under the list's lock, so the caller gets a snapshot rather
            // than the live list.
            lock (Phone.Recorder.Log)
                return Phone.Recorder.Log.Skip(skip).ToArray();
        }

        [Fact]
        public void TheAuditGathersTheRecorderWithSetsecureForAWhileAndMailsTheSiteReport()
        {
            // The GPS position set here shows up in the report as "GPS: 45.5017, -73.5673"; the
            // variable is cleared in the finally.
            Environment.SetEnvironmentVariable("PRITARO_GPS", "45.5017,-73.5673");
            try
            {
                var nvr = Phone.Recorder;
                int audited = nvr.AuditLog.Count;
                var page = Generate(false, true);
                // Setsecure was switched on for the audit and off again, each step in the recorder's audit log
                Assert.False(nvr.SetsecureOn);
                // Maps each new audit-log entry to its AUTH_ACTIVE state and requires exactly two
                // entries: on, then off.
                Assert.Equal(new[] { "AUTH_ACTIVE=y", "AUTH_ACTIVE=n" }, nvr.AuditLog.Skip(audited).Select(l => l.Contains("AUTH_ACTIVE=y") ? "AUTH_ACTIVE=y" : "AUTH_ACTIVE=n"));
                Assert.Equal("Data Collected from Recorder with Serial #: MN1234A566", Phone.OnMain(() => page.FindByName<Label>("DataCollected").Text));
                Assert.Contains("Disks not working: 2 (missing)", Phone.OnMain(() => page.FindByName<Editor>("EditorWarnings").Text));
                Phone.Tap(page, "Review Report");
                var gathered = Phone.WaitFor<GenericWebPagePdf>();
                // The web view's source URL is the path of the gathered PDF, which PdfText reads.
                Assert.Contains("Disks not working: 2 (missing)", AuditReportTests.PdfText(((UrlWebViewSource)Phone.OnMain(() => gathered.FindByName<WebView>("WebBrowser").Source)).Url));
                Phone.OnMain(() => gathered.Navigation.PopAsync());
                // Waits until the audit page is on top again before tapping Send Report.
                Phone.WaitFor(p => p == page);

                Phone.Tap(page, "Send Report");
                var report = Phone.WaitFor<AuditReportMain>();
                Phone.OnMain(() =>
                {
                    report.FindByName<Entry>("LocationEntry").Text = "Depot 7";
                    report.FindByName<Entry>("AddressEntry").Text = "12 Quay Street";
                    report.FindByName<Entry>("CityEntry").Text = "Montreal";
                    // Turning this switch off is what the later "DHCP on site: Off" line checks.
                    report.FindByName<Switch>("DHCPRadioButton").IsToggled = false;
                    return 0;
                });
                Phone.Tap(report, "Notes");
                Phone.OnMain(() => report.FindByName<Editor>("NotesEditor").Text = "Camera 3 reframed");
                Phone.Tap(report, "OK");
                // Three photo targets are tapped (Image1, Image2Label and Image3), giving the
                // three photos asserted after review.
                foreach (var name in new[] { "Image1", "Image2Label", "Image3" })
                    Phone.Tap(Phone.OnMain(() => report.FindByName<View>(name)));
                // Waiting only on Image3Label assumes that the earlier photos are done by the time
                // the last one is.
                for (var end = DateTime.Now.AddSeconds(20); Phone.OnMain(() => report.FindByName<Label>("Image3Label").Text) != "Tap to Edit Image"; Thread.Sleep(50))
                    Assert.True(DateTime.Now < end, "no photo");
                // the preview is the photo turned upright by PicturesService
                var preview = ((FileImageSource)Phone.OnMain(() => report.FindByName<Image>("Image1").Source)).File;
                var size = SixLabors.ImageSharp.Image.Identify(preview);
                // Taller than wide means the preview is in portrait orientation.
                Assert.True(size.Height > size.Width);

                Phone.Tap(report, "Review Report");
                var viewer = Phone.WaitFor<GenericWebPagePdf>();
                var reviewed = ((UrlWebViewSource)Phone.OnMain(() => viewer.FindByName<WebView>("WebBrowser").Source)).Url;
                var text = AuditReportTests.PdfText(reviewed);
                Assert.Contains("Serial Number: MN1234A566", text);
                Assert.Contains("Location: Depot 7", text);
                Assert.Contains("Address: 12 Quay Street", text);
                Assert.Contains("City: Montreal", text);
                Assert.Contains("GPS: 45.5017, -73.5673", text);
                Assert.Contains("Notes: Camera 3 reframed", text);
                Assert.Contains("DHCP on site: Off", text);
                Assert.Equal(3, Photos(reviewed));

                Phone.OnMain(() => viewer.Navigation.PopAsync());
                Phone.WaitFor<AuditReportMain>();
                // Send Report is tapped again, this time inside Sent, so the outgoing mail and its
                // attachment are captured.
                var (mail, attachments) = SecurityAuditTests.Sent(() => Phone.Tap(report, "Send Report"));
                Assert.Contains("subject: Audit Report - Recorder S/N: MN1234A566", mail);
                Assert.Matches(@"attachment: .*AuditReport\.pdf \(application/pdf\)", mail);
                // Both texts are cut at the index where "Recorder\n" first appears in the reviewed
                // text; if that index is 120, both are compared from character 120, so anything
                // before it is left out of the comparison.
                Assert.Equal(text.Substring(text.IndexOf("Recorder\n")), AuditReportTests.PdfText(Assert.Single(attachments)).Substring(text.IndexOf("Recorder\n")));
            }
            finally
            {
                Environment.SetEnvironmentVariable("PRITARO_GPS", null);
            }
        }

        [Fact]
        public void WithoutConsentToSetsecureTheAuditStopsAndTheRecorderIsLeftAsItWas()
        {
            var nvr = Phone.Recorder;
            int logged = nvr.Log.Count;
            AuditPage page = null;
            const string aborted = "alert: Audit Report Aborted | The Audit Report cannot continue with Setsecure disabled.";
            // Alerts are gathered until the aborted alert appears, and the result must then
            // contain it.
            Assert.Contains(Phone.Alerts(() => page = Generate(false, false), a => a.Any(x => x.StartsWith(aborted))), a => a.StartsWith(aborted));
            Assert.False(Phone.OnMain(() => page.FindByName<Button>("SendReportButton").IsEnabled));
            Assert.False(nvr.SetsecureOn);
            // No AUTH_ACTIVE=y command may appear among the lines logged since the count was
            // taken.
            Assert.DoesNotContain(Logged(logged), l => l.Contains("AUTH_ACTIVE=y"));
        }

        [Fact]
        public void SetsecureFoundOnIsUsedWithoutAskingAndLeftOn()
        {
            var nvr = Phone.Recorder;
            int logged = nvr.Log.Count;
            try
            {
                // No answers are queued; with Setsecure on, Generate waits for the warnings
                // instead of a log command.
                var page = Generate(true);
                Assert.True(Phone.OnMain(() => page.FindByName<Button>("ReviewReportButton").IsEnabled));
                Assert.True(nvr.SetsecureOn);
                // Not a single ./setsecure command may be sent, whether to switch Setsecure on or
                // off.
                Assert.DoesNotContain(Logged(logged), l => l.Contains("./setsecure"));
            }
            finally
            {
                lock (nvr)
                {
                    // Setsecure is reset so that its being on does not carry over to later tests
                    // on the shared recorder.
                    nvr.SecureActive = false;
                    nvr.SecureAdminPassword = "";
                }
            }
        }

        /// <summary>The photos a PDF holds: its images of the camera's size.</summary>
        internal static int Photos(string path) =>
            PdfReader.Open(path, PdfDocumentOpenMode.Import).Internals.GetAllObjects().OfType<PdfDictionary>()
                .Count(o => o.Elements.GetName("/Subtype") == "/Image" && o.Elements.GetInteger("/Width") == 1600);
    }
}
