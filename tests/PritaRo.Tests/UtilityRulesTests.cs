/*
 * Checks the app's static helpers directly, with no UI involved: e-mail and serial-number
 * validation, the "N/A" substitute for missing text, marker-based substring search, and JSON
 * deserialization that tolerates bad members.
 */
using Xunit;

namespace PritaRo.Tests
{
    public class UtilityRulesTests
    {
        [Theory]
        [InlineData("installer@example.com", true)]
        [InlineData("first.last-name@sub-domain.co.uk", true)]
        [InlineData("installer@example.info", true)]
        [InlineData("installer@example", false)]
        [InlineData("installer example@example.com", false)]
        public void EmailAddressRule(string address, bool valid)
        {
            Assert.Equal(valid, VerifyDataUtility.IsValidEmailId(address));
        }

        /// <summary>
        /// The only valid serial here is two capital letters, four digits, one capital letter and
        /// three digits. Each false case breaks one part of that: a lowercase prefix, a digit where
        /// the letter goes, one character too few, a letter inside the digit block, or null.
        /// </summary>
        [Theory]
        [InlineData("MN1234A567", true)]
        [InlineData("mn1234A567", false)]
        [InlineData("MN12345567", false)]
        [InlineData("MN1234A56", false)]
        [InlineData("MN12B4A567", false)]
        [InlineData(null, false)]
        public void SerialNumberRule(string serial, bool valid)
        {
            Assert.Equal(valid, VerifyDataUtility.VerifySerial(serial));
        }

        [Fact]
        public void NotAvailableStandsForMissingText()
        {
            Assert.Equal("N/A", VerifyDataUtility.ReturnNAifNullOrEmpty(""));
            Assert.Equal("N/A", VerifyDataUtility.ReturnNAifNullOrEmpty(null));
            Assert.Equal("8000", VerifyDataUtility.ReturnNAifNullOrEmpty("8000"));
        }

        [Fact]
        public void FindBetweenReturnsTheTextBetweenMarkersAndWhereItStarts()
        {
            Assert.Equal("5.2.1", TextUtilities.FindBetween("ver <v>5.2.1</v> ok", "<v>", "</v>", out int pos));
            // The 7 is the index where the inner text starts. "ver " takes indexes 0–3 and "<v>"
            // takes 4–6, so "5.2.1" begins at 7.
            Assert.Equal(7, pos);
            // When the markers are missing, the result is an empty string and the position is 0,
            // not an exception.
            Assert.Equal("", TextUtilities.FindBetween("no marker here", "<v>", "</v>", out pos));
            Assert.Equal(0, pos);
        }

        class Reading { public int Port { get; set; } public string Name { get; set; } }

        [Fact]
        public void SafeJsonSkipsBadMembersInsteadOfThrowing()
        {
            var reading = JsonUtilities.DeserializeSafe<Reading>("{\"Port\":\"not a number\",\"Name\":\"NVR\"}");
            // Port receives a string that is not a number, so it keeps its default of 0. Name is
            // still read, which shows that one bad member does not stop the rest.
            Assert.Equal(0, reading.Port);
            Assert.Equal("NVR", reading.Name);
        }
    }
}
