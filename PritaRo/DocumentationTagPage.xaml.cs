/*
 * Shows a list of documentation entries for a product model. Rows come either from supplied folder
 * title and tag pairs, or from PDF assets fetched by tag from the asset server. On each appearance
 * the page asks for storage permission once (Android below 13) and checks the Internet connection.
 * On the first appearance with stored credentials it then builds the list; without credentials it
 * offers the login page or goes home. Tapping a folder row opens another instance of this page in
 * tag mode with that folder's tags, and tapping a PDF row opens PDFPage with the asset id.
 */
using Acr.UserDialogs;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;
using static PritaRo.DeviceUtility;

namespace PritaRo {
    public partial class DocumentationTagPage : CustomContentPage {
        bool firstTime = true;
        /// <summary>
        /// One folder row handed to the folder-mode constructor: its title becomes the row title
        /// and its tag ids become the row's tags, which are passed on when the row is tapped.
        /// </summary>
        public class FolderTagInfo {
            public string title = "";
            public List<string> tagIDList = new List<string>();
        }

        string user = "";
        string password = "";
        string email = "";
        string product_model = "";
        /// <summary>
        /// Stays true until the list is built, which needs stored credentials, so returning from
        /// the login page retries the build while returning from a child page keeps the existing
        /// list.
        /// </summary>
        bool firstTimeAppearing = true;
        bool firstTimeForWidth = true;
        /// <summary>
        /// Cleared after the first appearance that passes the permission step, so the prompt is not
        /// repeated; a refusal pops the page before this is cleared.
        /// </summary>
        bool firstTimeAuth = true;


        /// <summary>
        /// The constructor used sets one of these two lists, and OnAppearing checks folderTagList
        /// first to choose folder mode or tag mode.
        /// </summary>
        List<FolderTagInfo> folderTagList;
        List<string> tagIdList;

        IProgressDialog activityIndicator;
        CustomListView DocumentationListView;

        public const string ManualGuideTagId = "0a283a7a-3028-e611-bdf8-061af56289a5";
        public const string LanguageEnglishTagId = "973eee5b-3028-e611-bdf8-061af56289a5";
        public const string DatasheetTagId = "03283a7a-3028-e611-bdf8-061af56289a5";
        public const string ReleaseNotesTagId = "0e283a7a-3028-e611-bdf8-061af56289a5";

        /// <summary>
        /// Folder-mode constructor; an empty product_model falls back to the selected product
        /// family when that family is non-empty.
        /// </summary>
        public DocumentationTagPage(string pageTitle, string product_model, List<FolderTagInfo> folderTagList) {
            InitializeComponent();
            Title = pageTitle;
            if (product_model == "" && App.SelectedProductType.family != "") { product_model = App.SelectedProductType.family; }
            this.product_model = product_model;
            this.folderTagList = folderTagList;
        }

        /// <summary>
        /// Tag-mode constructor, used when a folder row is tapped; the array is copied into a List
        /// because the URL builder takes one.
        /// </summary>
        public DocumentationTagPage(string folderName, string product_model, string[] tagIdList) {
            InitializeComponent();
            Title = folderName;
            if (product_model == "" && App.SelectedProductType.family != "") { product_model = App.SelectedProductType.family; }
            this.product_model = product_model;
            this.tagIdList = new List<string>(tagIdList);
        }

