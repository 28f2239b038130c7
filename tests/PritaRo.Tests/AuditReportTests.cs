/*
 * Builds an audit report object, renders it to a PDF on the main thread and then reads the PDF's
 * text back to check that the given values were written. PdfText first collects a
 * glyph-code-to-character table from each page's fonts. It then decodes every hex string that the
 * page contents show with Tj, so the assertions can search plain text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using PdfSharpCore.Pdf;
using PdfSharpCore.Pdf.Advanced;
using PdfSharpCore.Pdf.IO;
using PritaRo.SourceCode.AuditReport;
using Xunit;

namespace PritaRo.Tests
{
    public class AuditReportTests
    {
        [Fact]
        public void TheAuditPdfHoldsTheDataItWasGiven()
        {
            var report = new AuditUtilities.ForPdfDocument();
            report.deviceInfo.serial = "MN1234A567";
            report.forWarnings.diskWarning = "Disk 2 is missing";
            report.locationInfo = new AuditUtilities.ForLocation { location = "Depot 7", notes = "Camera 3 reframed" };
            // CreateReport runs through Phone.OnMain, and its two out values (file path and byte
            // size) are returned from the lambda as a tuple.
            var (path, size) = Phone.OnMain(() =>
            {
                AuditUtilities.CreateReport(report, null, out string p, out int s, "installer@example.com", "8000 Series", true, false);
                return (p, s);
            });

            // The reported size must equal the length of the file on disk.
            Assert.Equal(new FileInfo(path).Length, size);
            var text = PdfText(path);
            Assert.Contains("Serial Number: MN1234A567", text);
            Assert.Contains("Disk 2 is missing", text);
            Assert.Contains("Camera 3 reframed", text);
            Assert.Contains("Recorder Series: 8000 Series", text);
        }

        /// <summary>The text of a PDF's pages: glyph codes read back to characters through each font's ToUnicode map.</summary>
        internal static string PdfText(string path)
        {
            var document = PdfReader.Open(path, PdfDocumentOpenMode.Import);
            // One table serves all pages and fonts, keyed by four uppercase hex digits, so a later
            // font's entry for the same code replaces an earlier one.
            var glyphs = new Dictionary<string, char>();
            var text = new StringBuilder();
            foreach (PdfPage page in document.Pages)
            {
                foreach (var font in page.Resources.Elements.GetDictionary("/Font").Elements.Values.OfType<PdfReference>())
                {
                    // Latin1 keeps each byte of the stream as one char, so the regex sees the CMap
                    // text unchanged.
                    var map = Encoding.Latin1.GetString(((PdfDictionary)font.Value).Elements.GetDictionary("/ToUnicode").Stream.UnfilteredValue);
                    // Reads bfrange entries of start, end and first Unicode value:
                    // <0003><0005><0041> maps 0003 to 'A', 0004 to 'B' and 0005 to 'C'. Only
                    // four-digit uppercase triples match, so two-part bfchar entries are not read.
                    foreach (Match m in Regex.Matches(map, "<([0-9A-F]{4})><([0-9A-F]{4})><([0-9A-F]{4})>"))
                        for (int g = Convert.ToInt32(m.Groups[1].Value, 16); g <= Convert.ToInt32(m.Groups[2].Value, 16); g++)
                            glyphs[g.ToString("X4")] = (char)(Convert.ToInt32(m.Groups[3].Value, 16) + g - Convert.ToInt32(m.Groups[1].Value, 16));
                }
                foreach (var content in page.Contents.Elements.OfType<PdfReference>())
                    foreach (Match m in Regex.Matches(Encoding.Latin1.GetString(((PdfDictionary)content.Value).Stream.UnfilteredValue), "<([0-9A-F\\s]+)> Tj"))
                    {
                        // Whitespace inside the hex string is dropped so codes split across lines
                        // rejoin, and every four digits form one glyph code.
                        var hex = Regex.Replace(m.Groups[1].Value, "\\s", "");
                        for (int i = 0; i + 4 <= hex.Length; i += 4)
                            text.Append(glyphs.TryGetValue(hex.Substring(i, 4), out var c) ? c : '?');
                        // Each Tj string ends its own line, so an expected phrase must lie within
                        // a single shown string.
                        text.Append('\n');
                    }
            }
            return text.ToString();
        }
    }
}
