/*
 * Shows the home screen, adding a product picker and a login toolbar button to the base menu list
 * and filtering that list by the selected product. The constructor sorts every menu item into
 * recorder, camera and software lists. OnAppearing points the list at the one matching
 * App.SelectedProductType, or at the full list when no model is chosen, and saves the choice.
 * Tapping the product label opens the selection page and refreshes the products JSON in the
 * background when portal credentials are stored. UpdateUserLogin keeps the login button and the
 * root menu in step with the stored credentials.
 */
using System.IO;
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

using Xamarin.Forms;
using System.Threading.Tasks;

namespace PritaRo
{
    public class MainHomePage : MainBasePage
    {
        /// <summary>
        /// Its text doubles as state: "Login" when no credentials are stored, otherwise the user
        /// name set by UpdateUserLogin.
        /// </summary>
        ToolbarItem loginButton;
        CustomLabel selectedProductLabel;
        /// <summary>
        /// The full menu minus the Express Ticket item, shown when no product model is selected.
        /// </summary>
        List<FunctionsList> allHomePageFunctions;
        List<FunctionsList> recorderFunctions;
        List<FunctionsList> cameraFunctions;
        List<FunctionsList> softwareFunctions;
        StackLayout productContainer;
        /// <summary>
        /// Asset identifier inserted into the download request path in UpdateProductFile.
        /// </summary>
        string productsFileID;
        /// <summary>
        /// Stops a second product-file download from starting while one is running.
        /// </summary>
        bool updatingProductfile;

        /// <summary>
        /// The base class supplies ListViewMenu, already filled with FunctionsList items, and
        /// MainGrid; both are used below.
        /// </summary>
        public MainHomePage(double screenSize, double screenWidth) : base("HomePageItems.csv", "", "false")
        {
            recorderFunctions = new List<FunctionsList>();
            cameraFunctions = new List<FunctionsList>();
            softwareFunctions = new List<FunctionsList>();
            selectedProductLabel = new CustomLabel();
            productContainer = new StackLayout();

            productsFileID = "ce11a5c2-42f1-eb11-aac4-06b65b34842b";
            loginButton = new ToolbarItem() { Text = "Login", Order = ToolbarItemOrder.Primary, Priority = 1 };
            loginButton.Clicked += LoginButton_Clicked;
            ToolbarItems.Add(loginButton);

            productContainer.Orientation = StackOrientation.Horizontal;
            productContainer.BackgroundColor = Color.Transparent;
            productContainer.HeightRequest = 30;
            productContainer.WidthRequest = 300;

            // Android tablets get a wider container, and the model label below is widened to
            // match, from 285 to 450.
            if (DeviceUtility.DeviceFamily == DeviceFamily.Android)
            {
                var deviceInfoService = DependencyService.Get<IDeviceInfoService>();
                if (deviceInfoService.IsTablet() == true)
                {
                    productContainer.HeightRequest = 30;
                    productContainer.WidthRequest = 500;
                }
            }

            CustomLabel selectProductLabel = new CustomLabel();
            selectProductLabel.Text = "Product: ";
            selectProductLabel.TextColor = Color.White;
            selectProductLabel.VerticalOptions = LayoutOptions.Center;
            selectProductLabel.Margin = new Thickness(10, 0, 0, 0);
            selectProductLabel.FontAttributes = FontAttributes.Bold;

            selectedProductLabel.Text = "< Not Selected >";
            selectedProductLabel.TextColor = Color.White;
            selectedProductLabel.VerticalOptions = LayoutOptions.Center;
            selectedProductLabel.TextDecorations = TextDecorations.Underline;
            selectedProductLabel.WidthRequest = 285;

            if (DeviceUtility.DeviceFamily == DeviceFamily.Android)
            {
                var deviceInfoService = DependencyService.Get<IDeviceInfoService>();
                if (deviceInfoService.IsTablet() == true)
                {
                    selectedProductLabel.WidthRequest = 450;
                }
            }

            // Works on a copy of the base list's items. An item with no product restriction joins
            // all three category lists; any other item joins only the lists it names. For example,
            // an item restricted to Camera and Software lands in cameraFunctions and
            // softwareFunctions but not in recorderFunctions.
            allHomePageFunctions = new List<FunctionsList>((IEnumerable<FunctionsList>)ListViewMenu.ItemsSource);
            foreach (FunctionsList item in allHomePageFunctions)
            {
                if (item.restrictedProductTypeList.Count == 0)
                {
                    recorderFunctions.Add(item);
                    cameraFunctions.Add(item);
                    softwareFunctions.Add(item);
                }
                else
                {
                    if (item.restrictedProductTypeList.Contains(ProductCategory.Recorder) == true)
                    {
                        recorderFunctions.Add(item);
                    }
                    if (item.restrictedProductTypeList.Contains(ProductCategory.Camera) == true)
                    {
                        cameraFunctions.Add(item);
                    }
                    if (item.restrictedProductTypeList.Contains(ProductCategory.Software) == true)
                    {
                        softwareFunctions.Add(item);
                    }
                }
            }

            // need to remove Express Ticket
            FunctionsList expressTicket = allHomePageFunctions.Find(item => item.Name.Contains("Express Ticket"));
            // The removal happens after the category lists are filled, so those lists keep the
            // item; only the view with no product selected hides it.
            if (expressTicket != null) { allHomePageFunctions.Remove(expressTicket); }

            // Restores the product last saved by OnAppearing, so the label and the later filtering
            // start from the previous choice.
            App.SelectedProductType.SetProductLine(DatabaseHandler.LastSelectedProductType.GetLastSelectedProductType());
            if (App.SelectedProductType.model != "")
            {
                selectedProductLabel.Text = App.SelectedProductType.model;
            }
            productContainer.ForceLayout();

            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += ProductSelect_Tapped;
            selectedProductLabel.GestureRecognizers.Add(tapGestureRecognizer);

            productContainer.Children.Add(selectProductLabel);
            productContainer.Children.Add(selectedProductLabel);
            MainGrid.Children.Add(productContainer, 0, 1);
        }

