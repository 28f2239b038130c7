/*
 * Lists firmware upgrade files already saved on disk, read from a list file in which each line
 * holds a path and a display name separated by '&'. On first appearance the page builds a list
 * view from those entries, sorted by the shared FirmwareUpgradeUtility, and adds it to the layout;
 * selecting an entry enables the upgrade and delete buttons. Upgrade opens FirmwareUpgradePage for
 * the selected title. Delete removes the file from disk, rewrites the list file without its line,
 * and reloads the view from that file. The utility, created in the constructor, reports progress
 * back through ActivityIndicatorEnabled.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Net.Http;
using Newtonsoft.Json;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using PritaRo.SourceCode.DependencyService;
using static PritaRo.SourceCode.Utilities.HttpClientUtility.HttpClientUtility;
using Acr.UserDialogs;
using System.Linq;
using PdfSharpCore;
using PdfSharpCore.Pdf.IO;
using Renci.SshNet;
using PritaRo.SourceCode.Utilities.HttpClientUtility;

namespace PritaRo.FirmwareUpgrade
{
    public partial class DownloadedFirmwareUpgradeFiles : CustomContentPage
    {
        /// <summary>
        /// Set only by the enabled case; the disabled and changeTitle cases act on the dialog from
        /// the latest enabled call, so the utility must enable before it hides or retitles.
        /// </summary>
        IProgressDialog progressDialog;
        /// <summary>
        /// Built in OnAppearing, not in the constructor, so both button handlers read SelectedItem
        /// from it and depend on the page having appeared first.
        /// </summary>
        CustomListView FirmwareFilesListView;
        FirmwareUpgradeUtility firmwareUpgradeUtility;
        /// <summary>
        /// Makes the setup in OnAppearing run once, so returning to this page (for example back
        /// from FirmwareUpgradePage) adds no second list view and no second ItemSelected handler.
        /// </summary>
        bool firstTimeLoaded;

        /// <summary>
        /// Callback handed to FirmwareUpgradeUtility, which drives the progress dialog through it
        /// while it works.
        /// </summary>
        public void ActivityIndicatorEnabled(FirmwareUpgradeUtility.ActivityIndicatorStatus status, string message)
        {
            switch (status)
            {
                case FirmwareUpgradeUtility.ActivityIndicatorStatus.enabled:
                    progressDialog = UserDialogs.Instance.Loading(message, null, null, true, MaskType.Black);
                    return;
                case FirmwareUpgradeUtility.ActivityIndicatorStatus.disabled:
                    progressDialog.Hide();
                    return;
                case FirmwareUpgradeUtility.ActivityIndicatorStatus.changeTitle:
                    progressDialog.Title = message;
                    return;
                default:
                    return;
            }
        }

        public DownloadedFirmwareUpgradeFiles(string recorderType)
        {
            InitializeComponent();
            firstTimeLoaded = true;
            firmwareUpgradeUtility = new FirmwareUpgradeUtility(new DependencyServiceWrapper(), new TestableJsonTokenHandler(), new HttpClientUtility(), ActivityIndicatorEnabled, "", 30);

            UpgradeButton.Clicked += async (sender, e) =>
            {
                // Only the title of the selected entry is copied into a new asset_item; the file
                // path is not passed on.
                asset_item asset_item_temp = new asset_item();
                var selectedItem = FirmwareFilesListView.SelectedItem;

                if (selectedItem != null)
                {
                    FirmwareFile selectedFirmwareFile = (FirmwareFile)selectedItem;
                    asset_item_temp.title = selectedFirmwareFile.title;
                    bool useWifiDongle = true;
                    // The dongle choice is worked out from the title string alone.
                    useWifiDongle = ProvisioningUtilities.UseWifiDongle(asset_item_temp.title);
                    await Navigation.PushAsync(new FirmwareUpgradePage(asset_item_temp, useWifiDongle));
                }
            };

            var errorMessageDownloading = "Error";
            var userMessage = "Problems while deleting the software upgrade";

            DeleteFiles.Clicked += async (sender, e) =>
            {

                var selectedItem = FirmwareFilesListView.SelectedItem;

                if (selectedItem == null) { await DisplayAlert(errorMessageDownloading, "An element of the list must be selected", "OK"); return; }

                var item = (FirmwareFile)selectedItem;

                // On either failure the handler returns before the list file is touched, so the
                // entry stays listed.
                try
                {
                    await firmwareUpgradeUtility.DeleteFileFromDisk(item.filePath);
                }
                catch (FirmwareUpgradeUtility.FirmwareUpgradeCustomException ex)
                {
                    // The custom exception is caught first as the more specific type; both
                    // branches show the same two-step alert, with details only if the user taps
                    // Details.
                    var message = firmwareUpgradeUtility.GetExceptionErrorString(ex);

                    if (await DisplayAlert(errorMessageDownloading, userMessage, "Details", "OK"))
                    {
                        await DisplayAlert(errorMessageDownloading, message, "OK");
                    }

                    return;
                }
                catch (Exception ex)
                {
                    var message = firmwareUpgradeUtility.GetExceptionErrorString(ex);

                    if (await DisplayAlert(errorMessageDownloading, userMessage, "Details", "OK"))
                    {
                        await DisplayAlert(errorMessageDownloading, message, "OK");
                    }

                    return;
                }


                // Returns the list-file lines left after dropping the one for this path, and
                // UpdateFirmwareList writes them back, so the reload below reflects the file on
                // disk.
                var firmwaresListLines = await firmwareUpgradeUtility.RemoveElementFromFirmwareList(item.filePath);

                await firmwareUpgradeUtility.UpdateFirmwareList(firmwaresListLines);

                // Cleared before ItemsSource is replaced, so no removed item stays selected.
                FirmwareFilesListView.SelectedItem = null;

                var finalElements = ItemsForUIList();

                FirmwareFilesListView.ItemsSource = finalElements;

                // With no entries left there is nothing to upgrade or delete, so both buttons are
                // turned off.
                if (finalElements.Count() <= 0)
                {
                    UpgradeButton.IsEnabled = false;
                    DeleteFiles.IsEnabled = false;
                }
            };

        }

        public class FirmwareFile : item_for_ui_list
        {
            public string filePath;
        }

        public IEnumerable<FirmwareFile> ItemsForUIList()
        {
            var firmwaresListPath = firmwareUpgradeUtility.GetListFirmwaresPath();

            // No list file means nothing has been saved yet, which gives an empty list, not an
            // error.
            if (!File.Exists(firmwaresListPath))
            {
                return Enumerable.Empty<FirmwareFile>();
            }

            // Part 0 is the path and part 1 the name; "dir/fw.bin&Name" becomes ("Name",
            // "dir/fw.bin"). A line without '&' throws on index 1, and text after a second '&' is
            // dropped. The query is lazy and runs in the loop below.
            var tuples = File.ReadAllLines(firmwaresListPath).Select(item =>
            (item.Split('&')[1], item.Split('&')[0]));

            var results = new List<FirmwareFile>();

            foreach (var (firmwareName, filePath) in tuples)
            {
                results.Add(new FirmwareFile
                {
                    color = Color.Black,
                    isPdf = false,
                    isFolder = false,
                    title = firmwareName,
                    filePath = filePath
                });
            }

            return results;
        }


        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (!firstTimeLoaded) return;

            firstTimeLoaded = false;

            // On MacPC both buttons get a width request 10% above their current width.
            if (DeviceUtility.DeviceFamily == DeviceFamily.MacPC)
            {
                DeleteFiles.WidthRequest = DeleteFiles.Width * 1.1;
                UpgradeButton.WidthRequest = UpgradeButton.Width * 1.1;
            }


            var firmwareFilesList = ItemsForUIList();

            if (FirmwareFilesListView == null)
            {
                FirmwareFilesListView = new CustomListView
                {
                    BackgroundColor = Color.Transparent,
                    SeparatorHeight = 0,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    ItemTemplate = new DataTemplate(typeof(FirmwareListCell)),
                };
            }

            var orderedFirmwareFilesList = firmwareUpgradeUtility.GetOrderedFirmwareFiles(firmwareFilesList);

            FirmwareFilesListView.ItemsSource = orderedFirmwareFilesList;
            FirmwareFilesListView.HasUnevenRows = true;
            // Any selection enables both buttons; they are turned off again only when deletion
            // empties the list.
            FirmwareFilesListView.ItemSelected += (sender, e) =>
            {
                DeleteFiles.IsEnabled = true;
                UpgradeButton.IsEnabled = true;
            };

            ListLayout.Children.Add(FirmwareFilesListView);
        }

        public class FirmwareListCell : ViewCell
        {
            /// <summary>
            /// Static, so one highlighted cell is tracked across every list and page instance: a
            /// tap clears the grey background of the previous tapped cell before marking the new
            /// one.
            /// </summary>
            private static ViewCell lastSelectedCell;

            public FirmwareListCell()
            {
                View = new FirmwareUpgradeListContentView();
                Tapped += FirmwareListCell_Tapped;
            }

            void FirmwareListCell_Tapped(object sender, EventArgs e)
            {
                if (lastSelectedCell != null)
                {
                    lastSelectedCell.View.BackgroundColor = Color.Transparent;
                }

                ViewCell cell = sender as ViewCell;
                cell.View.BackgroundColor = Color.DarkGray;
                lastSelectedCell = cell;
            }
        }

        /// <summary>
        /// Does the same as the ItemSelected handler added in OnAppearing and enables both buttons
        /// whenever the selection changes.
        /// </summary>
        private void OnFirmwareFileSelected(object sender, SelectedItemChangedEventArgs e)
        {
            DeleteFiles.IsEnabled = true;
            UpgradeButton.IsEnabled = true;
        }
    }
}
