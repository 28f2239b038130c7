/*
 * Shows the software upgrade files available for one recorder family and lets the user download a
 * file or start an upgrade with it. The constructor settles the recorder type, and OnAppearing
 * then checks three things in turn: whether the series is supported, whether the phone is still on
 * the recorder's Wi-Fi, and whether Partner Portal credentials are stored. Once those pass, it
 * builds a FirmwareUpgradeUtility, loads the asset items, combines them with the firmware list
 * lines and binds them to a list view. OnAppearing and the ActivityIndicatorEnabled callback
 * handed to the utility share the progressDialog field.
 */
using Acr.UserDialogs;
using PritaRo.SourceCode.DependencyService;
using PritaRo.SourceCode.Utilities.HttpClientUtility;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms;
using static PritaRo.FirmwareUpgrade.FirmwareUpgradePage;

namespace PritaRo.FirmwareUpgrade
{
    public partial class FirmwareFilesListPage : CustomContentPage
    {
        /// <summary>
        /// Never null after the constructor. It may still be empty when no type was passed and no
        /// model is selected.
        /// </summary>
        private string recorderType;

        /// <summary>
        /// True after construction, and set back to true after a missing-credentials prompt. Any
        /// appearance while it is false pops the page, so coming back from a pushed page such as
        /// FirmwareUpgradePage also closes this list.
        /// </summary>
        bool firstPageLoad;

        /// <summary>
        /// Built on the first successful load only, then reused.
        /// </summary>
        private CustomListView FirmwareFilesListView;
        /// <summary>
        /// OnAppearing and the enabled case of ActivityIndicatorEnabled both assign this field. The
        /// disabled and changeTitle cases act on whichever dialog was assigned last.
        /// </summary>
        private IProgressDialog progressDialog;

        public class FirmwareUpgradeFile
        {
            public int notFirst { get; set; }
            public int notLast { get; set; }
            public string Description { get; set; }

            /// <summary>
            /// Both flags default to 1.
            /// </summary>
            public FirmwareUpgradeFile()
            {
                notFirst = 1;
                notLast = 1;
            }
        }

        public FirmwareFilesListPage(string recorderType)
        {
            InitializeComponent();
            firstPageLoad = true;

            this.recorderType = recorderType ?? "";
            // Tests the original parameter, not the field. A null or empty argument is replaced by
            // the selected product's family only when its model is non-empty.
            if (recorderType == "" || recorderType == null)
            {
                if (App.SelectedProductType.model != "")
                    this.recorderType = App.SelectedProductType.family;
            }
            // Uses the resolved type. The result is later passed to FirmwareUpgradePage.
            UseWifiDongle = ProvisioningUtilities.UseWifiDongle(this.recorderType);
        }

        /// <summary>
        /// Cancel goes to the home page. Login opens the portal login page, unless
        /// CheckIfAlreadyTapped reports a repeated tap.
        /// </summary>
        public async Task MissingCredentialsError()
        {
            if (!await DisplayAlert("Missing Credentials", "Please log into the Partner Portal to continue", "Login", "Cancel"))
            {
                NavigationClass.GoToHomePage(this);
            }
            else
            {
                if (CheckIfAlreadyTapped())
                {
                    return;
                }
                await Navigation.PushAsync(new PartnersPortalLoginPage(""));
            }
        }

        public class FirmwareListCell : ViewCell
        {
            /// <summary>
            /// Static, so it is shared by every cell. Only the most recently tapped cell keeps the
            /// dark gray background.
            /// </summary>
            static ViewCell lastSelectedCell;
            public FirmwareListCell()
            {
                View = new FirmwareUpgradeListContentView();
                Tapped += FirmwareListCell_Tapped;
            }

            void FirmwareListCell_Tapped(object sender, EventArgs e)
            {
                // Clears the previous highlight before marking the new one.
                if (lastSelectedCell != null)
                {
                    lastSelectedCell.View.BackgroundColor = Color.Transparent;
                }
                ViewCell viewCell = (sender as ViewCell);
                viewCell.View.BackgroundColor = Color.DarkGray;                
                lastSelectedCell = viewCell;
            }
        }

