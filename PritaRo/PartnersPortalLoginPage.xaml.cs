/*
 * Runs the Partner Portal login screen. The login button passes the typed username and password to
 * UserCredentials, which validates them, checks them with the portal and reports a status that is
 * shown as an alert. On success the LMS username and flag are copied into static fields of
 * MainProductPage and ManagePartnerPortalAccountPage. The page then either pops itself or, when it
 * was opened from the menu with a next-page name, launches that page from the root menu. On first
 * appearance the stored username is filled in, and a logout toolbar item may be added whose Logout
 * handler deletes the stored credentials.
 */
using Acr.UserDialogs;
using PritaRo.SourceCode.DependencyService;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PritaRo
{
    public partial class PartnersPortalLoginPage : CustomContentPage
    {
        /// <summary>
        /// Passed to UserCredentials as its progress callback. True opens a new loading dialog and
        /// keeps it in progressDialog, and false hides that dialog, so a false call expects an
        /// earlier true call to have set it.
        /// </summary>
        public void ActivityIndicatorEnabled(bool enable, string message)
        {
            if (enable)
            {
                progressDialog = UserDialogs.Instance.Loading(message);
            }
            else
            {
                progressDialog.Hide();
            }
        }

        IProgressDialog progressDialog;

        public PartnersPortalLoginPage( string _nextPageAfterLogin = "")
        {
            InitializeComponent();

            nextPageAfterLogin = _nextPageAfterLogin;

            LoginButton.IsEnabled = true;

            LoginButton.Clicked += async (sender, e) =>
            {
                // A new UserCredentials is built on every tap from the current entry texts, so an
                // edited field is checked afresh each time.
                UserCredentials credentials = new UserCredentials(new DependencyServiceWrapper(),
                        new TestableJsonTokenHandler(), new TestablePartnersPortalCredentialsHandler(), new TestableUserExperienceUtilities(),
                        ActivityIndicatorEnabled,
                        UserNameEntry.Text,
                        PasswordEntry.Text);

                await credentials.VerifyCredentialsCorrectness();

                var (status, descriptionText, credentialStatus) = credentials.GetCredentialsStatusAndDescription();

                // An internet failure gets the shared connection alert instead of the status text,
                // because GetCredentialsStatusAndDescription has no message of its own for that
                // status.
                if (credentialStatus != UserCredentials.CredentialsCheck.InternetConnectionError)
                {
                    await DisplayAlert(status, descriptionText, "OK");
                }
                else
                {
                    await AlertsClass.AlertInternetConnection(this);
                }
                if (credentialStatus == UserCredentials.CredentialsCheck.OK)
                {
                    var (lmsUsername, lmsStatusEnabled) = credentials.GetLmsUsernameAndStatus();

                    MainProductPage.lmsId = lmsUsername;
                    ManagePartnerPortalAccountPage.lmsEnabled = lmsStatusEnabled;

                    // The LMS values are stored before this check, so a repeated tap still updates
                    // them even when navigation is skipped.
                    if( CheckIfAlreadyTapped() ) return;

                    if (ForMenuPage)
                    {
                        // With a next-page name the login page is not popped. Only the email list
                        // signup name is handled, and only when the saved main page is a RootPage
                        // with a menu page.
                        if (nextPageAfterLogin != "")
                        {
                            if (App.savedMainPage is RootPage && (App.savedMainPage as RootPage).MainMenuPage != null )
                            {
                                if ( nextPageAfterLogin == "Sign Up for Email List" )
                                {
                                    (App.savedMainPage as RootPage).MainMenuPage.LaunchMenuPage( new GenericWebPage("Email List Signup", "https://signup.vendor.example/email-list" ));
                                }
                            }
                        }
                        else
                        {
                            await Navigation.PopAsync();
                        }

                        if (App.savedMainPage is RootPage && (App.savedMainPage as RootPage).MainMenuPage != null)
                        {
                            (App.savedMainPage as RootPage).MainMenuPage.RefreshLoginStatus();
                        }
                    }
                    else
                    {
                        await Navigation.PopAsync();
                    }

                }
            };
        }

        private string nextPageAfterLogin = "";
        public async void Logout()
        {
            DatabaseHandler.PartnersPortalCredentialsHandler.DeleteUserCredentials();
            UserNameEntry.Text = "";
            PasswordEntry.Text = "";
            ToolbarItems.Clear();
            await DisplayAlert("Logout Succesful", "Correctly logged out of the Partner Portal", "OK");
        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }
        bool firstTimeAppearing = true;
        protected override void OnAppearing()
        {
            base.OnAppearing();

            MainScrollView.VerticalIndicator = ScrollBarVisibility.Always;

            if (firstTimeAppearing)
            {
                double width = LoginButton.Width;
                width *= 1.4;
                LoginButton.WidthRequest = width;

                string username;
                string password;
                string userData;

                DatabaseHandler.PartnersPortalCredentialsHandler.GetUserCredentials(out username,out password, out userData);

                if (username == "")
                {
                    password = string.Empty;
                }
                
                UserNameEntry.Text = username;
                PasswordEntry.Text = string.Empty;
               
                if (NavigationClass.CheckIfParentIsRoot(this) && username != "" && password != "")
                {
                    var logoutToolbarItem = new ToolbarItem("", ImagesUtility.GetImageFullPath("logout"), Logout, ToolbarItemOrder.Primary, 0);
                    ToolbarItems.Add(logoutToolbarItem);
                }
            }
            firstTimeAppearing = false;
        }
    }
}
