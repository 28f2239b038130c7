using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using PritaRo.FirmwareUpgrade;
using StandIn;
using Xamarin.Forms;
using Xunit;

namespace PritaRo.Tests
{
    public class FirmwareTests : IDisposable
    {
        /// <summary>The phone back on the recorder's Wi-Fi, with no portal login and no recorder password kept.</summary>
        public void Dispose()
        {
            Environment.SetEnvironmentVariable("PRITARO_WIFI_SSID", "MN66");
            Phone.ForgetLogin();
            Phone.OnMain(() => App.provisioningPass = "");
        }

        /// <summary>
        /// Product type in the app's form: kind, series and model, with two empty fields.
        /// </summary>
        const string Product = "Recorder;8000 Series;8516;;";

        /// <summary>
        /// Read on the main thread like every other app access here.
        /// </summary>
        static string Folder => Phone.OnMain(() => Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData));

        /// <summary>
        /// A missing list file counts as an empty list.
        /// </summary>
        static List<string> ListLines() => File.Exists(Path.Combine(Folder, "firmwares_list.txt")) ? File.ReadAllLines(Path.Combine(Folder, "firmwares_list.txt")).ToList() : new List<string>();

        /// <summary>
        /// Polls up to 20 seconds for a ListView inside ListLayout and throws a TimeoutException
        /// naming the page if none appears.
        /// </summary>
        static ListView List(Page page)
        {
            ListView list = null;
            for (var end = DateTime.Now.AddSeconds(20); DateTime.Now < end && list == null; Thread.Sleep(50))
                list = Phone.OnMain(() => page.FindByName<StackLayout>("ListLayout").Children.OfType<ListView>().FirstOrDefault());
            return list ?? throw new TimeoutException("no list on " + page.GetType().Name);
        }

        static List<string> Titles(ListView list) => Phone.OnMain(() => list.ItemsSource.Cast<item_for_ui_list>().Select(i => i.title).ToList());

        /// <summary>
        /// First throws if no row has this title.
        /// </summary>
        static void Select(ListView list, string title) => Phone.OnMain(() => list.SelectedItem = list.ItemsSource.Cast<item_for_ui_list>().First(i => i.title == title));

        static bool Enabled(Page page, string button) => Phone.OnMain(() => page.FindByName<Button>(button).IsEnabled);

        /// <summary>Opens the software upgrades from the product's menu, the phone on the office Wi-Fi and logged in to the portal.</summary>
        static FirmwareFilesListPage OpenList()
        {
            Phone.StoreLogin();
            // The list is not available on the recorder's Wi-Fi, as
            // OnTheRecordersWifiTheListIsLeft shows, so the phone is put on Office.
            Environment.SetEnvironmentVariable("PRITARO_WIFI_SSID", "Office");
            return (FirmwareFilesListPage)Phone.Open(Product, "Install and Upgrade", "Firmware Upgrade");
        }

        /// <summary>Downloads this upgrade through the list page, then joins the recorder's Wi-Fi again.</summary>
        static void Download(string title)
        {
            if (ListLines().Any(l => l.Contains("&" + title + "&") && File.Exists(Path.Combine(Folder, l.Split('&')[0]))))
                return;
            try
            {
                var page = OpenList();
                var list = List(page);
                Select(list, title);
                Phone.Tap(page, "Download");
                // The Upgrade button becomes enabled when the download has finished.
                for (var end = DateTime.Now.AddSeconds(20); DateTime.Now < end && !Enabled(page, "UpgradeButton"); Thread.Sleep(50)) { }
                Assert.Contains(ListLines(), l => l.Contains("&" + title + "&"));
            }
            finally
            {
                // Back on MN66 and logged out whether or not the download worked.
                Environment.SetEnvironmentVariable("PRITARO_WIFI_SSID", "MN66");
                Phone.ForgetLogin();
            }
        }

        /// <summary>Opens the downloaded upgrades from the product's menu.</summary>
        static DownloadedFirmwareUpgradeFiles OpenDownloaded() => (DownloadedFirmwareUpgradeFiles)Phone.Open(Product, "Install and Upgrade", "Downloaded Firmware");

