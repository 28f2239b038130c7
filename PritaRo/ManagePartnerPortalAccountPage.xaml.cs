/*
 * A page that lists Partner Portal account actions and acts on the row the user taps.
 * RefreshLoginStatus rebuilds the list from the stored credentials and ForMenuPage, and the
 * ItemSelected handler dispatches on the row title. In menu mode LaunchMenuPage swaps the app's
 * root detail page; otherwise it pushes onto the current navigation stack. On the first
 * OnAppearing the page works out the LMS status, from the stored flag or by looking up the
 * contact's LMS user name, and saves it. The user, password and email fields are overwritten by
 * every credential read, and lmsEnabled and MainProductPage.lmsId are static and shared beyond
 * this page.
 */
namespace PritaRo
{
    using Acr.UserDialogs;
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net.Http;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ManagePartnerPortalAccountPage : CustomContentPage
    {
        private IProgressDialog activityIndicator;
        private bool manageAlerts = false;
        private bool userExperience = false;
        /// <summary>
        /// Set when a logged-out user agrees to log in before email signup; OnAppearing consumes it
        /// when the page shows again.
        /// </summary>
        private bool goToSignUp = false;
        private string user = "";
        private string password = "";
        private string email = "";
        /// <summary>
        /// True until the first OnAppearing finishes, so the black background, layout changes and
        /// LMS lookup run once per page instance.
        /// </summary>
        private bool firstTimeForWidth = true;
        /// <summary>
        /// Keeps the close button from the last LaunchMenuPage call so its Clicked handler can be
        /// detached before a new one is made.
        /// </summary>
        private ToolbarItem closePageButton = null;
        private bool showLMS = false;
        public static bool lmsEnabled = false;
        private bool loggedIn = false;
        private bool firstTime = true;

        public ManagePartnerPortalAccountPage()
        {
            InitializeComponent();

            // Setting SelectedItem back to null at the end of this handler raises ItemSelected
            // again with a null item, which the first check ignores.
            PPListView.ItemSelected += async (sender, e) =>
            {
                if (e.SelectedItem == null)
                {
                    return;
                }

                // Repeat taps are dropped while the tapped state is held. Branches release it
                // through ResetTappedStatus, either directly or via LaunchMenuPage.
                if (CheckIfAlreadyTapped())
                {
                    return;
                }

                // The switch matches these exact titles from RefreshLoginStatus and has no default
                // case, so renaming a title in only one place makes that row do nothing.
                string selection = (e.SelectedItem as ForListClass).title;

                // Clearing the selection lets the same row be tapped again.
                PPListView.SelectedItem = null;

                switch (selection)
                {
                    case "Logout":
                        UserNameLabel.Text = "Not logged in";

                        // Credentials are read before they are deleted so the alert can name the
                        // user who logged out.
                        DatabaseHandler.PartnersPortalCredentialsHandler.GetUserCredentials(out user, out password, out email);
                        DatabaseHandler.PartnersPortalCredentialsHandler.DeleteUserCredentials();
                        lmsEnabled = false;

                        // Clearing the cached LMS id means a later first appearance requests the
                        // contact details again instead of reusing this user's id.
                        MainProductPage.lmsId = "";

                        await DisplayAlert("Logout Successful", "Correctly logged out of the Partner Portal as user: " + user, "OK");

                        // In menu mode the flyout closes and the detail returns home.
                        // RefreshLoginStatus below then turns Logout into Login and drops Manage
                        // Alerts.
                        if (ForMenuPage && App.savedMainPage is RootPage)
                        {
                            (App.savedMainPage as RootPage).IsPresented = false;
                            (App.savedMainPage as RootPage).ResetToHomePage();
                            RefreshLoginStatus();
                        }

                        RefreshLoginStatus();

                        ResetTappedStatus();
                        break;

                    case "Home":
                        // Home is added to the list only in menu mode, so this check mainly guards
                        // the RootPage casts.
                        if (ForMenuPage && App.savedMainPage is RootPage)
                        {
                            (App.savedMainPage as RootPage).IsPresented = false;
                            (App.savedMainPage as RootPage).ResetToHomePage();
                            ResetTappedStatus();
                        }

                        break;

                    case "Login":
                        // Each navigation case follows the same rule: in menu mode the page
                        // replaces the root detail, otherwise it is pushed onto this page's stack.
                        if (ForMenuPage && App.savedMainPage is RootPage)
                        {
                            LaunchMenuPage(new PartnersPortalLoginPage(""));
                        }
                        else
                        {
                            await Navigation.PushAsync(new PartnersPortalLoginPage(""));
                        }
                        break;

                    case "Change Account Password":
                        if (ForMenuPage && App.savedMainPage is RootPage)
                        {
                            LaunchMenuPage(new ResetPasswordRequestPage(true));
                        }
                        else
                        {
                            await Navigation.PushAsync(new ResetPasswordRequestPage(true));
                        }
                        break;

                    case "Forgot Password":
                        if (ForMenuPage && App.savedMainPage is RootPage)
                        {
                            LaunchMenuPage(new ForgotPasswordRequestPage());
                        }
                        else
                        {
                            await Navigation.PushAsync(new ForgotPasswordRequestPage());
                        }
                        break;

                    case "Manage Account Information":
                        if (ForMenuPage && App.savedMainPage is RootPage)
                        {
                            // Only the menu-mode branch marks the details page with ForMenuPage =
                            // true.
                            LaunchMenuPage(new PartnerPortalDetailsPage() { ForMenuPage = true });
                        }
                        else
                        {
                            await Navigation.PushAsync(new PartnerPortalDetailsPage());
                        }
                        break;

                    case "Manage Alerts":
                        // The alerts and the user's subscriptions come from the partner profile
                        // service, in the json_main_class shape.
                        DatabaseHandler.PartnersPortalCredentialsHandler.GetUserCredentials(out user, out password, out email);
                        // Stays null on any failure, including a thrown request, a non-string
                        // reply or bad JSON, because the catch swallows the exception.
                        json_main_class alerts = null;
                        try
                        {
                            // Task.Run keeps the blocking HttpGet off the UI thread. Both
                            // credentials are escaped with EscapeDataString so an & or = inside
                            // the password cannot split the form body.
                            string reply = await System.Threading.Tasks.Task.Run(() => (string)DependencyService.Get<IStreamService>().HttpGet("https://partners.example/api/profile.asmx/GetAlerts", "", "", "",
                                "username=" + Uri.EscapeDataString(user) + "&password=" + Uri.EscapeDataString(password), 15000, false, "", "application/x-www-form-urlencoded", false));
                            alerts = JsonConvert.DeserializeObject<json_main_class>(reply);
                        }
                        catch (Exception)
                        {
                        }
                        // The tap is released before either outcome, so the row can be tapped
                        // again after the connection alert.
                        ResetTappedStatus();
                        // The null-conditional chain treats a missing reply, a missing d and a
                        // missing Alerts array the same way, showing the internet-connection
                        // alert.
                        if (alerts?.d?.Alerts == null)
                        {
                            await AlertsClass.AlertInternetConnection(this, "", "");
                        }
                        else if (ForMenuPage && App.savedMainPage is RootPage)
                        {
                            LaunchMenuPage(new ManageAlertsPartnerPortalPage(alerts.d.Alerts));
                        }
                        else
                        {
                            await Navigation.PushAsync(new ManageAlertsPartnerPortalPage(alerts.d.Alerts));
                        }
                        break;

                    case "Sign Up for Email List":
                        DatabaseHandler.PartnersPortalCredentialsHandler.GetUserCredentials(out user, out password, out email);

                        // A missing user, password or email counts as logged out, the same test
                        // RefreshLoginStatus uses.
                        if (user == "" || password == "" || email == "")
                        {
                            var login = await DisplayAlert("Login required", "To use this function it is necessary to login first. Do you want to login now?", "Yes", "No");

                            if (login)
                            {
                                // After a successful login the page reappears, and OnAppearing
                                // opens the signup page because of this flag.
                                goToSignUp = true;

                                if (ForMenuPage && App.savedMainPage is RootPage)
                                {
                                    LaunchMenuPage(new PartnersPortalLoginPage("Sign Up for Email List") { ForMenuPage = true });
                                }
                                else
                                {
                                    await Navigation.PushAsync(new PartnersPortalLoginPage(""));
                                }

                                break;
                            }
                            else
                            {
                                ResetTappedStatus();
                                break;
                            }
                        }


                        // Reached only when all three stored credentials are non-empty.
                        if (ForMenuPage && App.savedMainPage is RootPage)
                        {
                            LaunchMenuPage(new GenericWebPage("Email List Signup", "https://go.pardot.com/l/000000/email-list-signup"));
                        }
                        else
                        {
                            await Navigation.PushAsync(new GenericWebPage("Email List Signup", "https://go.pardot.com/l/000000/email-list-signup"));
                        }
                        break;

                    case "Using GURU":
                        // Using GURU, EULA and About are listed only in menu mode, so outside it
                        // these cases do nothing.
                        if (ForMenuPage && App.savedMainPage is RootPage)
                        {
                            LaunchMenuPage(new GenericWebPage("Overview", "https://www.vendor.example/support-downloads/technical-support/guru/collateral/"));
                        }

                        break;

                    case "EULA":
                        if (ForMenuPage && App.savedMainPage is RootPage)
                        {
                            LaunchMenuPage(new GenericWebPageNoRotation("About", "!!EulaPage"));
                        }

                        break;

                    case "About":
                        if (ForMenuPage && App.savedMainPage is RootPage)
                        {
                            LaunchMenuPage(new GenericWebPageNoRotation("About", "!!AboutPage"));
                        }
                        break;
                }

            };
        }

        /// <summary>
        /// Wraps the page in a CustomNavigationPage and makes it the detail of App.savedMainPage,
        /// so callers must first check that savedMainPage is a RootPage. With the as-casts, any
        /// other main page makes the next line throw a NullReferenceException.
        /// </summary>
        public void LaunchMenuPage(ContentPage page)
        {
            var navigation_page = new CustomNavigationPage(page)
            {
                MainTitle = page.Title,
                MainIcon = page.IconImageSource
            };

            // The title is copied to the navigation page as well as MainTitle.
            navigation_page.Title = page.Title;
            (App.savedMainPage as MasterDetailPage).Detail = navigation_page;
            (App.savedMainPage as RootPage).IsPresented = false;

            if (DeviceUtility.DeviceFamily == DeviceFamily.Android)
            {
                navigation_page.BarTextColor = Color.White;
            }

            ResetTappedStatus();

            // Detaching from the previous button leaves only one subscription per button; each
            // call makes a new button and adds it to the new page's toolbar.
            if (closePageButton != null)
            {
                closePageButton.Clicked -= ClosePageButton_Clicked;
            }

            closePageButton = new ToolbarItem { Text = "X", Order = ToolbarItemOrder.Primary, Priority = 1 };
            closePageButton.Clicked += ClosePageButton_Clicked;

            page.ToolbarItems.Add(closePageButton);

            // A handler is attached to each navigation page this creates, so the list can be
            // rebuilt when a matching page goes away.
            navigation_page.Disappearing += CustomNavPage_Disappearing;
        }

        private void CustomNavPage_Disappearing(object sender, EventArgs e)
        {
            CustomNavigationPage page = null;

            if (sender is CustomNavigationPage)
            {
                page = sender as CustomNavigationPage;
            }

            // The refresh runs only for navigation pages whose MainTitle, copied from the wrapped
            // page's Title, is exactly "Partner Portal".
            if (page != null && page.MainTitle == "Partner Portal")
            {
                RefreshLoginStatus();
            }
        }

        private void ClosePageButton_Clicked(object sender, EventArgs e)
        {
            // The close button returns the detail to home only when the main page is a RootPage.
            if (App.savedMainPage is RootPage)
            {
                (App.savedMainPage as RootPage).ResetToHomePage();
            }
        }

        /// <summary>
        /// Rebuilds the rows from the stored credentials. Logged in and in menu mode gives nine
        /// rows: Home, Logout, Change Account Password, Manage Account Information, Manage Alerts,
        /// Sign Up for Email List, Using GURU, EULA, About. Logged out outside menu mode gives
        /// four: Login, Forgot Password, Manage Account Information, Sign Up for Email List.
        /// </summary>
        public void RefreshLoginStatus()
        {
            loggedIn = false;
            DatabaseHandler.PartnersPortalCredentialsHandler.GetUserCredentials(out user, out password, out email);

            if (user == "" || password == "" || email == "")
            {
                loggedIn = false;
                UserNameLabel.Text = "Not logged in";
            }
            else
            {
                loggedIn = true;
                UserNameLabel.Text = "User: " + user;
            }
            // The shared static flag is reloaded from storage on every refresh, replacing any
            // value set elsewhere.
            lmsEnabled = DatabaseHandler.PartnersPortalCredentialsHandler.GetUserLMSStatus();

            List<ForListClass> source_list = new List<ForListClass>();

            if (ForMenuPage)
            {
                source_list.Add(new ForListClass() { title = "Home" });
            }

            if (!loggedIn)
            {
                source_list.Add(new ForListClass() { title = "Login" });
            }
            else
            {
                source_list.Add(new ForListClass() { title = "Logout" });
            }

            // This test looks only at the user name. A stored user with an empty password shows
            // both Login and Change Account Password.
            if (user == "")
            {
                source_list.Add(new ForListClass() { title = "Forgot Password" });
            }
            else
            {
                source_list.Add(new ForListClass() { title = "Change Account Password" });
            }

            source_list.Add(new ForListClass() { title = "Manage Account Information" });
            if (loggedIn)
            {
                source_list.Add(new ForListClass() { title = "Manage Alerts" });
            }
            source_list.Add(new ForListClass() { title = "Sign Up for Email List" });

            if (ForMenuPage)
            {
                source_list.Add(new ForListClass() { title = "Using GURU" });
                source_list.Add(new ForListClass() { title = "EULA" });
                source_list.Add(new ForListClass() { title = "About" });
            }

            // Manage Account Information and Sign Up for Email List are always added, so the list
            // is never empty. Only the first row gets notFirst 0 and only the last gets notLast 0;
            // every other row keeps the constructor's 1.
            if(source_list.Count > 0)
            {
                source_list.First<ForListClass>().notFirst = 0;
                source_list.Last<ForListClass>().notLast = 0;
            }

            PPListView.ItemsSource = source_list;
            PPListView.HasUnevenRows = true;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // Reset here and set again by RefreshLoginStatus below, before the pending-navigation
            // checks read it.
            loggedIn = false;

            if (firstTimeForWidth)
            {
                LayoutLogin.BackgroundColor = Color.Black;

                if (ForMenuPage)
                {
                    BottomLayoutParent.IsVisible = false;

                    if (DeviceUtility.DeviceFamily == DeviceFamily.Apple)
                    {
                        TopLayout.IsVisible = true;
                        if (App.AppearanceStyle == "Dark")
                        {
                            TopLayout.BackgroundColor = Color.Black;
                        }
                    }
                }

                // LMS status for the current user
                if (DatabaseHandler.PartnersPortalCredentialsHandler.GetUserLMSStatus())
                {
                    // A stored true flag skips the network lookup. A stored false is checked again
                    // on each new page instance.
                    lmsEnabled = true;
                }
                else
                {
                    // The loading dialog is hidden after the block whether or not the connection
                    // check passed.
                    activityIndicator = UserDialogs.Instance.Loading("Gathering information...", null, null, true, null);
                    activityIndicator.Show();

                    if (await DependencyService.Get<IWifiSettingsService>().CheckInternetConnectionAsync())
                    {
                        // An LMS id already cached in MainProductPage is reused; only an empty one
                        // triggers the contacts/me request.
                        if (MainProductPage.lmsId == "")
                        {
                            //Retrieve full contact details
                            string target = "";  // no filter param necessary
                            string result = await JsonTokenHandler.RequestToDamSafe("/api/v1/contacts/me", target, false);
                            
                            json_dam_details dam_details = null;

                            try
                            {
                                dam_details = JsonConvert.DeserializeObject<json_dam_details>(result);
                            }
                            catch (Exception)
                            {
                                dam_details = null;
                            }
                            
                            // Reset before the null checks, so a missing profile or lmsUserName
                            // leaves the id empty and skips the LMS status call.
                            MainProductPage.lmsId = "";

                            if (dam_details != null && dam_details.profile != null && dam_details.profile.lmsUserName != null)
                            {
                                MainProductPage.lmsId = dam_details.profile.lmsUserName;
                            }
                           
                        }

                        if (MainProductPage.lmsId != "")
                        {
                            // Without an LMS id, lmsEnabled keeps whatever value it already held.
                            lmsEnabled = await UserExperienceUtilities.GetLMSStatus(MainProductPage.lmsId);
                        }
                    }

                    activityIndicator.Hide();

                    // The result is saved so a true value takes the fast path on the next first
                    // appearance.
                    if (lmsEnabled)
                    {
                        DatabaseHandler.PartnersPortalCredentialsHandler.SetUserLMSEnabled(true);
                    }
                    else
                    {
                        DatabaseHandler.PartnersPortalCredentialsHandler.SetUserLMSEnabled(false);
                    }
                }
            }

            firstTimeForWidth = false;

            // Runs on every appearance, so returning from a login or details page shows the
            // current login state.
            RefreshLoginStatus();

            if (userExperience)
            {
                userExperience = false;

                if (loggedIn)
                {
                    await Navigation.PushAsync(new DashboardContentView());
                }
            }
            else if(goToSignUp)
            {
                // The flag is cleared before the login check, so a cancelled login does not reopen
                // signup on a later appearance.
                goToSignUp = false;

                if (loggedIn)
                {
                    await Navigation.PushAsync(new GenericWebPage("Email List Signup", "https://go.pardot.com/l/000000/email-list-signup"));
                }
            }

            // Bottom padding is added only on the first appearance, and only on a device the
            // service reports as an iPhone X.
            if (firstTime && DependencyService.Get<IDeviceInfoService>().IsIphoneX())
            {
                BottomLayoutParent.Padding = new Thickness(0, 0, 0, 20);
            }
            firstTime = false;
        }

        /// <summary>
        /// Shape of the GetAlerts reply; its Alerts array is passed to
        /// ManageAlertsPartnerPortalPage.
        /// </summary>
        public class json_main_class
        {
            public json_alerts_array_class d { get; set; }
        }

        public class json_alerts_array_class
        {
            public json_alert_class[] Alerts { get; set; }

            public class json_alert_class
            {
                public int Id { get; set; }
                public string Name { get; set; }
                public bool Subscribed { get; set; }
            }
        }

        /// <summary>
        /// Row model for PPListView. The constructor starts every row with an empty title and both
        /// edge markers at 1.
        /// </summary>
        public class ForListClass
        {
            public string title { get; set; }
            public int notLast { get; set; }
            public int notFirst { get; set; }

            public ForListClass()
            {
                title = "";
                notFirst = 1;
                notLast = 1;
            }
        }
    }
}
