/*
 * Checks that the product maps come from the product file, that each home menu row opens a menu
 * page with a non-empty list, and that the Audit and Asset row is hidden for the 4000 Series. The
 * last selected product is stored before Phone.Restart, so the restarted app builds its home page
 * for that product.
 */
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xunit;

namespace PritaRo.Tests
{
    public class DataRulesTests
    {
        [Fact]
        public void TheProductMapsAreBuiltFromTheProductFile()
        {
            Phone.Home();
            Assert.Equal(new[] { "8516", "8532" }, Phone.OnMain(() => App.RecorderFamilyMap["8000 Series"].Select(p => p.model).ToArray()));
            Assert.Equal("X-Series", Phone.OnMain(() => App.ProductRecorderMap["X1216R"].family));
            Assert.Contains("Dome Cameras", Phone.OnMain(() => App.CameraFamilyMap.Keys.ToList()));
            // The Command family holds exactly two software entries.
            Assert.Equal(2, Phone.OnMain(() => App.SoftwareFamilyMap["Command"].Count));
        }

        [Fact]
        public void EveryHomeMenuOpensItsMenuFromItsFile()
        {
            // OnMain takes a function, hence the dummy return value.
            Phone.OnMain(() => { DatabaseHandler.LastSelectedProductType.SetLastProductType("Recorder;8000 Series;8516;;"); return 0; });
            Phone.Restart();
            foreach (var name in new[] { "Troubleshooting", "Install and Upgrade", "Audit and Asset", "System Planning" })
            {
                var home = Phone.Home();
                Phone.SelectRow(home, name);
                // The menu is the first MainBasePage other than the home page.
                var menu = Phone.WaitFor(p => p is MainBasePage && p != home);
                // Each menu's list must have at least one FunctionsList item.
                Assert.NotEmpty(Phone.OnMain(() => (IEnumerable<FunctionsList>)Phone.Find<ListView>(menu, l => true).ItemsSource));
            }
        }

        [Theory]
        [InlineData("Recorder;4000 Series;4016;;", false)]
        [InlineData("Recorder;8000 Series;8516;;", true)]
        public void TheAuditRowIsHiddenForTheFamilyItExcludes(string product, bool shown)
        {
            Phone.OnMain(() => { DatabaseHandler.LastSelectedProductType.SetLastProductType(product); return 0; });
            Phone.Restart();
            var home = Phone.Home();
            var names = Phone.MenuNames(home);
            // The 4000 Series hides the Audit row, while Troubleshooting stays for both families.
            Assert.Equal(shown, names.Contains("Audit and Asset"));
            Assert.Contains("Troubleshooting", names);
        }
    }
}
