/*
 * Checks that a serial number, typed into or scanned by the product selection page, picks its
 * product family and model, and that an empty or unknown serial gets an alert instead. OnSelection
 * opens the page through the home page's tappable product label and collects alerts while the
 * action runs. Type fills the serial entry and taps OK. The scan case feeds its text through the
 * PRITARO_SCAN_TEXT environment variable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xunit;

namespace PritaRo.Tests
{
    public class ProductBySerialTests
    {
        /// <summary>Opens product selection from the home page's product label and returns the alerts shown while acting.</summary>
        static List<string> OnSelection(Action<ProductSelectionPage> act)
        {
            var home = Phone.Home();
            Phone.Tap(Phone.Find<CustomLabel>(home, l => l.GestureRecognizers.Count > 0));
            var page = Phone.WaitFor<ProductSelectionPage>();
            // Collection stops at the first alert or as soon as the headless platform's current
            // page is no longer this selection page, so an accepted serial returns an empty list
            // without waiting for an alert.
            return Phone.Alerts(() => act(page), a => a.Count > 0 || Phone.OnMain(() => StandIn.HeadlessPlatform.CurrentPage) != page);
        }

        static void Type(ProductSelectionPage page, string serial)
        {
            Phone.OnMain(() => page.FindByName<Entry>("SerialNumberEntry").Text = serial);
            Phone.Tap(page, "OK");
        }

        [Fact]
        public void ATypedSerialSelectsItsProduct()
        {
            // An empty alert list means the serial was accepted and the app went back home.
            Assert.Empty(OnSelection(page => Type(page, "MN1234A566")));
            var home = Phone.WaitFor<MainHomePage>();
            Assert.Equal(("8000 Series", "8516"), Phone.OnMain(() => (App.SelectedProductType.family, App.SelectedProductType.model)));
            Assert.NotNull(Phone.Find<CustomLabel>(home, l => l.Text == "8516"));
        }

        [Fact]
        public void AScannedSerialSelectsItsProduct()
        {
            // The variable is process-wide, so it is cleared in finally; otherwise a failed
            // assertion would leak the scanned text into later tests.
            Environment.SetEnvironmentVariable("PRITARO_SCAN_TEXT", "EL0016E001");
            try
            {
                Assert.Empty(OnSelection(page => Phone.Tap(page, "Scan")));
            }
            finally
            {
                Environment.SetEnvironmentVariable("PRITARO_SCAN_TEXT", null);
            }
            Phone.WaitFor<MainHomePage>();
            Assert.Equal(("EL Series", "EL16"), Phone.OnMain(() => (App.SelectedProductType.family, App.SelectedProductType.model)));
        }

        [Theory]
        [InlineData("", "alert: Serial Number Error")]
        [InlineData("MN9999Z999", "alert: Serial Number Not Found")]
        public void AnEmptyOrUnknownSerialGetsTheAppsMessage(string serial, string message)
        {
            Assert.StartsWith(message, Assert.Single(OnSelection(page => Type(page, serial))));
            // After an error alert, the app is still on the selection page.
            Assert.IsType<ProductSelectionPage>(Phone.OnMain(() => StandIn.HeadlessPlatform.CurrentPage));
        }
    }
}
