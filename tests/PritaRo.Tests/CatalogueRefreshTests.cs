using System;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace PritaRo.Tests
{
    public class CatalogueRefreshTests
    {
        [Fact]
        public void ALoggedInHomePageSavesTheServersCatalogueWhichTheNextStartPrefersUntilItBreaks()
        {
            var home = Phone.Home();
            var saved = Path.Combine(Environment.GetEnvironmentVariable("PRITARO_DATA_DIR"), ".local", "share", "Products.json");
            // Adds an 8000 Series entry with model 8564 before the first 8000 Series entry, so the
            // saved catalogue can be told apart from the default one.
            var catalogue = Phone.Web.ProductFile.Replace("{\"TagSeries\":\"8000 Series\",", "{\"TagSeries\":\"8000 Series\",\"TagModel\":\"8564\",\"TagID\":\"e718f467-3028-e611-bdf8-061af56289a6\",\"AgileModelNumbers\":\"8564\"},\n{\"TagSeries\":\"8000 Series\",");
            var original = Phone.Web.ProductFile;
            Phone.Web.ProductFile = catalogue;
            try
            {
                Phone.StoreLogin();

                Phone.Tap(Phone.Find<CustomLabel>(home, l => l.GestureRecognizers.Count > 0));
                // Polls every 50 ms for up to 20 seconds until the file appears.
                for (var end = DateTime.Now.AddSeconds(20); DateTime.Now < end && !File.Exists(saved); Thread.Sleep(50)) { }
                Assert.Equal(catalogue, File.ReadAllText(saved));

                Phone.Restart();
                Phone.Home();
                Assert.Contains("8564", Phone.OnMain(() => App.RecorderFamilyMap["8000 Series"].Select(p => p.model).ToList()));

                // Invalid JSON makes the next start fall back, so 8564 must be gone.
                File.WriteAllText(saved, "{ broken");
                Phone.Restart();
                Phone.Home();
                Assert.Equal(new[] { "8516", "8532" }, Phone.OnMain(() => App.RecorderFamilyMap["8000 Series"].Select(p => p.model).ToArray()));
            }
            finally
            {
                // Restored even on failure so later tests see the default catalogue, no saved file
                // and no login.
                Phone.Web.ProductFile = original;
                File.Delete(saved);
                Phone.ForgetLogin();
            }
        }
    }
}
