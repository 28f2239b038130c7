/*
 * Shows a browsable list of folders and PDF documents fetched from a DAM web API. Tapping a folder
 * pushes a new page for that folder, and tapping a PDF opens it. A page built from a product name
 * loads a folder index (downloaded JSON, or an embedded copy) and lists that product's folders. A
 * page built from a folder Guid lists that folder's children through the API instead. All loading
 * happens on the first OnAppearing that finds stored Partner Portal credentials; without
 * credentials the user is offered the login page or sent home, and Logout deletes the credentials
 * and returns to the root page.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PritaRo
{
    public partial class DocumentationPage : CustomContentPage
    {
        /// <summary>
        /// Row template for the list: each cell hosts a DocumentationListContentView, and the list
        /// binds each row to one asset_item from ItemsSource.
        /// </summary>
        public class DocumentationCell : ViewCell
        {
            public DocumentationCell()
            {
                View = new DocumentationListContentView();
            }
        }
        /// <summary>
        /// Folder whose children are listed when no product index is loaded; product pages leave it
        /// at Guid.Empty.
        /// </summary>
        Guid selected_folder = Guid.Empty;
        /// <summary>
        /// Ensures the Logout and ItemTapped handlers are attached only once, even if the list is
        /// rebuilt.
        /// </summary>
        bool firstTime = true;
        String user = "";
        String password = "";
        String email = "";
        String product_model = "";
        IProgressDialog activityIndicator;
        CustomListView DocumentationListView;
        /// <summary>
        /// Parsed folder index; it is set only on product pages, and staying null is what routes a
        /// folder page to the per-folder API listing.
        /// </summary>
        asset_folders_list dynamicFolderList = null;
        bool firstTimeAppearing = true;
        bool firstTimeForWidth = true;
        MainXMLHandler.Product product = null;
        bool firstTimeAuth = true;

        /// <summary>
        /// Runs its steps in order: the storage permission check, a one-time widening of the Logout
        /// button, then the credential check and the list loading, which happen only while
        /// firstTimeAppearing is still true.
        /// </summary>
        protected async override void OnAppearing()
        {
            base.OnAppearing();

            // request permission to use storage
            if (firstTimeAuth && DeviceInfo.Platform == DevicePlatform.Android && DeviceInfo.Version.Major < 13)
            {
                // If permission is denied the page pops and returns before firstTimeAuth is
                // cleared, so nothing else on this page runs.
                var permissions = await RequestPermissionClass.RequestPermission(new PermissionType[] { PermissionType.storage }, this);
                if (!permissions)
                {
                    await Navigation.PopAsync();
                    return;
                }
            }
            firstTimeAuth = false;

         
            // Width is only known after layout, and it is scaled once, for example 80 becomes 96;
            // without the flag it would grow by 20% on every appearance.
            if (firstTimeForWidth)
            {
                double widthLogout = LogoutButton.Width;
                widthLogout *= 1.2;
                LogoutButton.WidthRequest = widthLogout;
            }
            firstTimeForWidth = false;


            if (firstTimeAppearing)
            {

                if (DependencyService.Get<IDeviceInfoService>().IsIphoneX() == true)
                    LayoutLogin.Padding = new Thickness(10, 10, 10, 40);

                DatabaseHandler.PartnersPortalCredentialsHandler.GetUserCredentials(out user, out password, out email);

                // All three values must be non-empty. firstTimeAppearing is cleared only here, so
                // with missing credentials the check runs again on each appearance, for example
                // after returning from the login page.
                if (user != "" && password != "" && email != "")
                {

                    firstTimeAppearing = false;

                    UserNameLabel.Text = "User " + user + " logged in";


                    String resp = "";
                    List<String> folders = new List<String>();
                    folders.Add(selected_folder.ToString());
                    {

                        // product_model is non-null only when the page was built from a product
                        // name; the Guid constructor sets it to null.
                        if (product_model != null)
                        {
                            String jsonFolderList = "";
                            bool error = false;

                            activityIndicator = Acr.UserDialogs.UserDialogs.Instance.Loading("Loading Assets. Please wait...", null, null, true, null);
                            // The network work runs off the UI thread. The error flag,
                            // jsonFolderList and dynamicFolderList are captured locals or fields
                            // written inside the task and read after the await.
                            await Task.Run(async () =>
                            {
                                String assetId = "9a40967c-6248-e611-bdf8-061af56289a5";
                                resp = await JsonTokenHandler.RequestToDamSafe("/api/v1/assets/" + assetId + "/children", "", false);

                                try
                                {
                                    // get the asset_id of the folder list
                                    assetId = (from item in JsonConvert.DeserializeObject<asset_list>(resp).items where item.title == "fLis.json" select item.id.ToString()).FirstOrDefault();

                                    String url = await JsonTokenHandler.RequestToDamSafe("/api/v1/assets/" + assetId + "/download", "", false);
                                    // Drops the first and last character of the response, for
                                    // example "\"abc\"" becomes "abc".
                                    url = url.Substring(1, url.Length - 2);

                                    jsonFolderList = (String)DependencyService.Get<IStreamService>().HttpGet(url, "", "", "", "", 10000);
                                }
                                catch (Exception ex)
                                {
                                    error = true;
                                }

                                if (!error)
                                {
                                    try
                                    {
                                        dynamicFolderList = JsonConvert.DeserializeObject<asset_folders_list>(jsonFolderList);
                                    }
                                    catch (Exception ex)
                                    {
                                        error = true;
                                    }
                                    // A parse that yields no object or no product_folders also
                                    // counts as a failure, so the embedded copy is tried.
                                    error |=( dynamicFolderList == null || dynamicFolderList.product_folders == null);
                                }



                                // Fallback to the JSON embedded in the app assembly. The flag is
                                // reset first so the embedded copy is judged on its own read and
                                // parse.
                                if (error)
                                {
                                    error = false;
                                    Stream stream = typeof(App).GetTypeInfo().Assembly.GetManifestResourceStream("PritaRo.DataFiles.Troubleshooting.documentation.json");
                                    try
                                    {
                                        using (var readerAssembly = new System.IO.StreamReader(stream))
                                        {
                                            jsonFolderList = readerAssembly.ReadToEnd();
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        error = true;
                                    }
                                }

                                // If the embedded copy also fails to parse, error stays true and
                                // the page shows an alert and closes.
                                if (!error)
                                {
                                    try
                                    {
                                        dynamicFolderList = JsonConvert.DeserializeObject<asset_folders_list>(jsonFolderList);
                                    }
                                    catch (Exception ex)
                                    {
                                        error = true;
                                    }
                                    error |= (dynamicFolderList == null || dynamicFolderList.product_folders == null);
                                }
                            });

                            // The indicator is hidden after the task completes, whether loading
                            // succeeded or failed.
                            activityIndicator.Hide();

                            if (error)
                            {
                                await DisplayAlert("Error", "Can't download assets data", "OK");
                                await Navigation.PopAsync();
                                return;
                            }

                        }


                        // Starts empty, so items is never null even if neither branch below fills
                        // it.
                        asset_item[] items = new List<asset_item>().ToArray();
                        if (dynamicFolderList != null)
                        {

                            try
                            {
                                // Picks the index entry whose product_name equals product_model
                                // exactly. If none matches, FirstOrDefault gives null, ToArray
                                // throws, and the catch shows the error and pops.
                                items = (from item in dynamicFolderList.product_folders where item.product_name == product_model
                                         select item.items).FirstOrDefault().ToArray();
                                foreach (asset_item item in items)
                                {
                                    // Every index entry is marked as a black folder, so tapping it
                                    // opens a folder page instead of a PDF.
                                    item.isFolder = true;
                                    item.color = Color.Black;
                                }
                            }
                            catch (Exception ex)
                            {

                                await DisplayAlert("Error", "Can't download assets data", "OK");
                                await Navigation.PopAsync();
                                return;
                            }
                        }
                        else
                        {
                            // activity indicator (via acr user dialogs plugin)
                            activityIndicator = Acr.UserDialogs.UserDialogs.Instance.Loading("Loading Assets. Please wait...", null, null, true, null);

                            // Folder-page path: folders holds only selected_folder, so this loop
                            // makes a single children request.
                            List<asset_item> assetsItem = new List<asset_item>();
                            String errorMessage = "";
                            foreach (String folder in folders)
                            {
                                resp = await JsonTokenHandler.RequestToDamSafe("/api/v1/assets/" + folder + "/children", "", false);

                                try
                                {
                                    asset_list dynamicAssetList = JsonConvert.DeserializeObject<asset_list>(resp);
                                    assetsItem.AddRange(dynamicAssetList.items);
                                }
                                catch (Exception ex)
                                {
                                    // An unparsable response is kept as the error text; for a
                                    // folder page this means the raw server reply is what gets
                                    // shown.
                                    errorMessage = resp;
                                }
                            }

                            activityIndicator.Hide();
                            if (errorMessage != "")
                            {
                                // The literal "Generic error" is the response text that is treated
                                // as a connectivity failure, not as a message to display.
                                if (errorMessage == "Generic error")
                                {
                                    await AlertsClass.AlertInternetConnection(this, product_model);
                                }
                                else
                                {

                                    await DisplayAlert("Error", errorMessage, "OK");
                                }
                                // On failure this goes to the root page, not just back one level
                                // as on the other error paths.
                                await Navigation.PopToRootAsync();
                                return;
                            }
                            else // no errors
                            {
                                // set folder and pdf color
                                asset_item[] foldersItem = (from item in assetsItem where item.mimeType == "application/vnd.mn-dam.folder" select item).ToArray<asset_item>();
                                foreach (asset_item item in foldersItem)
                                {
                                    item.color = Color.Black;
                                    item.isFolder = true;
                                }
                                asset_item[] pdfItem = (from item in assetsItem where item.mimeType == "application/pdf" select item)
                                    .ToArray<asset_item>();
                                foreach (asset_item item in pdfItem)
                                {
                                    // Green is the marker ItemTapped uses to tell a PDF from a
                                    // folder.
                                    item.color = Color.Green;
                                    item.isPdf = true;
                                }

                                items = foldersItem.Concat(pdfItem).ToArray();
                                // An empty folder gives no list; the user is told and taken back.
                                if (items.Length == 0)
                                {
                                    await DisplayAlert("No items in this folder", "Going back to the previous page...", "OK");
                                    await Navigation.PopAsync();
                                    return;
                                }
                            }
                        }

                        // set listview
                        if (DocumentationListView == null)
                        {
                            DocumentationListView = new CustomListView()
                            {
                                BackgroundColor = Color.Transparent,
                                SeparatorHeight = 0,
                                HorizontalOptions = LayoutOptions.FillAndExpand,
                                VerticalOptions = LayoutOptions.FillAndExpand,
                                ItemTemplate = new DataTemplate(typeof(DocumentationCell))
                            };
                        }

                        DocumentationListView.ItemsSource = items;
                        DocumentationListView.HasUnevenRows = true;
                        // Reached only on the first successful load, because firstTimeAppearing is
                        // already false by then, so the list is added to the layout once.
                        ListLayout.Children.Add(DocumentationListView);
                     
                        if (firstTime)
                        {
                            firstTime = false;
                            LogoutButton.Clicked += LogoutClicked;

                            DocumentationListView.ItemTapped += ItemTapped;
                        }
                    }
                    ;

                }
                else // user credential missing
                {

                    LogoutButton.IsVisible = false;
                    UserNameLabel.Text = "Not logged in";

                    // "Missing Credentials" message
                    if (await DisplayAlert("Missing Credentials", "Please log into the Partner Portal to continue", "Login", "Cancel"))
                    {
                        // The login page is pushed only when CheckIfAlreadyTapped returns false.
                        if (CheckIfAlreadyTapped() == false)
                            await Navigation.PushAsync(new PartnersPortalLoginPage(""));
                    }
                    else
                    {
                        // Cancel leaves the documentation area entirely.
                        NavigationClass.GoToHomePage(this);
                    }

                }
            }

        }

        /// <summary>
        /// Handles a row tap: a PDF row is opened as a document, and any other row opens a new page
        /// listing that folder.
        /// </summary>
        public async void ItemTapped(object sender, ItemTappedEventArgs e)
        {
            CustomListView view = (CustomListView)sender;
            if (view.SelectedItem == null)
                return;


            // Clearing the selection lets the same row be tapped again; the early return skips
            // taps that arrive with no selection.
            view.SelectedItem = null;
            if (CheckIfAlreadyTapped() == false)
            {
                asset_item item = (asset_item)e.Item;
                String id;
                // Rows marked green (PDFs) are opened as documents; all others are folders and
                // push a new page for item.id.
                if (item.color == Color.Green)
                {

                    // get the id
                    id = await JsonTokenHandler.RequestToDamSafe("/api/v1/assets/" + item.id + "/download", "", false);
                    // A reply shorter than 10 characters is treated as a connectivity failure. The
                    // tap status is reset so the user can try again.
                    if (id.Length < 10)
                    {
                        await AlertsClass.AlertInternetConnection(this, product_model);
                        ResetTappedStatus();
                        return;
                    }

                    // Removes the first and last character, the same way the folder-index URL is
                    // handled.
                    id = id.Substring(1, id.Length - 2);

                    // open the pdf

                    if (DeviceUtility.DeviceFamily == DeviceFamily.Android)
                    {
                        activityIndicator = Acr.UserDialogs.UserDialogs.Instance.Loading("Loading Document. Please wait...", null, null, true, null);
                        // On Android the platform service fetches the PDF. A null result triggers
                        // the connectivity alert; otherwise the URI and its mime type are stored
                        // on App.
                        Object uri = await DependencyService.Get<IDeviceInfoService>().OpenPdf(id);

                        activityIndicator.Hide();

                        if (uri == null)
                            await AlertsClass.AlertInternetConnection(this, product_model);
                        else
                        {
                            App.targetUri = uri;
                            App.targetType = "application/pdf";
                        }
                        ResetTappedStatus();
                    }
                    else
                    {
                        // On other platforms the URL is shown in a web page, and the tap status is
                        // not reset on this path.
                        await Navigation.PushAsync(new GenericWebPage("Documentation", id) { disablePrev = true });

                    }
                }
                else
                {
                    await Navigation.PushAsync(new DocumentationPage(item.id));
                }

            }
        }

        /// <summary>
        /// Deletes the stored credentials and discards the list view, then returns to the root page
        /// only when CheckIfAlreadyTapped returns false.
        /// </summary>
        async void LogoutClicked(object sender, EventArgs e)
        {
            DatabaseHandler.PartnersPortalCredentialsHandler.DeleteUserCredentials();
           
            // remove all listviews
            ListLayout.Children.Remove(DocumentationListView);
            DocumentationListView = null;

            if (CheckIfAlreadyTapped() == false)
                await Navigation.PopToRootAsync();
        }


        /// <summary>
        /// Builds a product page. The name is normalised before it is matched against product_name
        /// in the index.
        /// </summary>
        public DocumentationPage(String product_model)
        {
         

            InitializeComponent();
            // The match ignores case, so for example "Pro X-SERIES" becomes "X12 R6 Series".
            if (product_model.ToLower().Contains("x-series"))
            {
                product_model = "X12 R6 Series";
            }
            // An empty name becomes "All Documentation", which must appear as a product_name in
            // the index for the list to load.
            this.product_model = product_model == "" ? "All Documentation" : product_model;

            selected_folder = Guid.Empty;
            if(DeviceUtility.DeviceFamily == DeviceFamily.Android)
                LayoutLogin.BackgroundColor = Color.Black;
        }

        /// <summary>
        /// Builds a folder page. A null product_model makes OnAppearing skip the index and list
        /// this folder's children through the API.
        /// </summary>
        public DocumentationPage(Guid selected_folder)
        {

            InitializeComponent();
            this.product_model=null;
            this.selected_folder = selected_folder;
            if (DeviceUtility.DeviceFamily == DeviceFamily.Android)
                LayoutLogin.BackgroundColor = Color.Black;
        }

    }

}
