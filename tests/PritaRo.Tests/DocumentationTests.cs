/*
 * Covers the documentation pages reached through the "Documentation" label on a menu page.
 * MenuPageOf8516 selects the 8516 by typing its serial on the product selection page and opens its
 * Troubleshooting menu. TapRow raises a row tap through the list itself, and Until polls a
 * condition on the main thread. Tests that need the portal store a login and forget it in finally;
 * without one, the page sends the user to the login page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using StandIn;
using Xamarin.Forms;
using Xunit;

namespace PritaRo.Tests
{
    /// <summary>Documentation of the selected product, from a menu page's footer.</summary>
    public class DocumentationTests
    {
        /// <summary>A menu page of the 8516, picked by its typed serial, past the login through the slide-over menu.</summary>
        static MainBasePage MenuPageOf8516()
        {
            var home = Phone.Home();
            // The home page's only tappable label opens the product selection.
            Phone.Tap(Phone.Find<CustomLabel>(home, l => l.GestureRecognizers.Count > 0));
            var selection = Phone.WaitFor<ProductSelectionPage>();
            Phone.OnMain(() => selection.FindByName<Entry>("SerialNumberEntry").Text = "MN1234A566");
            Phone.Tap(selection, "OK");
            home = Phone.WaitFor<MainHomePage>();
            Phone.SelectRow(home, "Troubleshooting");
            return (MainBasePage)Phone.WaitFor(p => p is MainBasePage && p != home);
        }

        /// <summary>
        /// A null title taps the first row.
        /// </summary>
        static void TapRow(Page page, string title) => Phone.OnMain(() =>
        {
            var list = Phone.Find<CustomListView>(page, l => true);
            var rows = ((IEnumerable<asset_item>)list.ItemsSource).ToList();
            list.NotifyRowTapped(rows.FindIndex(r => title == null || r.title == title), null);
            return 0;
        });

        [Fact]
        public void AManualOfTheProductOpensInAViewerAndClosesOnReturn()
        {
            Phone.StoreLogin();
            try
            {
                var menu = MenuPageOf8516();
                Phone.Tap(Phone.Find<Label>(menu, l => l.Text == "Documentation"));
                var folders = Phone.WaitFor<DocumentationTagPage>();
                // Polls up to 20 seconds until the folder list has loaded its rows.
                for (var end = DateTime.Now.AddSeconds(20); DateTime.Now < end && Phone.OnMain(() => folders.FindByName<StackLayout>("ListLayout").Children.Count == 0); Thread.Sleep(50)) { }
                TapRow(folders, "Manuals");
                var manuals = Phone.WaitFor(p => p is DocumentationTagPage && p != folders);
                for (var end = DateTime.Now.AddSeconds(20); DateTime.Now < end && Phone.OnMain(() => manuals.FindByName<StackLayout>("ListLayout").Children.Count == 0); Thread.Sleep(50)) { }
                // Cleared so that the wait below ends only when the app sets a new target.
                Phone.OnMain(() => App.targetUri = null);
                // Collects printed lines until App.targetUri is set after the manual row opens the
                // PDF page.
                var sent = Phone.Printed(() => { TapRow(manuals, null); Phone.WaitFor<PDFPage>(); }, _ => Phone.OnMain(() => App.targetUri) != null);
                // Exactly one downloaded PDF must exist anywhere under the external files folder.
                var pdf = System.IO.Directory.GetFiles(Phone.OnMain(() => Android.App.Application.Context.GetExternalFilesDir(null).AbsolutePath), "guru_downloaded.pdf", System.IO.SearchOption.AllDirectories).Single();
                Assert.StartsWith("%PDF", System.IO.File.ReadAllText(pdf));
                Assert.Contains(sent, l => l.Contains("pdf"));
                // Sending the activity to the background and back must leave the manuals page
                // current, with the viewer gone.
                Phone.OnMain(() => { Launcher.Background(PritaRo.Droid.MainActivity.mainActivity); Launcher.Foreground(PritaRo.Droid.MainActivity.mainActivity); return 0; });
                Assert.Same(manuals, Phone.WaitFor(p => p == manuals));
            }
            finally { Phone.ForgetLogin(); }
        }

        [Fact]
        public void WithoutALoginThePageOffersTheLoginFirst()
        {
            Phone.ForgetLogin();
            var menu = MenuPageOf8516();
            // Exactly one alert, Missing Credentials, is shown, followed by the login page.
            Assert.StartsWith("alert: Missing Credentials", Assert.Single(Phone.Alerts(() => { Phone.Tap(Phone.Find<Label>(menu, l => l.Text == "Documentation")); Phone.WaitFor<PartnersPortalLoginPage>(); })));
        }

        [Fact]
        public void TheDocumentationRowListsFoldersAndAFolderOpensItsChildren()
        {
            Phone.StoreLogin();
            try
            {
                var folders = (DocumentationPage)Phone.Open("Recorder;8000 Series;8516;;", "Install and Upgrade", "Documentation");
                // A null ItemsSource counts as not loaded yet.
                Until(() => Phone.Find<CustomListView>(folders, l => true).ItemsSource?.Cast<object>().Any() == true);
                TapRow(folders, null);
                var children = Phone.WaitFor(p => p is DocumentationPage && p != folders);
                Until(() => Phone.Find<CustomListView>(children, l => true).ItemsSource?.Cast<object>().Any() == true);
            }
            finally { Phone.ForgetLogin(); }
        }

        /// <summary>
        /// Polls every 50 ms for up to 20 seconds, treating InvalidOperationException as not done
        /// yet. The last check runs outside the try, so a timeout fails as an assertion or with the
        /// exception itself.
        /// </summary>
        static void Until(Func<bool> done)
        {
            for (var end = DateTime.Now.AddSeconds(20); DateTime.Now < end; Thread.Sleep(50))
                try { if (Phone.OnMain(done)) return; } catch (InvalidOperationException) { }
            Assert.True(Phone.OnMain(done));
        }
    }
}
