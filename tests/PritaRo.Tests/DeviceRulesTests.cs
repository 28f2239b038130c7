/*
 * Table checks of DeviceUtility's recorder rules and ImagesUtility's image name rule.
 */
using Xunit;

namespace PritaRo.Tests
{
    public class DeviceRulesTests
    {
        [Theory]
        [InlineData("x-series", true)]
        [InlineData("X-Series IPX", true)]
        [InlineData("el series", true)]
        [InlineData("ridesafe xt", true)]
        [InlineData("8000 Series", false)]
        [InlineData("4000", false)]
        [InlineData(null, false)]
        public void RmpRecordersAreTheXElAndRideSafeXtFamilies(string series, bool rmp)
        {
            // The X, EL and RideSafe XT cases pass in any letter case and with trailing words such
            // as " IPX"; null gives false instead of throwing.
            Assert.Equal(rmp, DeviceUtility.IsRMPRecorder(series));
        }

        [Theory]
        [InlineData(257, true)]
        [InlineData(32768, true)]
        [InlineData(32769, true)]
        [InlineData(32771, true)]
        [InlineData(32770, false)]
        [InlineData(-1, false)]
        public void OnlyTheFourRecorderFamilyCodesAreKnown(int code, bool known)
        {
            // Code 32770 lies among known codes but is not one of them, and -1 is rejected.
            Assert.Equal(known, DeviceUtility.KnownRecorderType(code));
        }

        [Fact]
        public void ImageNamesWithoutExtensionArePng()
        {
            // ".png" is added only to a name without an extension.
            Assert.Equal("home.png", ImagesUtility.GetImageFullPath("home"));
            Assert.Equal("wifi_power_button.png", ImagesUtility.GetImageFullPath("wifi_power_button.png"));
        }
    }
}
