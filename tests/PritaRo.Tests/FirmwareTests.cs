using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using PritaRo.FirmwareUpgrade;
using Xamarin.Forms;
using Xunit;

namespace PritaRo.Tests
{
    public class FirmwareTests
    {
        const string Product = "Recorder;8000 Series;8516;;";

        static string Folder => Phone.OnMain(() => Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData));

        static List<string> ListLines() => File.Exists(Path.Combine(Folder, "firmwares_list.txt")) ? File.ReadAllLines(Path.Combine(Folder, "firmwares_list.txt")).ToList() : new List<string>();

        /// <summary>Acts, then waits until the condition holds (or 20 s); returns the lines printed meanwhile.</summary>
        static List<string> Printed(Action act, Func<bool> done)
        {
            var lines = new List<string>();
            Action<string> record = line => { lock (lines) lines.Add(line); };
            StandIn.Log.Printed += record;
            try
            {
                act();
                for (var end = DateTime.Now.AddSeconds(20); DateTime.Now < end && !done(); Thread.Sleep(50)) { }
                Thread.Sleep(200);
            }
            finally { StandIn.Log.Printed -= record; }
            lock (lines)
                return lines.ToList();
        }

        static ListView List(Page page)
        {
            ListView list = null;
            for (var end = DateTime.Now.AddSeconds(20); DateTime.Now < end && list == null; Thread.Sleep(50))
                list = Phone.OnMain(() => page.FindByName<StackLayout>("ListLayout").Children.OfType<ListView>().FirstOrDefault());
            return list ?? throw new TimeoutException("no list on " + page.GetType().Name);
        }

        static List<string> Titles(ListView list) => Phone.OnMain(() => list.ItemsSource.Cast<item_for_ui_list>().Select(i => i.title).ToList());

        static void Select(ListView list, string title) => Phone.OnMain(() => list.SelectedItem = list.ItemsSource.Cast<item_for_ui_list>().First(i => i.title == title));

        static bool Enabled(Page page, string button) => Phone.OnMain(() => page.FindByName<Button>(button).IsEnabled);

        /// <summary>Opens the software upgrades from the product's menu, the phone on the office Wi-Fi and logged in to the portal.</summary>
        static FirmwareFilesListPage OpenList(string product = Product)
        {
            Phone.StoreLogin();
            Environment.SetEnvironmentVariable("PRITARO_WIFI_SSID", "Office");
            return (FirmwareFilesListPage)Phone.Open(product, "Install and Upgrade", "Firmware Upgrade");
        }

        /// <summary>Downloads this upgrade through the list page, then joins the recorder's Wi-Fi again.</summary>
        static void Download(string title, string product = Product)
        {
            try
            {
                var page = OpenList(product);
                var list = List(page);
                Select(list, title);
                Phone.Tap(page, "Download");
                for (var end = DateTime.Now.AddSeconds(20); DateTime.Now < end && !Enabled(page, "UpgradeButton"); Thread.Sleep(50)) { }
                Assert.Contains(ListLines(), l => l.Contains("&" + title + "&"));
            }
            finally
            {
                Environment.SetEnvironmentVariable("PRITARO_WIFI_SSID", "MN66");
                Phone.ForgetLogin();
            }
        }

        /// <summary>Opens the downloaded upgrades from the product's menu.</summary>
        static DownloadedFirmwareUpgradeFiles OpenDownloaded() => (DownloadedFirmwareUpgradeFiles)Phone.Open(Product, "Install and Upgrade", "Downloaded Firmware");

        /// <summary>Opens the upgrade of this downloaded file, and gives the recorder's admin password when asked.</summary>
        static FirmwareUpgradePage OpenUpgrade(string title, string password = "Str0ng-pass")
        {
            Phone.OnMain(() => App.provisioningPass = "");
            var downloaded = OpenDownloaded();
            Select(List(downloaded), title);
            Phone.Tap(downloaded, "Upgrade");
            var page = Phone.WaitFor<FirmwareUpgradePage>();
            for (var end = DateTime.Now.AddSeconds(20); DateTime.Now < end && !Phone.OnMain(() => page.FindByName<View>("PopupLayout").IsVisible); Thread.Sleep(50)) { }
            Phone.OnMain(() => page.FindByName<Entry>("PasswordEntry").Text = password);
            Phone.Tap(page, "OK");
            return page;
        }

        [Fact]
        public void TheFamilysUpgradesAreListedAndOneIsDownloadedThenUpgraded()
        {
            Phone.Recorder.ToString();
            try
            {
                var page = OpenList();
                var list = List(page);
                Assert.Equal(new[] { "8000 Series 5.7.10.0", "8000 Series 5.7.12.0" }, Titles(list).OrderBy(t => t));
                Select(list, "8000 Series 5.7.12.0");
                Assert.True(Enabled(page, "DownloadButton"));
                Phone.Tap(page, "Download");
                for (var end = DateTime.Now.AddSeconds(20); DateTime.Now < end && !Enabled(page, "UpgradeButton"); Thread.Sleep(50)) { }
                Assert.False(Enabled(page, "DownloadButton"));
                Assert.StartsWith("PRITARO-UPG 8000 Series 5.7.12.0", File.ReadAllText(Path.Combine(Folder, "5.7.12.0_8000.upg")));
                Assert.Contains("5.7.12.0_8000.upg&8000 Series 5.7.12.0&8000 Series", ListLines());
                Environment.SetEnvironmentVariable("PRITARO_WIFI_SSID", "MN66");
                Phone.Tap(page, "Upgrade");
                var upgrade = Phone.WaitFor<FirmwareUpgradePage>();
                for (var end = DateTime.Now.AddSeconds(20); DateTime.Now < end && !Phone.OnMain(() => upgrade.FindByName<View>("PopupLayout").IsVisible); Thread.Sleep(50)) { }
                Assert.True(Phone.OnMain(() => upgrade.FindByName<View>("PopupLayout").IsVisible));
            }
            finally
            {
                Environment.SetEnvironmentVariable("PRITARO_WIFI_SSID", "MN66");
                Phone.ForgetLogin();
            }
        }
    }
}
