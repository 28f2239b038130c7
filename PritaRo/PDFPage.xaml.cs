/*
 * Downloads one documentation asset by id and shows it, after the same storage-permission and
 * stored-credential checks used by the documentation list page. The first appearance with
 * credentials asks the asset server for a download address. On Android a platform service opens
 * that address as a PDF and its path is stored on App; elsewhere the address is shown in a web
 * page. Later appearances pop this page while ForceGoBack is set, so leaving the viewer returns to
 * the list.
 */
using System;
using Xamarin.Forms;
using PritaRo;
using Xamarin.Forms.Xaml;
using System.Net.Http;
using System.Diagnostics;
using PdfSharpCore.Pdf.IO;
using Acr.UserDialogs;
using Newtonsoft.Json;
using ContentPage = Xamarin.Forms.ContentPage;
using Xamarin.Essentials;

namespace PritaRo {
    public partial class PDFPage : CustomContentPage {
        IProgressDialog activityIndicator;

        bool firstTime = true;
        string user = "";
        string password = "";
        string email = "";
        string product_model = "";
        string document_id = "";
        bool firstTimeAppearing = true;
        bool firstTimeForWidth = true;
        bool firstTimeAuth = true;


        /// <summary>
        /// When true, any appearance after the first credentialed one pops this page, so backing
        /// out of the viewer also leaves this page.
        /// </summary>
        public bool ForceGoBack = true;
        public PDFPage(string pageTitle,string product_model, string id) {
            InitializeComponent();
            Title = pageTitle;
            // An empty product_model falls back to the selected product family when that family is
            // non-empty.
            if(product_model=="" && App.SelectedProductType.family != ""){  product_model =App.SelectedProductType.family;  }
            this.product_model = product_model;
            document_id = id;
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




            // Runs on appearances after the first credentialed one; the pop is queued on the main
            // thread rather than awaited inside OnAppearing.
            if (!firstTimeAppearing) {
                if (ForceGoBack) {
                    Device.BeginInvokeOnMainThread(async () => {
                        await Navigation.PopAsync();
                    });
                }
                return;
            }
            // An empty string in any of the three credentials counts as not logged in, and
            // firstTimeAppearing then stays true so the download runs after login.
            DatabaseHandler.PartnersPortalCredentialsHandler.GetUserCredentials(out user, out password, out email);

            //check for login info
            if (user != "" && password != "" && email != "") {
                firstTimeAppearing = false;
                // An empty or null id skips the download but still marks the first appearance as
                // done.
                if (document_id != "" && document_id != null) {
                    Debug.WriteLine("Source PDF= " + document_id);
                    activityIndicator = UserDialogs.Instance.Loading("Downloading PDF. Please wait...");
                    string uri = await JsonTokenHandler.RequestToDamSafe("/api/v1/assets/" + document_id + "/download");
                    Debug.WriteLine("target = " + uri);
                    // A null reply, or one shorter than 10 characters, counts as a failed request;
                    // ResetTappedStatus lets a row be tapped again.
                    if (uri == null || (uri != null && uri.Length < 10)) {
                        activityIndicator.Hide();
                        await AlertsClass.AlertInternetConnection(this, product_model, "");
                        ResetTappedStatus();
                        return;
                    }
                    // Drops the first and last character, e.g. a 12-character reply keeps its 10
                    // inner characters.
                    uri = uri.Substring(1, uri.Length - 2);

                    if (DeviceUtility.DeviceFamily == DeviceFamily.Android) {
                        try {
                            activityIndicator.Hide();
                            activityIndicator = UserDialogs.Instance.Loading("Loading Document. Please wait...");

                            // A null path is reported as a connection problem and leaves the page
                            // open.
                            var pdfPath = await DependencyService.Get<IDeviceInfoService>().OpenPdf(uri);
                            activityIndicator.Hide();
                            if (pdfPath == null) {
                                await AlertsClass.AlertInternetConnection(this, product_model, "");
                                return;
                            }
                            // The opened file's path and its MIME type are stored on App.
                            App.targetUri = pdfPath;
                            App.targetType = "application/pdf";
                        }
                        catch (Exception ex) {
                            // Any exception while opening shows its message, then pops the page.
                            activityIndicator.Hide();
                            await DisplayAlert("Warning", "An error occured while loading the document :" + ex.Message, "OK");
                            await Navigation.PopAsync();
                        }

                    } else {
                        // Non-Android platforms open the address in a web page; returning from it
                        // triggers the ForceGoBack pop above.
                        activityIndicator.Hide();
                        await Navigation.PushAsync(new GenericWebPage(Title, uri) { disablePrev = true }); // remove the back/forward buttons for WUE / others
                    } 
                }
            }
            else {
                // Cancel sends the user home; Login pushes the login page unless a tap is already
                // being handled.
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

        protected override void OnDisappearing() {
            base.OnDisappearing();
        }
    }
}