        /// <summary>
        /// Passed to FirmwareUpgradeUtility as its progress callback. The disabled and changeTitle
        /// cases expect a dialog to exist already.
        /// </summary>
        public void ActivityIndicatorEnabled(FirmwareUpgradeUtility.ActivityIndicatorStatus status, string message)
        {
            switch (status)
            {
                case FirmwareUpgradeUtility.ActivityIndicatorStatus.enabled:
                    progressDialog = UserDialogs.Instance.Loading(message, null, null, true, MaskType.Black);
                    break;
                case FirmwareUpgradeUtility.ActivityIndicatorStatus.disabled:
                    progressDialog.Hide();
                    break;
                case FirmwareUpgradeUtility.ActivityIndicatorStatus.changeTitle:
                    progressDialog.Title = message;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Returns false when the current network name is exactly four characters and starts with
        /// "MN", for example "MN12". Any other name returns true, for example "HomeNet". A failed
        /// name lookup is treated as "", which returns true.
        /// </summary>
        public async Task<bool> VerifyWiFi()
        {
            string wifiName = "";
            try
            {
                wifiName = await DependencyService.Get<IWifiSettingsService>().GetCurrentWifiName();
            }
            catch (Exception)
            {
                wifiName = "";
            }

            if (wifiName.StartsWith("MN", StringComparison.CurrentCulture) && wifiName.Length == 4)
            {
                // Tests the port on the recorder's main address to choose which message to show.
                // Both outcomes return false.
                if (await DependencyService.Get<IWifiSettingsService>().CheckConnectionPort(SecurityAuditUtilities.NVRMainAddress, ProvisioningUtilities.GetWifiConnectionPort(recorderType), 6))
                {
                    await DisplayAlert("Alert", "Your Wi-Fi is still connected to the recorder. Please go to your device’s settings to alter this", "OK");
                }
                else
                {
                    await DisplayAlert("Error", "Please verify your internet connection", "OK");
                }
                return false;
            }
            return true;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // Blocks series that this page does not support. A RideSafe XT model takes priority in
            // the message, then EL Series, otherwise X-Series is named.
            if ((recorderType.ToLower().Contains("x-series")) || (recorderType.ToLower().Contains("el series")) || (App.SelectedProductType.model.ToLower().Contains("ridesafe xt")))
            {
                string seriesString = "X-Series";
                if (App.SelectedProductType.model.ToLower().Contains("ridesafe xt"))
                    seriesString = "RideSafe XT";
                else
                {
                    if (recorderType.ToLower().Contains("el series"))
                    {
                        seriesString = "EL Series";
                    }
                }
                    
                await DisplayAlert("Software upgrade feature is not available for "+ seriesString + ".", "Please use Smart Deploy or Command Client.", "OK");
                await Navigation.PopAsync();
                return;
            }
            else if (firstPageLoad)
            {
                // Only the first appearance runs the Wi-Fi check. If it fails, the page is closed.
                if (!await VerifyWiFi())
                {
                    await Navigation.PopAsync();
                    return;
                }
            }
            else
            {
                // A later appearance, such as returning from a pushed page, closes the list.
                await Navigation.PopAsync();
                return;
            }

            // Cleared only once every gate has passed.
            firstPageLoad = false;

            if (DeviceUtility.DeviceFamily == DeviceFamily.iOS)
            {
                // Widens both buttons by 10% on iOS. For example, a width of 100 becomes a request
                // of 110.
                DownloadButton.WidthRequest = DownloadButton.Width * 1.1;
                UpgradeButton.WidthRequest = UpgradeButton.Width * 1.1;
            }
            if (DependencyService.Get<IDeviceInfoService>().IsIphoneX())
            {
                BottomLayoutParent.Padding = new Thickness(0, 0, 0, 20);
            }

            DatabaseHandler.PartnersPortalCredentialsHandler.GetUserCredentials(out string username, out string password, out string email);
            // All three values must be non-empty. Otherwise the credentials prompt runs instead.
            if (username != "" && password != "" && email != "")
            {
                var firmwareUpgradeUtility = new FirmwareUpgradeUtility(new DependencyServiceWrapper(), new TestableJsonTokenHandler(), new HttpClientUtility(), ActivityIndicatorEnabled, recorderType, 30);

                // The utility's own activity callbacks may reassign this field during
                // GetAssetItemsForUI.
                progressDialog = UserDialogs.Instance.Loading("Loading...", null, null, true);
                var items = await firmwareUpgradeUtility.GetAssetItemsForUI();
                progressDialog.Hide();

                // Null means loading failed, while an empty list means no upgrades exist. Both
                // close the page, but with different messages.
                if (items == null)
                {
                    await DisplayAlert("Cannot load Software Upgrades List", "Please check your internet connection", "OK");
                    await Navigation.PopAsync();
                    return;
                }

                if (items.Count == 0)
                {
                    await DisplayAlert("Software Upgrade", "No Software Upgrades Found", "OK");
                    await Navigation.PopAsync();
                    return;
                }

                if (FirmwareFilesListView == null)
                {
                    FirmwareFilesListView = new CustomListView
                    {
                        BackgroundColor = Color.Transparent,
                        SeparatorHeight = 0,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        ItemTemplate = new DataTemplate(typeof(FirmwareListCell))
                    };
                }

                // The firmware list lines are handed to UpdateAssetItems before the items are
                // bound to the list.
                var lines = await firmwareUpgradeUtility.GetAllLinesFromFirmwareList();
                firmwareUpgradeUtility.UpdateAssetItems(items, lines);
                FirmwareFilesListView.ItemsSource = items;
                FirmwareFilesListView.HasUnevenRows = true;

                // These handlers are attached in this block, which runs only on the appearance
                // that passes all gates, because later appearances pop the page first.
                FirmwareFilesListView.ItemSelected += (sender, e) =>
                {
                    // A white item gets Upgrade and a non-white item gets Download, so exactly one
                    // of the two buttons is enabled.
                    UpgradeButton.IsEnabled = (((asset_item)e.SelectedItem).color == Color.White);
                    DownloadButton.IsEnabled = !(((asset_item)e.SelectedItem).color == Color.White);
                };

                ListLayout.Children.Add(FirmwareFilesListView);

                UpgradeButton.Clicked += (sender, e) =>
                {
                    // Receives the currently selected item and the dongle setting worked out in
                    // the constructor.
                    Navigation.PushAsync(new FirmwareUpgradePage((asset_item)FirmwareFilesListView.SelectedItem, UseWifiDongle));
                };

                DownloadButton.Clicked += async (sender, e) =>
                {
                    // Checked again because the user may have joined the recorder's network after
                    // the list was loaded.
                    if (!await VerifyWiFi())
                    {
                        return;
                    }

                    // Stays empty only when the download completes without an exception.
                    string errorString = "";

                    try
                    {
                        await firmwareUpgradeUtility.DownloadFirmwareFileAndSaveToDisk(FirmwareFilesListView.SelectedItem);
                    }
                    catch (ArgumentNullException n)
                    {
                        errorString = firmwareUpgradeUtility.GetExceptionErrorString(n);
                    }
                    catch (HttpRequestException h)
                    {
                        errorString = firmwareUpgradeUtility.GetExceptionErrorString(h);
                    }
                    catch (InvalidOperationException i)
                    {
                        errorString = firmwareUpgradeUtility.GetExceptionErrorString(i);
                    }
                    catch (FirmwareUpgradeUtility.FirmwareUpgradeCustomException f)
                    {
                        errorString = firmwareUpgradeUtility.GetExceptionErrorString(f);
                    }
                    catch (Exception ex)
                    {
                        errorString = firmwareUpgradeUtility.GetExceptionErrorString(ex);
                    }

                    if (!string.IsNullOrEmpty(errorString))
                    {
                        var title = "Error";
                        // The Details button returns true and shows the detailed error text.
                        if (await DisplayAlert(title, "Problems while downloading the software upgrade - please check your internet connection", "Details", "OK"))
                        {
                            await DisplayAlert(title, errorString, "OK");
                        }
                        title = null;
                    }
                    else
                    {
                        // Reloads the list lines after a successful download and reapplies them to
                        // the same items. The buttons then switch so the downloaded file can be
                        // upgraded.
                        var refreshedLines = await firmwareUpgradeUtility.GetAllLinesFromFirmwareList();
                        firmwareUpgradeUtility.UpdateAssetItems(items, refreshedLines);
                        FirmwareFilesListView.ItemsSource = items;
                        DownloadButton.IsEnabled = false;
                        UpgradeButton.IsEnabled = true;
                    }
                };
            }
            else
            {
                await MissingCredentialsError();
                // Lets the next appearance, for example after returning from the login page, run
                // the checks and load the list again.
                firstPageLoad = true;
            }
        }
    }
}