        protected override async void OnAppearing() {
            base.OnAppearing();
            //storage permission is requested only below Android 13
            if (firstTimeAuth && DeviceInfo.Platform == DevicePlatform.Android && DeviceInfo.Version.Major < 13) {
                bool isAuth = await RequestPermissionClass.RequestPermission(new PermissionType[] { PermissionType.storage }, this);
                if (!isAuth) {
                    await Navigation.PopAsync();
                    return;
                }
            }
            firstTimeAuth = false;

            Debug.WriteLine("DocumentationTagPage: product_model = " + product_model);


            // The dialog is created on the first appearance and reused with its title reset on
            // later ones.
            if (activityIndicator == null) {
                activityIndicator = UserDialogs.Instance.Loading("Checking Internet connection...");
            }
            else {
                activityIndicator.Title = "Checking Internet connection...";
                activityIndicator.Show();
            }
            // The connection check runs on every appearance, even after the list is built, and a
            // failed check pops the page.
            bool isInternetConnection = await DependencyService.Get<IWifiSettingsService>().CheckInternetConnectionAsync();

            activityIndicator.Hide();

            if (!isInternetConnection) {
                if (activityIndicator.IsShowing) { // for taking upload status
                    activityIndicator.Hide();
                }
                await AlertsClass.AlertInternetConnection(this, "", "");
                await Navigation.PopAsync();
            }
            else {
                if (firstTimeAppearing) {
                    // An empty string in any of the three credentials counts as not logged in.
                    DatabaseHandler.PartnersPortalCredentialsHandler.GetUserCredentials(out user, out password, out email);
                    //check for login info
                    if (user != "" && password != "" && email != "") {
                        firstTimeAppearing = false;
                        // The list view is created once; this block runs only while
                        // firstTimeAppearing is true, so the view is added to ListLayout a single
                        // time.
                        if (DocumentationListView == null) {
                            DocumentationListView = new CustomListView {
                                BackgroundColor = Color.Transparent,
                                SeparatorHeight = 0,
                                HorizontalOptions = LayoutOptions.FillAndExpand,
                                VerticalOptions = LayoutOptions.FillAndExpand,
                                ItemTemplate = new DataTemplate(typeof(DocumentationCell))
                            };
                        }


                        List<asset_item> all_elements = new List<asset_item>();
                        bool noDocFound = false;
                        // Folder mode: each FolderTagInfo becomes a black folder row, with no
                        // network call.
                        if (folderTagList != null) {
                            foreach (FolderTagInfo item in folderTagList) {
                                all_elements.Add(new asset_item {
                                    isFolder = true,
                                    title = item.title,
                                    tags = item.tagIDList.ToArray(),
                                    color = Color.Black
                                });
                            }
                        }
                        else if (tagIdList != null) {
                            // Tag mode: a new loading dialog is shown for the fetch and stored in
                            // activityIndicator.
                            activityIndicator = UserDialogs.Instance.Loading("Loading Assets. Please wait...");

                            // Assume no documents until a non-empty items array arrives, so empty
                            // replies and thrown errors end the same way.
                            noDocFound = true;
                            try {
                            // The fetch and deserialization run off the UI thread; awaiting
                            // Task.Run rethrows any exception from inside, so the catch below
                            // receives it.
                            await Task.Run(async () => {
                                string res = await GetListOfTagFileJSON(tagIdList, 0);
                                Debug.WriteLine("tag file json: " + res);

                                asset_list asset_list = JsonConvert.DeserializeObject<asset_list>(res);

                                // Deserializing assumes the response is JSON with an items array;
                                // a null or malformed reply throws inside Task.Run, and the catch below
                                // counts it as no documents found.
                                if (asset_list.items.Length > 0) {
                                    noDocFound = false;
                                    foreach (asset_item item in asset_list.items) {
                                        Console.WriteLine("asset item:" + item.title + " tag:" + item.tags);
                                        // Marking each asset as a PDF makes a tap open PDFPage
                                        // instead of another tag page.
                                        item.isPdf = true;
                                        item.color = Color.Green;
                                    }
                                    // Replaces the empty list with the fetched assets in the order
                                    // the server returned them.
                                    all_elements = new List<asset_item>(asset_list.items);
                                    activityIndicator.Hide();
                               }

                            });
                            }
                            catch (Exception ex) {
                                Debug.WriteLine("tag file json error: " + ex.Message);
                                noDocFound = true;
                            }

                            activityIndicator.Hide();
                            if (noDocFound) { // is only false if there are any PDFs for the selected tag - if none then give an alert and return
                                await DisplayAlert("Warning", "No documents were found for the selected category", "OK");
                                await Navigation.PopAsync();
                                return;
                            }
                        }

                        // Both modes end here with one list of rows; the tap handler is attached
                        // once because this block runs only on the first successful appearance.
                        DocumentationListView.ItemsSource = all_elements;
                        DocumentationListView.HasUnevenRows = true;
                        DocumentationListView.ItemTapped += DocumentationListView_ItemTapped;

                        ListLayout.Children.Add(DocumentationListView);
                    }
                    else {
                        // Cancel sends the user home; Login pushes the login page unless a tap is
                        // already being handled, and firstTimeAppearing stays true so the list is
                        // built when this page reappears.
                        if (!(await DisplayAlert("Missing Credentials", "Please log into the Partner Portal to continue", "Login", "Cancel"))) {
                            NavigationClass.GoToHomePage(this);
                        }
                        else {
                            if (CheckIfAlreadyTapped()) {
                                return;
                            }
                            //goto partnersportalpage
                            await Navigation.PushAsync(new PartnersPortalLoginPage());
                        }
                    }

                }
            }
        }