        /// <summary>
        /// A recorder item with a family restriction list appears only for the families it lists.
        /// An item without one appears unless the family is in its exclusion list. With family "X",
        /// an item restricted to ["Y"] is dropped, and so is an unrestricted item that excludes
        /// ["X"].
        /// </summary>
        List<FunctionsList> GetRecorderFunctionsBasedOnFamily(string family)
        {
            List<FunctionsList> filteredFunctionsList = new List<FunctionsList>();
            foreach (FunctionsList item in recorderFunctions)
            {
                if (item.restrictionFamilyList.Count > 0)
                {
                    if (item.restrictionFamilyList.Contains(family) == true)
                    {
                        filteredFunctionsList.Add(item);
                    }
                }
                else if (item.exclusionFamilyList.Contains(family) == false)
                {
                    filteredFunctionsList.Add(item);
                }
            }
            return filteredFunctionsList;
        }
        /// <summary>
        /// Downloads the product list only when portal credentials are stored. The first request
        /// returns the real download address, and the content fetched from it replaces the local
        /// Products.json. It is then reloaded into App, but only when it differs from
        /// App.ProductFileContent and parses with at least one product group. Any exception is
        /// logged and the existing file stays in use.
        /// </summary>
        async Task UpdateProductFile()
        {
            string username = "";
            string password = "";
            string email = "";
            DatabaseHandler.PartnersPortalCredentialsHandler.GetUserCredentials(out username, out password, out email);
            if (username != "")
            {
                string downloadUrl;
                try
                {
                    downloadUrl = await JsonTokenHandler.RequestToDamSafe("/api/v1/assets/" + productsFileID + "/download", "", false);
                    // A reply shorter than 10 characters is treated as a failed request.
                    if (downloadUrl.Length < 10)
                    {
                        Console.WriteLine("Could not download product jason file");
                        return;
                    }
                    // Drops the first and last character, so a quoted reply such as "abc" becomes
                    // abc.
                    downloadUrl = downloadUrl.Substring(1, downloadUrl.Length - 2);
                    // A blocking GET; ProductSelect_Tapped calls this method inside Task.Run, so
                    // the UI thread does not wait on it.
                    string productsInfoContent = (string)DependencyService.Get<IStreamService>().HttpGet(downloadUrl, "", "", "", "", 10000, false, "", "application/json", false);

                    // Identical content skips the validation, the write and the reload.
                    if (productsInfoContent != App.ProductFileContent)
                    {
                        // verify the json is ok
                        var productsInfo = JsonConvert.DeserializeObject<App.product_folders_list>(productsInfoContent);
                        if (productsInfo != null && (productsInfo.Recorders != null || productsInfo.Cameras_Encoders != null || productsInfo.VideoManagementSoftware != null))
                        {
                            Console.WriteLine("We have downloaded a valid product file");
                        }
                        else
                        {
                            Console.WriteLine("We have downloaded an invalid product file");
                            return;
                        }

                        string localProductFilePath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData);
                        // Combines to the local app data folder plus Products, then appends
                        // ".json" to give Products.json.
                        localProductFilePath = System.IO.Path.Combine(localProductFilePath, "Products") + ".json";

                        // The file write and the reload run on a worker thread.
                        await Task.Run(() =>
                        {
                            System.IO.File.WriteAllText(localProductFilePath, productsInfoContent);
                            App.LoadProductFile();
                        });

                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Exception while loading new product file:" + ex.Message);
                }
            }
        }

