using Xamarin.Forms;
using Xunit;

namespace PritaRo.Tests
{
    public class HelpTests
    {
        /// <summary>Opens the troubleshooting menu for the product and taps its footer's label.</summary>
        static GenericWebPage Footer(string product, string label, Printed printed)
        {
            var menu = Phone.Open(product, "Troubleshooting");
            Phone.Tap(Phone.Find<Label>(menu, l => l.Text == label));
            var page = Phone.WaitFor<GenericWebPage>();
            printed.WaitFor("loading hidden: Please wait...");
            return page;
        }

        [Fact]
        public void HowToOpensTheArticlesOfTheTrainingSite()
        {
            using var printed = new Printed();
            Assert.Equal("How-To", Footer("Recorder;8000 Series;8516;;", "How-To", printed).Title);
            printed.WaitFor("web: https://training.vendor.example/howtoarticles -> ");
        }

        [Fact]
        public void TrainingVideosOpenThePageOfTheSelectedFamily()
        {
            using var printed = new Printed();
            Assert.Equal("Training Videos", Footer("Recorder;4000 Series;4016;;", "Videos", printed).Title);
            printed.WaitFor("web: https://training.vendor.example/enduser/recordingplatforms/4000series?fromGuru=true&gurutitle=4000%20C%20Series%20Hybri%20NVRs -> ");
        }

        [Fact]
        public void TheOnlineTrainingSiteIsLoggedOffBeforeItsPageIsShown()
        {
            const string course = "https://onlinetraining.vendor.example/courses/command-client";
            using var printed = new Printed();
            var page = Footer("Software;Command;Command Client;;" + course, "Videos", printed);
            printed.WaitFor("web: " + course + " -> ");
            var loads = printed.Lines.FindAll(l => l.StartsWith("web: "));
            Assert.StartsWith("web: https://onlinetraining.vendor.example/Home/ctl/Logoff -> ", loads[0]);
            Assert.StartsWith("web: " + course + " -> ", loads[1]);
            for (var end = System.DateTime.Now.AddSeconds(10); !Phone.OnMain(() => page.browser.IsVisible) && System.DateTime.Now < end; System.Threading.Thread.Sleep(50)) { }
            Assert.True(Phone.OnMain(() => page.browser.IsVisible));
        }
    }
}
