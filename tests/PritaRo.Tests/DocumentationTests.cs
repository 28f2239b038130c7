using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using StandIn;
using Xamarin.Forms;
using Xunit;

namespace PritaRo.Tests
{
    /// <summary>Documentation of the selected product, from a menu page's footer (#11).</summary>
    public class DocumentationTests
    {
        /// <summary>A menu page of the 8516, picked by its typed serial, past the login through the slide-over menu.</summary>
        static MainBasePage MenuPageOf8516()
        {
            var home = Phone.Home();
            Phone.Tap(Phone.Find<CustomLabel>(home, l => l.GestureRecognizers.Count > 0));
            var selection = Phone.WaitFor<ProductSelectionPage>();
            Phone.OnMain(() => selection.FindByName<Entry>("SerialNumberEntry").Text = "MN1234A566");
            Phone.Tap(selection, "OK");
            home = Phone.WaitFor<MainHomePage>();
            Phone.OnMain(() =>
            {
                var list = Phone.Find<ListView>(home, l => true);
                list.SelectedItem = ((IEnumerable<FunctionsList>)list.ItemsSource).First(f => f.Name == "Troubleshooting");
                return 0;
            });
            return (MainBasePage)Phone.WaitFor(p => p is MainBasePage && p != home);
        }

        static void TapRow(Page page, string title) => Phone.OnMain(() =>
        {
            var list = Phone.Find<CustomListView>(page, l => true);
            var rows = ((IEnumerable<asset_item>)list.ItemsSource).ToList();
            list.NotifyRowTapped(rows.FindIndex(r => title == null || r.title == title), null);
            return 0;
        });

        static void LogIn()
        {
            Phone.OnMain(() => { DatabaseHandler.PartnersPortalCredentialsHandler.UpdateUserCredentials("installer@example.com", "Guru-1234", "installer@example.com"); JsonTokenHandler.ResetToken(); return 0; });
        }

        static void LogOut() => Phone.OnMain(() => { DatabaseHandler.PartnersPortalCredentialsHandler.DeleteUserCredentials(); JsonTokenHandler.ResetToken(); return 0; });

        [Fact]
        public void AManualOfTheProductOpensInAViewerAndClosesOnReturn()
        {
            LogIn();
            try
            {
                var menu = MenuPageOf8516();
                Phone.Tap(Phone.Find<Label>(menu, l => l.Text == "Documentation"));
                var folders = Phone.WaitFor<DocumentationTagPage>();
                for (var end = DateTime.Now.AddSeconds(20); DateTime.Now < end && Phone.OnMain(() => folders.FindByName<StackLayout>("ListLayout").Children.Count == 0); Thread.Sleep(50)) { }
                TapRow(folders, "Manuals");
                var manuals = Phone.WaitFor(p => p is DocumentationTagPage && p != folders);
                for (var end = DateTime.Now.AddSeconds(20); DateTime.Now < end && Phone.OnMain(() => manuals.FindByName<StackLayout>("ListLayout").Children.Count == 0); Thread.Sleep(50)) { }
                var sent = new List<string>();
                Action<string> record = line => { lock (sent) sent.Add(line); };
                Log.Printed += record;
                try
                {
                    Phone.OnMain(() => App.targetUri = null);
                    TapRow(manuals, null);
                    Phone.WaitFor<PDFPage>();
                    for (var end = DateTime.Now.AddSeconds(20); DateTime.Now < end && Phone.OnMain(() => App.targetUri) == null; Thread.Sleep(50)) { }
                }
                finally { Log.Printed -= record; }
                var pdf = System.IO.Directory.GetFiles(Phone.OnMain(() => Android.App.Application.Context.GetExternalFilesDir(null).AbsolutePath), "guru_downloaded.pdf", System.IO.SearchOption.AllDirectories).Single();
                Assert.StartsWith("%PDF", System.IO.File.ReadAllText(pdf));
                lock (sent) Assert.Contains(sent, l => l.Contains("pdf"));
                Phone.OnMain(() => { Launcher.Background(PritaRo.Droid.MainActivity.mainActivity); Launcher.Foreground(PritaRo.Droid.MainActivity.mainActivity); return 0; });
                Assert.Same(manuals, Phone.WaitFor(p => p == manuals));
            }
            finally { LogOut(); }
        }

        [Fact]
        public void WithoutALoginThePageOffersTheLoginFirst()
        {
            LogOut();
            var menu = MenuPageOf8516();
            var alerts = new List<string>();
            Action<string> record = line => { if (line.StartsWith("alert:")) lock (alerts) alerts.Add(line); };
            Log.Printed += record;
            try
            {
                Phone.Tap(Phone.Find<Label>(menu, l => l.Text == "Documentation"));
                Phone.WaitFor<PartnersPortalLoginPage>();
            }
            finally { Log.Printed -= record; }
            lock (alerts) Assert.StartsWith("alert: Missing Credentials", Assert.Single(alerts));
        }

        [Fact]
        public void TheDocumentationRowListsFoldersAndAFolderOpensItsChildren()
        {
            LogIn();
            try
            {
                Phone.OnMain(() => { DatabaseHandler.LastSelectedProductType.SetLastProductType("Recorder;8000 Series;8516;;"); return 0; });
                Phone.Restart();
                var home = Phone.Home();
                Phone.OnMain(() =>
                {
                    var list = Phone.Find<ListView>(home, l => true);
                    list.SelectedItem = ((IEnumerable<FunctionsList>)list.ItemsSource).First(f => f.Name == "Install and Upgrade");
                    return 0;
                });
                var menu = Phone.WaitFor(p => p is MainBasePage && p != home);
                Phone.OnMain(() =>
                {
                    var list = Phone.Find<ListView>(menu, l => true);
                    list.SelectedItem = ((IEnumerable<FunctionsList>)list.ItemsSource).First(f => f.Name == "Documentation");
                    return 0;
                });
                var folders = Phone.WaitFor<DocumentationPage>();
                Until(() => Phone.Find<CustomListView>(folders, l => true).ItemsSource?.Cast<object>().Any() == true);
                TapRow(folders, null);
                var children = Phone.WaitFor(p => p is DocumentationPage && p != folders);
                Until(() => Phone.Find<CustomListView>(children, l => true).ItemsSource?.Cast<object>().Any() == true);
            }
            finally { LogOut(); }
        }

        static void Until(Func<bool> done)
        {
            for (var end = DateTime.Now.AddSeconds(20); DateTime.Now < end; Thread.Sleep(50))
                try { if (Phone.OnMain(done)) return; } catch (InvalidOperationException) { }
            Assert.True(Phone.OnMain(done));
        }
    }
}