        /// <summary>Opens the upgrade of this downloaded file, and gives the recorder's admin password when asked.</summary>
        static FirmwareUpgradePage OpenUpgrade(string title, string password = "Str0ng-pass")
        {
            // Clearing the stored password makes the upgrade page ask for it.
            Phone.OnMain(() => App.provisioningPass = "");
            var downloaded = OpenDownloaded();
            Select(List(downloaded), title);
            Phone.Tap(downloaded, "Upgrade");
            var page = Phone.WaitFor<FirmwareUpgradePage>();
            // Waits for the password popup before typing into it.
            for (var end = DateTime.Now.AddSeconds(20); DateTime.Now < end && !Phone.OnMain(() => page.FindByName<View>("PopupLayout").IsVisible); Thread.Sleep(50)) { }
            Phone.OnMain(() => page.FindByName<Entry>("PasswordEntry").Text = password);
            Phone.Tap(page, "OK");
            return page;
        }

        [Fact]
        public void TheFamilysUpgradesAreListedAndOneIsDownloadedThenUpgraded()
        {
            _ = Phone.Recorder;
            // Nothing downloaded yet.
            foreach (var file in Directory.GetFiles(Folder, "*.upg").Append(Path.Combine(Folder, "firmwares_list.txt")))
                File.Delete(file);
            Phone.OnMain(() => App.provisioningPass = "");
            var page = OpenList();
            var list = List(page);
            // Sorted first, so the order the page shows does not matter.
            Assert.Equal(new[] { "8000 Series 5.7.10.0", "8000 Series 5.7.12.0" }, Titles(list).OrderBy(t => t));
            Select(list, "8000 Series 5.7.12.0");
            Assert.True(Enabled(page, "DownloadButton"));
            Phone.Tap(page, "Download");
            for (var end = DateTime.Now.AddSeconds(20); DateTime.Now < end && !Enabled(page, "UpgradeButton"); Thread.Sleep(50)) { }
            Assert.False(Enabled(page, "DownloadButton"));
            Assert.StartsWith("PRITARO-UPG 8000 Series 5.7.12.0", File.ReadAllText(Path.Combine(Folder, "5.7.12.0_8000.upg")));
            Assert.Contains("5.7.12.0_8000.upg&8000 Series 5.7.12.0&8000 Series", ListLines());
            // The upgrade itself needs the recorder's Wi-Fi.
            Environment.SetEnvironmentVariable("PRITARO_WIFI_SSID", "MN66");
            Phone.Tap(page, "Upgrade");
            var upgrade = Phone.WaitFor<FirmwareUpgradePage>();
            for (var end = DateTime.Now.AddSeconds(20); DateTime.Now < end && !Phone.OnMain(() => upgrade.FindByName<View>("PopupLayout").IsVisible); Thread.Sleep(50)) { }
            Assert.True(Phone.OnMain(() => upgrade.FindByName<View>("PopupLayout").IsVisible));
        }

        [Fact]
        public void ADownloadedFileIsDeletedWithItsLine()
        {
            Download("8000 Series 5.7.10.0");
            Download("8000 Series 5.7.12.0");
            var page = OpenDownloaded();
            var list = List(page);
            Assert.Contains("8000 Series 5.7.10.0", Titles(list));
            Select(list, "8000 Series 5.7.10.0");
            Phone.Tap(page, "Delete");
            // Waits until the deleted title leaves the shown list.
            for (var end = DateTime.Now.AddSeconds(20); DateTime.Now < end && Titles(list).Contains("8000 Series 5.7.10.0"); Thread.Sleep(50)) { }
            Assert.Equal(new[] { "8000 Series 5.7.12.0" }, Titles(list));
            Assert.False(File.Exists(Path.Combine(Folder, "5.7.10.0_8000.upg")));
            Assert.DoesNotContain(ListLines(), l => l.StartsWith("5.7.10.0_8000.upg&"));
        }