        /// <summary>
        /// Returns when nothing is selected, then clears the selection so the same row can be
        /// tapped again later; CheckIfAlreadyTapped blocks a second tap while one is handled.
        /// </summary>
        async void DocumentationListView_ItemTapped(object sender, ItemTappedEventArgs e) {
            if (((CustomListView)sender).SelectedItem == null) {
                return;
            }
            ((CustomListView)sender).SelectedItem = null;
            if (CheckIfAlreadyTapped()) {
                return;
            }
            asset_item doc_item = (asset_item)e.Item;
            Debug.WriteLine("[document item][" + ((doc_item.isFolder) ? "folder" : "file") + "](" + doc_item.id + ") " + doc_item.title);

            //OPEN DOCUMENT FILE

            if (doc_item.isPdf) {
                // PDF rows open the asset by id; folder rows open this page in tag mode with the
                // row's tags, which for folder rows came from FolderTagInfo.tagIDList.
                await Navigation.PushAsync(new PDFPage(Title, product_model, doc_item.id.ToString()));
            }
            else {
                await Navigation.PushAsync(new DocumentationTagPage(doc_item.title, product_model, doc_item.tags as string[]));
            }
        }

        const string AssetsUrl = "/api/v1/assets";
        const string AllTagsURL = "/api/v1/tags";


        /// <summary>
        /// Page size sent as maxResults; GetListOfTagFileJSON is called here only with a skip of 0,
        /// so at most this many assets are listed.
        /// </summary>
        const int maxAssetsReturnedByDAM_PerSearch = 500;

        /// <summary>
        /// Wraps each tag in its own one-element array and URL-encodes the JSON, e.g. tags a and b
        /// with skip 0 give
        /// /api/v1/assets?maxResults=500&amp;tags=%5B%5B%22a%22%5D%2C%5B%22b%22%5D%5D; a skip of
        /// 500 inserts &amp;skipResults=500 before &amp;tags.
        /// </summary>
        public string CreateDAMUrlForDocumentationFilesRequest(List<string> tagIdList, int numAssetsToSkip) {
            List<string[]> tagListList = new List<string[]>();
            foreach (string tag in tagIdList) {
                tagListList.Add(new string[] { tag });
            }
            string encodedTags = JsonConvert.SerializeObject(tagListList);
            encodedTags = WebUtility.UrlEncode(encodedTags);
            string skipAssets = numAssetsToSkip > 0 ? string.Format("&skipResults={0}", numAssetsToSkip) : string.Empty;

            return string.Format("{0}?maxResults={1}{2}&tags={3}", AssetsUrl, maxAssetsReturnedByDAM_PerSearch, skipAssets, encodedTags);
        }




        /// <summary>
        /// Used for every asset request from this page; GetListOfTagFileJSON returns whatever text
        /// it yields for the built URL.
        /// </summary>
        IJsonTokenHandler jsonTokenHandler = new TestableJsonTokenHandler();

        async Task<string> GetListOfTagFileJSON(List<string> tagIdList, int toSkipAssets) {
            string url = CreateDAMUrlForDocumentationFilesRequest(tagIdList, toSkipAssets);

            string text = await jsonTokenHandler.RequestToDamSafe(url);
            return text;
        }

        /// <summary>
        /// Row template set as the list's ItemTemplate; every row gets a new
        /// DocumentationListContentView.
        /// </summary>
        public class DocumentationCell : ViewCell { //Custom cell
            public DocumentationCell() {
                View = new DocumentationListContentView();
            }
        }
    }
}
