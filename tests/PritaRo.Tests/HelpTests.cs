/*
 * Tests of the troubleshooting menu's footer links. Footer restarts the app with a product string,
 * opens the Troubleshooting menu and taps a footer label. It then collects printed lines until the
 * expected address has loaded. The tests check the page title, or the order of loads and the
 * browser's visibility.
 */
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xunit;

namespace PritaRo.Tests
{
    public class HelpTests
    {
        /// <summary>Opens the troubleshooting menu for the product and taps its footer's label; returns the page, once it has loaded this address, and the lines printed meanwhile.</summary>
        static (GenericWebPage page, List<string> lines) Footer(string product, string label, string url)
        {
            var menu = Phone.Open(product, "Troubleshooting");
            GenericWebPage page = null;
            // Two lines must both be present: the hide of the loading popup and a "web: <url> -> "
            // load line. A load of any other address does not count.
            System.Func<List<string>, bool> loaded = l => l.Contains("loading hidden: Please wait...") && l.Any(x => x.StartsWith("web: " + url + " -> "));
            // Printed hooks the log before the tap runs, so lines printed during the tap are kept.
            // It then polls for up to 30 s.
            var lines = Phone.Printed(() => { Phone.Tap(Phone.Find<Label>(menu, l => l.Text == label)); page = Phone.WaitFor<GenericWebPage>(); }, loaded);
            // Printed also returns on timeout, so this assert fails with the collected lines as
            // its message.
            Assert.True(loaded(lines), string.Join("\n", lines));
            return (page, lines);
        }

        [Fact]
        public void HowToOpensTheArticlesOfTheTrainingSite()
        {
            Assert.Equal("How-To", Footer("Recorder;8000 Series;8516;;", "How-To", "https://training.vendor.example/howtoarticles").page.Title);
        }

        [Fact]
        public void TrainingVideosOpenThePageOfTheSelectedFamily()
        {
            Assert.Equal("Training Videos", Footer("Recorder;4000 Series;4016;;", "Videos", "https://training.vendor.example/enduser/recordingplatforms/4000series?fromGuru=true&gurutitle=4000%20C%20Series%20Hybri%20NVRs").page.Title);
        }

        [Fact]
        public void TheOnlineTrainingSiteIsLoggedOffBeforeItsPageIsShown()
        {
            const string course = "https://onlinetraining.vendor.example/courses/command-client";
            // The course address is appended as the product string's last field.
            var (page, lines) = Footer("Software;Command;Command Client;;" + course, "Videos", course);
            var loads = lines.FindAll(l => l.StartsWith("web: "));
            // Loads keep their print order: the logoff first, then the course.
            Assert.StartsWith("web: https://onlinetraining.vendor.example/Home/ctl/Logoff -> ", loads[0]);
            Assert.StartsWith("web: " + course + " -> ", loads[1]);
            // Polls every 50 ms for up to 10 s before the final check.
            for (var end = System.DateTime.Now.AddSeconds(10); !Phone.OnMain(() => page.browser.IsVisible) && System.DateTime.Now < end; System.Threading.Thread.Sleep(50)) { }
            Assert.True(Phone.OnMain(() => page.browser.IsVisible));
        }
    }
}