        [Fact]
        public void AFailedDeleteSaysSoAndKeepsTheLine()
        {
            Download("8000 Series 5.7.10.0");
            string file = Path.Combine(Folder, "5.7.10.0_8000.upg");
            try
            {
                // Something the app can't delete now stands under the file's name.
                File.Delete(file);
                // A directory in the file's place makes the app's delete fail.
                Directory.CreateDirectory(file);
                var page = OpenDownloaded();
                var list = List(page);
                Select(list, "8000 Series 5.7.10.0");
                // Waits for both alerts: the general error and the "could not be deleted" detail.
                var alerts = Phone.Alerts(() => Phone.Tap(page, "Delete"), a => a.Count >= 2);
                Assert.StartsWith("alert: Error | Problems while deleting the software upgrade", alerts[0]);
                Assert.Contains("could not be deleted", alerts[1]);
                Assert.Contains("8000 Series 5.7.10.0", Titles(list));
                Assert.Contains(ListLines(), l => l.StartsWith("5.7.10.0_8000.upg&"));
            }
            finally
            {
                // The directory is removed so later downloads can write the file again.
                Directory.Delete(file);
            }
        }

        [Fact]
        public void ANewerUpgradeIsUploadedAndTheRecorderReportsItsVersion()
        {
            var nvr = Phone.Recorder;
            // Kept so that finally can undo the upgrade on the shared recorder.
            string version = nvr.Version;
            Download("8000 Series 5.7.12.0");
            try
            {
                FirmwareUpgradePage page = null;
                // Waits until the details layout shows and every "loading shown" line has its
                // "loading hidden" line.
                var loading = Phone.Printed(() => page = OpenUpgrade("8000 Series 5.7.12.0"), l => Phone.OnMain(() => page.FindByName<View>("BottomLayout").IsVisible) && l.Count(x => x.StartsWith("loading shown:")) == l.Count(x => x.StartsWith("loading hidden:")));
                // Every loading dialog is gone once the recorder's details are shown.
                Assert.Equal(loading.Count(l => l.StartsWith("loading shown:")), loading.Count(l => l.StartsWith("loading hidden:")));
                Assert.Equal("Current software version: 5.7.10.0", Phone.OnMain(() => page.FindByName<Label>("CurrentFirmwareVersion").Text));
                Assert.Equal("Upgrade to version: 5.7.12.0", Phone.OnMain(() => page.FindByName<Label>("FirmwareToUpgrade").Text));
                Assert.Contains(nvr.Serial, Phone.OnMain(() => page.FindByName<Label>("SerialNumber").Text));
                // Clicks the button directly and waits for the Upload Success alert and the return
                // to the home page.
                var lines = Phone.Printed(() => Phone.OnMain(() => { page.FindByName<Button>("UpgradeButton").SendClicked(); return 0; }),
                    l => l.Any(x => x.StartsWith("alert: Upload Success")) && Phone.OnMain(() => HeadlessPlatform.CurrentPage) is MainHomePage);
                Assert.Contains("loading hidden: Uploading software upgrade (0 MB)...", lines);
                Assert.Contains(lines, l => l.StartsWith("alert: Upload Success"));
                Assert.Equal("5.7.12.0", nvr.Version);
                Assert.Equal("5.7.12.0_8000.upg", nvr.LastUpgrade);
            }
            finally
            {
                nvr.Version = version;
            }
        }

        /// <summary>
        /// The first case has the same version as the file, so it is not newer. The second case
        /// uses model "21", which the message shows as family 9000 against the file's 8000.
        /// </summary>
        [Theory]
        [InlineData("5.7.12.0", "2", "alert: Wrong software version | The software version to upgrade must be higher than the recorder one - Current version on recorder: 5.7.12.0 - Software to upgrade: 5.7.12.0")]
        [InlineData("5.7.0.0", "21", "alert: Wrong software recorder family | The software version to upgrade must be for the same recorder family - recorder family: 9000 - Software family: 8000")]
        public void ANotNewerOrOtherFamilysFileIsRefused(string version, string model, string message)
        {
            var nvr = Phone.Recorder;
            var (oldVersion, oldModel) = (nvr.Version, nvr.Model);
            Download("8000 Series 5.7.12.0");
            try
            {
                (nvr.Version, nvr.Model) = (version, model);
                FirmwareUpgradePage page = null;
                // Waits for the single alert and the return to the downloaded list.
                var alerts = Phone.Alerts(() => page = OpenUpgrade("8000 Series 5.7.12.0"), a => a.Count > 0 && Phone.OnMain(() => HeadlessPlatform.CurrentPage) is DownloadedFirmwareUpgradeFiles);
                Assert.StartsWith(message, Assert.Single(alerts));
                // The recorder's details are never shown, and its version stays as it was.
                Assert.False(Phone.OnMain(() => page.FindByName<View>("BottomLayout").IsVisible));
                Assert.Equal(version, nvr.Version);
            }
            finally
            {
                (nvr.Version, nvr.Model) = (oldVersion, oldModel);
            }
        }