        /// <summary>
        /// The selection page is pushed first, so the download runs while the user is choosing. The
        /// flag is set before the awaited download and cleared after it, so repeated taps push the
        /// page again but start no second download.
        /// </summary>
        async void ProductSelect_Tapped(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new ProductSelectionPage());
            if (updatingProductfile == false)
            {
                updatingProductfile = true;
                await Task.Run(async () =>
                {
                    await UpdateProductFile();
                });
                updatingProductfile = false;
            }
        }

        async void LoginButton_Clicked(object sender, EventArgs e)
        {
            // Compares without case against the text UpdateUserLogin sets when no user is stored.
            if (loginButton.Text.ToLower() == "login")
            {
                await Navigation.PushAsync(new PartnersPortalLoginPage(""));
            }
            else
            {
                string username = "";
                string password = "";
                string email = "";
                DatabaseHandler.PartnersPortalCredentialsHandler.GetUserCredentials(out username, out password, out email);

                // Logging out only deletes the stored credentials; the button text is refreshed by
                // UpdateUserLogin below.
                bool answer = await DisplayAlert("Currently Logged In", "You are currently logged in as " + username + " to ZensaLix Portal. Do you want to logout?", "Yes", "No");
                if (answer == true)
                {
                    DatabaseHandler.PartnersPortalCredentialsHandler.DeleteUserCredentials();
                    await DisplayAlert("Logout Successful", "Correctly logged out of the Partner Portal as user: " + username, "OK");
                }
            }
            // Runs after both branches; OnAppearing also calls it when this page is shown again.
            UpdateUserLogin();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            UpdateUserLogin();
            // An empty model means nothing is selected, so the full list is shown.
            if (App.SelectedProductType.model == "")
            {
                selectedProductLabel.Text = "< Not Selected >";
                // A reference comparison: ItemsSource is reassigned only when a different list is
                // showing, which avoids a needless reset of the list.
                if ((IEnumerable<FunctionsList>)ListViewMenu.ItemsSource != allHomePageFunctions)
                {
                    ListViewMenu.ItemsSource = allHomePageFunctions;
                }
            }
            else
            {
                selectedProductLabel.Text = App.SelectedProductType.model;
                productContainer.ForceLayout();
                if ((App.SelectedProductType.type == ProductCategory.Camera) && (IEnumerable<FunctionsList>)ListViewMenu.ItemsSource != cameraFunctions)
                {
                    ListViewMenu.ItemsSource = cameraFunctions;
                }
                else if (App.SelectedProductType.type == ProductCategory.Software && (IEnumerable<FunctionsList>)ListViewMenu.ItemsSource != softwareFunctions)
                {
                    ListViewMenu.ItemsSource = softwareFunctions;
                }
                else if (App.SelectedProductType.type == ProductCategory.Recorder)
                {
                    // The recorder list is rebuilt on every appearance because the filtered result
                    // depends on the current family.
                    ListViewMenu.ItemsSource = GetRecorderFunctionsBasedOnFamily(App.SelectedProductType.family);
                }
            }
            // save the product
            DatabaseHandler.LastSelectedProductType.SetLastProductType(App.SelectedProductType.GetProductLine());
        }

        /// <summary>
        /// Shows the stored user name on the toolbar button, cut at '@' (user@host shows user), or
        /// "Login" when none is stored. It then asks the root menu page to refresh its own login
        /// state.
        /// </summary>
        public void UpdateUserLogin()
        {
            string username = "";
            string password = "";
            string email = "";
            DatabaseHandler.PartnersPortalCredentialsHandler.GetUserCredentials(out username, out password, out email);

            if (username != "")
            {
                string displayPart = username;
                if (username.Contains("@") == true)
                {
                    displayPart = username.Split('@')[0];
                }
                loginButton.Text = displayPart;
            }
            else
            {
                loginButton.Text = "Login";
            }

            if (App.savedMainPage is RootPage)
            {
                (App.savedMainPage as RootPage).MainMenuPage.RefreshLoginStatus();
            }
        }
    }
}
