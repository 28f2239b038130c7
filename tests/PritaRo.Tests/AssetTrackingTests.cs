/*
 * Drives the Mobile Asset Tracking page through the Phone helpers. OpenAt sets PRITARO_GPS, opens
 * the page from the Audit and Asset menu and clears the variable again. Scan sets
 * PRITARO_SCAN_TEXT, taps a field's scan button and polls until the field's entry holds that text.
 * Mail runs the first toolbar command inside SecurityAuditTests.Sent to capture the mail text and
 * its attachments. The tests check the map pin, the mail subject and stream, and the PDF's lines
 * and photo count, with and without a fix.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xunit;

namespace PritaRo.Tests
{
    public class AssetTrackingTests
    {
        /// <summary>Opens asset tracking from its menu row with a RideSafe recorder selected, at this GPS position (none: no fix); returns it and the alerts shown on opening.</summary>
        static (MobileAssetTracking page, List<string> alerts) OpenAt(string gps)
        {
            // The variable is cleared in the finally, even when an assert fails, so a later test
            // does not open with this position.
            Environment.SetEnvironmentVariable("PRITARO_GPS", gps);
            try
            {
                MobileAssetTracking page = null;
                // With no fix (gps null), ready holds once a "Too many retries" alert appears and
                // the map is not checked; with a fix, it needs an alert starting "alert: Note" and
                // at least one child in layoutMap.
                bool ready(List<string> alerts) => alerts.Any(a => a.StartsWith(gps == null ? "alert: Error While Getting Coordinates | Too many retries" : "alert: Note")) && (gps == null || Phone.OnMain(() => page.FindByName<Layout<View>>("layoutMap").Children.Count) > 0);
                // The page is assigned inside the lambda so that ready can read its map while the
                // alerts are gathered.
                var alerts = Phone.Alerts(() => page = (MobileAssetTracking)Phone.Open("Recorder;RideSafe XT Series;RideSafe XT;;", "Audit and Asset", "Mobile Asset Tracking"), ready);
                // ready is checked again on the returned list, so if Phone.Alerts stopped before
                // ready held, the test fails here with a clear message.
                Assert.True(ready(alerts), "the page did not get ready");
                return (page, alerts);
            }
            finally { Environment.SetEnvironmentVariable("PRITARO_GPS", null); }
        }

        /// <summary>Taps the scan button of the field while the scanner sees this text (null: the scan is cancelled), and waits for the field to take it.</summary>
        static void Scan(MobileAssetTracking page, string field, string seen)
        {
            Environment.SetEnvironmentVariable("PRITARO_SCAN_TEXT", seen);
            try
            {
                // OnMain returns a value, so actions with no result return a dummy 0.
                Phone.OnMain(() => { page.FindByName<Button>("Scan" + field + "Button").SendClicked(); return 0; });
                // Polls every 50 ms for up to 20 s until the entry equals the scanned text, or ""
                // when seen is null; Scan(page, "NVR", null) therefore waits for an empty
                // NVREntry.
                for (var end = DateTime.Now.AddSeconds(20); Phone.OnMain(() => page.FindByName<Entry>(field + "Entry").Text) != (seen ?? ""); Thread.Sleep(50))
                    Assert.True(DateTime.Now < end, "the scan did not fill " + field);
            }
            finally { Environment.SetEnvironmentVariable("PRITARO_SCAN_TEXT", null); }
        }

        /// <summary>
        /// Executes the first toolbar item's command and returns what Sent captured: the mail text
        /// and the attachment paths.
        /// </summary>
        static (string text, string[] attachments) Mail(MobileAssetTracking page) =>
            SecurityAuditTests.Sent(() => Phone.OnMain(() => { page.ToolbarItems[0].Command.Execute(null); return 0; }));

        [Fact]
        public void TheScannedSerialsPhotoAndPositionAreMailedAsAPdf()
        {
            var (page, _) = OpenAt("45.5017,-73.5673");
            var pin = Phone.OnMain(() => page.FindByName<Layout<View>>("layoutMap").Children.OfType<Map>().Single().Pins.Single());
            // The single pin must sit exactly at the position given in PRITARO_GPS.
            Assert.Equal((45.5017, -73.5673), (pin.Position.Latitude, pin.Position.Longitude));
            Scan(page, "NVR", "MN1234A566");
            Scan(page, "Caddy", "CD778899");
            Phone.OnMain(() =>
            {
                page.FindByName<Entry>("BusNumberEntry").Text = "Bus 42";
                page.FindByName<Entry>("TicketNumberEntry").Text = "T-100";
                page.FindByName<Entry>("SentByEntry").Text = "Ann";
                return 0;
            });
            Phone.Tap(page, "Notes");
            Phone.OnMain(() => page.FindByName<Editor>("NotesEditor").Text = "Caddy swapped");
            Phone.Tap(page, "OK");
            // Only Image2 is tapped, which is why the PDF is later expected to hold exactly one
            // photo.
            Phone.Tap(Phone.OnMain(() => page.FindByName<View>("Image2")));
            // The label reading "Tap to Edit Image" is taken as the sign that the photo has been
            // taken.
            for (var end = DateTime.Now.AddSeconds(20); Phone.OnMain(() => page.FindByName<Label>("Image2Label").Text) != "Tap to Edit Image"; Thread.Sleep(50))
                Assert.True(DateTime.Now < end, "no photo");

            var (mail, attachments) = Mail(page);
            Assert.Contains("android.intent.extra.SUBJECT: Mobile Asset Tracking - Bus #: Bus 42 - NVR Serial #: MN1234A566", mail);
            Assert.Contains("android.intent.extra.STREAM: content://com.zensalix.pritaro.fileprovider/files/guru_temp/file.pdf", mail);
            var pdf = Assert.Single(attachments);
            var text = AuditReportTests.PdfText(pdf);
            // Each expected line must be followed by "\n", so it has to end there; for example,
            // the position must be printed with six decimals, 45.5017 as 45.501700.
            foreach (var line in new[] { "NVR Serial #: MN1234A566", "Caddy Serial #: CD778899", "Bus #: Bus 42", "Ticket #: T-100", "Sent By: Ann", "Position: 45.501700, -73.567300", "Notes: Caddy swapped" })
                Assert.Contains(line + "\n", text);
            // Photos counts only images 1600 pixels wide, so other images in the PDF do not count.
            Assert.Equal(1, AuditReportJobTests.Photos(pdf));
        }

        [Fact]
        public void WithoutAFixTheUserIsToldAfterThreeTriesAndTheReportHasNoPosition()
        {
            var (page, alerts) = OpenAt(null);
            // Three "Please verify" alerts are expected before the "Too many retries" alert that
            // OpenAt waits for.
            Assert.Equal(3, alerts.Count(a => a.StartsWith("alert: Error While Getting Coordinates | Please verify location service status and retry")));
            Assert.Empty(Phone.OnMain(() => page.FindByName<Layout<View>>("layoutMap").Children));
            var (_, attachments) = Mail(page);
            // With no fix, the report still prints a position, as 0.000000, 0.000000.
            Assert.Contains("Position: 0.000000, 0.000000\n", AuditReportTests.PdfText(Assert.Single(attachments)));
        }

        [Fact]
        public void ACancelledScanClearsTheSerial()
        {
            var (page, _) = OpenAt("45.5017,-73.5673");
            Phone.OnMain(() => page.FindByName<Entry>("NVREntry").Text = "MN0000A000");
            // No assert of its own: Scan fails unless the prefilled MN0000A000 is cleared to ""
            // within 20 s.
            Scan(page, "NVR", null);
        }
    }
}