        [Fact]
        public void AWrongAdminPasswordIsAskedAgain()
        {
            _ = Phone.Recorder;
            Download("8000 Series 5.7.12.0");
            var page = OpenUpgrade("8000 Series 5.7.12.0", "wrong");
            // Waits until the password label reports the error.
            for (var end = DateTime.Now.AddSeconds(20); DateTime.Now < end && !Phone.OnMain(() => page.FindByName<Label>("PasswordLabel").Text).StartsWith("Credential Error"); Thread.Sleep(50)) { }
            Assert.Equal("Credential Error - Incorrect admin password - Please retry", Phone.OnMain(() => page.FindByName<Label>("PasswordLabel").Text));
            Assert.True(Phone.OnMain(() => page.FindByName<View>("PopupLayout").IsVisible));
            Assert.False(Phone.OnMain(() => page.FindByName<View>("BottomLayout").IsVisible));
        }

        [Fact]
        public void AwayFromTheRecordersWifiTheUpgradeOffersTheConnectionWizard()
        {
            _ = Phone.Recorder;
            Download("8000 Series 5.7.12.0");
            var downloaded = OpenDownloaded();
            Select(List(downloaded), "8000 Series 5.7.12.0");
            // Switched to Office after selecting, so only the Upgrade tap finds the phone off the
            // recorder's Wi-Fi.
            Environment.SetEnvironmentVariable("PRITARO_WIFI_SSID", "Office");
            // Waits for the alert and a wizard page.
            var alerts = Phone.Alerts(() => Phone.Tap(downloaded, "Upgrade"), a => a.Count > 0 && Phone.OnMain(() => HeadlessPlatform.CurrentPage) is CustomWizardPage);
            Assert.StartsWith("alert: Recorder Connection Required", Assert.Single(alerts));
            // An 8000 Series recorder joins the phone through its Wi-Fi dongle.
            Assert.IsType<PlugInDongleWarningPage>(Phone.OnMain(() => HeadlessPlatform.CurrentPage));
        }

        [Fact]
        public void OnTheRecordersWifiTheListIsLeft()
        {
            _ = Phone.Recorder;
            Phone.StoreLogin();
            // The SSID is not set here, and Dispose leaves it at MN66; the alert shows the phone
            // counted as on the recorder's Wi-Fi, and the app goes back to the menu page.
            var alerts = Phone.Alerts(() => Phone.Open(Product, "Install and Upgrade", "Firmware Upgrade"), a => a.Count > 0 && Phone.OnMain(() => HeadlessPlatform.CurrentPage) is MainBasePage);
            Assert.StartsWith("alert: Alert | Your Wi-Fi is still connected to the recorder", Assert.Single(alerts));
            Assert.IsType<MainBasePage>(Phone.OnMain(() => HeadlessPlatform.CurrentPage));
        }

        [Fact]
        public void WithoutAPortalLoginTheListAsksForOneThenLoads()
        {
            Phone.ForgetLogin();
            Environment.SetEnvironmentVariable("PRITARO_WIFI_SSID", "Office");
            var alerts = Phone.Alerts(() => Phone.Open(Product, "Install and Upgrade", "Firmware Upgrade"), a => a.Count > 0 && Phone.OnMain(() => HeadlessPlatform.CurrentPage) is PartnersPortalLoginPage);
            Assert.StartsWith("alert: Missing Credentials | Please log into the Partner Portal to continue", Assert.Single(alerts));
            // After logging in on the login page the list loads by itself.
            Phone.LogIn(Phone.WaitFor<PartnersPortalLoginPage>());
            Assert.Contains("8000 Series 5.7.12.0", Titles(List(Phone.WaitFor<FirmwareFilesListPage>())));
        }
    }
}
