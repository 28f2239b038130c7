using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Xamarin.Forms;
using Xunit;

namespace PritaRo.Tests
{
    public class WarrantyAndRmaTests
    {
        /// <summary>Opens the home menu row with this name and returns the page it opens.</summary>
        static T OpenRow<T>(string name) where T : Page
        {
            var home = Phone.Home();
            Phone.OnMain(() =>
            {
                var list = Phone.Find<ListView>(home, l => true);
                list.SelectedItem = ((IEnumerable<FunctionsList>)list.ItemsSource).First(f => f.Name == name);
                return 0;
            });
            return Phone.WaitFor<T>();
        }

        /// <summary>Acts, then waits until an alert is shown or the condition holds; returns the alerts.</summary>
        static List<string> Alerts(Action act, Func<bool> done)
        {
            var alerts = new List<string>();
            Action<string> record = line => { if (line.StartsWith("alert:")) lock (alerts) alerts.Add(line); };
            StandIn.Log.Printed += record;
            try
            {
                act();
                for (var end = DateTime.Now.AddSeconds(20); DateTime.Now < end && alerts.Count == 0 && !done(); Thread.Sleep(50)) { }
            }
            finally { StandIn.Log.Printed -= record; }
            return alerts;
        }

        [Fact]
        public void ATypedSerialGetsItsWarranty()
        {
            var page = OpenRow<WarrantyCheckPage>("Warranty Check");
            var description = Phone.OnMain(() => page.FindByName<Editor>("Description"));
            Assert.Empty(Alerts(() => { Phone.OnMain(() => page.FindByName<Entry>("SerialNumberEntry").Text = "MN1234A566"); Phone.Tap(page, "Check Warranty"); },
                () => Phone.OnMain(() => description.IsVisible)));
            var text = Phone.OnMain(() => description.Text);
            Assert.Contains("8516 R NVR 16 ch 4 TB", text);
            Assert.Contains("8516R-4TB", text);
            Assert.Contains("In Warranty", text);
        }
    
        [Theory]
        [InlineData("", "alert: Error | Please enter a correct serial number")]
        [InlineData("MN9999Z999", "alert: Error | Serial number not found")]
        public void AnEmptyOrUnknownSerialGetsTheAppsMessage(string serial, string message)
        {
            var page = OpenRow<WarrantyCheckPage>("Warranty Check");
            var alerts = Alerts(() => { Phone.OnMain(() => page.FindByName<Entry>("SerialNumberEntry").Text = serial); Phone.Tap(page, "Check Warranty"); }, () => false);
            Assert.StartsWith(message, Assert.Single(alerts));
            Assert.False(Phone.OnMain(() => page.FindByName<Editor>("Description").IsVisible));
        }
    
        [Fact]
        public void AnRmaNumberShowsItsShippingAndTrackOpensTheCarriersPage()
        {
            var page = OpenRow<RMAShippingStatus>("RMA Status");
            var description = Phone.OnMain(() => page.FindByName<Editor>("Description"));
            Assert.Empty(Alerts(() => { Phone.OnMain(() => page.FindByName<Entry>("RMAIDEntry").Text = "RMA104211"); Phone.Tap(page, "Get Status"); },
                () => Phone.OnMain(() => description.IsVisible)));
            var text = Phone.OnMain(() => description.Text);
            foreach (var part in new[] { "RMA104211", "794612345678", "MN4411B002", "2024" })
                Assert.Contains(part, text);
            Phone.OnMain(() => { ((IMenuItemController)page.ToolbarItems.Single(t => t.Text == "Track")).Activate(); return 0; });
            var web = Phone.WaitFor<GenericWebPage>();
            var browser = Phone.Find<WebView>(web, w => true);
            string url = null;
            for (var end = DateTime.Now.AddSeconds(20); DateTime.Now < end && url == null; Thread.Sleep(50))
                url = Phone.OnMain(() => (browser.Source as UrlWebViewSource)?.Url);
            Assert.Equal("https://www.fedex.com/apps/fedextrack/?action=track&cntry_code=ca_english&tracknumbers=794612345678", url);
        }
    }
}
