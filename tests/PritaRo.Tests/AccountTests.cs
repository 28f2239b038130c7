using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xunit;

namespace PritaRo.Tests
{
    /// <summary>The partner-portal account through the slide-over menu.</summary>
    public class AccountTests
    {
        /// <summary>
        /// The root page's MainMenuPage is the menu whose list the tests read and select from.
        /// </summary>
        static ManagePartnerPortalAccountPage MenuPage => Phone.OnMain(() => ((RootPage)App.thisApp.MainPage).MainMenuPage);

        /// <summary>
        /// The rows depend on the login state: the tests expect a Login row when logged out and a
        /// Logout row when logged in.
        /// </summary>
        static List<string> MenuRows() => Phone.OnMain(() =>
            MenuPage.FindByName<ListView>("PPListView").ItemsSource.Cast<ManagePartnerPortalAccountPage.ForListClass>().Select(r => r.title).ToList());

        /// <summary>Opens the slide-over menu and taps one of its rows.</summary>
        static void Menu(string title)
        {
            // The menu is presented before waiting for its page, so WaitFor finds it showing.
            Phone.OnMain(() => ((RootPage)App.thisApp.MainPage).IsPresented = true);
            Phone.WaitFor<ManagePartnerPortalAccountPage>();
            Phone.OnMain(() =>
            {
                var list = MenuPage.FindByName<ListView>("PPListView");
                // Selecting the list item stands for the tap; First throws when no row has that
                // title, such as Logout while logged out.
                list.SelectedItem = list.ItemsSource.Cast<ManagePartnerPortalAccountPage.ForListClass>().First(r => r.title == title);
                // OnMain takes a function with a result, so this lambda returns a dummy 0.
                return 0;
            });
        }

        /// <summary>
        /// Only the stored user and e-mail are returned; the password is discarded.
        /// </summary>
        static (string user, string email) Stored() => Phone.OnMain(() =>
        {
            DatabaseHandler.PartnersPortalCredentialsHandler.GetUserCredentials(out var u, out _, out var e);
            return (u, e);
        });

        /// <summary>
        /// Forgetting the login and then restarting and going home makes the app start with no
        /// user, so later asserts do not depend on test order.
        /// </summary>
        static void LogOut()
        {
            Phone.ForgetLogin();
            Phone.Restart();
            Phone.Home();
        }

        /// <summary>Logs in through the menu's Login row; returns the alerts of each tap.</summary>
        static List<string> LogIn(string user, string password)
        {
            Menu("Login");
            // Each tap's alerts are returned, so callers can assert that exactly one alert
            // appeared.
            return Phone.LogIn(Phone.WaitFor<PartnersPortalLoginPage>(), user, password);
        }

        [Fact]
        public void LogInFromTheMenuIsKeptOverARestartAndLogOutEndsIt()
        {
            LogOut();
            try
            {
                // An empty password gives one alert and stores no user.
                Assert.Contains("must be not empty", Assert.Single(LogIn("installer@example.com", "")));
                Assert.Equal("", Stored().user);
                Assert.Contains("Login Succesful", Assert.Single(LogIn("installer@example.com", "Guru-1234")));
                // The restart shows that the login survives a new start of the app.
                Phone.Restart();
                Phone.Home();
                Assert.Equal("installer@example.com", Stored().user);
                Assert.Contains("Logout", MenuRows());
                Assert.Contains("Logout Successful", Assert.Single(Phone.Alerts(() => Menu("Logout"))));
                Assert.Equal("", Stored().user);
                Assert.Contains("Login", MenuRows());
            }
            finally { LogOut(); }
        }

        /// <summary>
        /// Each pair names an InputView on the page and the text to put in it.
        /// </summary>
        static void Fill(Page page, params (string name, string text)[] fields) => Phone.OnMain(() =>
        {
            foreach (var (name, text) in fields)
                page.FindByName<InputView>(name).Text = text;
            return 0;
        });

        [Fact]
        public void ForgotPasswordMailsAResetCode()
        {
            LogOut();
            Menu("Forgot Password");
            var forgot = Phone.WaitFor<ForgotPasswordRequestPage>();
            Fill(forgot, ("ResetEmailAddress", "nobody@example.com"));
            // An unknown address gives a single error alert that names the address.
            Assert.StartsWith("alert: Error | No account uses the e-mail address nobody@example.com. |", Assert.Single(Phone.Alerts(() => Phone.Tap(forgot, "Request Reset Code"))));
            Fill(forgot, ("ResetEmailAddress", "installer@example.com"));
            // The mail count is taken first, so Skip(mails) leaves only the mail this request
            // sent, which must hold the account's reset code.
            int mails = Phone.Web.Mail.Count;
            Assert.Contains("Success", Assert.Single(Phone.Alerts(() => Phone.Tap(forgot, "Request Reset Code"))));
            Assert.Contains(Phone.Web.Accounts["installer@example.com"].ResetCode, Phone.Web.Mail.Skip(mails).Single());

            // An address holding a '+' reaches the server as typed.
            Phone.Web.Accounts["installer+nvr@example.com"] = Phone.Web.Accounts["installer@example.com"];
            try
            {
                Menu("Forgot Password");
                // The earlier page is excluded, so the wait ends only on the newly opened page.
                var again = (ForgotPasswordRequestPage)Phone.WaitFor(p => p is ForgotPasswordRequestPage && p != forgot);
                Fill(again, ("ResetEmailAddress", "installer+nvr@example.com"));
                Assert.Contains("Success", Assert.Single(Phone.Alerts(() => Phone.Tap(again, "Request Reset Code"))));
            }
            finally { Phone.Web.Accounts.Remove("installer+nvr@example.com"); }
        }

        [Fact]
        public void ChangedPasswordLogsIn()
        {
            LogOut();
            try
            {
                LogIn("installer@example.com", "Guru-1234");
                Menu("Change Account Password");
                var change = Phone.WaitFor<ResetPasswordRequestPage>();
                // The fields get Guru-1234 and then Guru-5678 twice; the later login with
                // Guru-5678 shows the change took effect on the server.
                Fill(change, ("ResetEmailEntry", "Guru-1234"), ("ResetCodeEntry", "Guru-5678"), ("ResetPasswordEntry", "Guru-5678"));
                Assert.Contains("correctly changed", Assert.Single(Phone.Alerts(() => Phone.Tap(change, "Change Password"))));
                Assert.Contains("Logout Successful", Assert.Single(Phone.Alerts(() => Menu("Logout"))));
                Assert.Contains("Login Succesful", Assert.Single(LogIn("installer@example.com", "Guru-5678")));
            }
            finally
            {
                // The server password is reset so that other tests can still log in with
                // Guru-1234.
                Phone.Web.Accounts["installer@example.com"].Password = "Guru-1234";
                LogOut();
            }
        }

        [Fact]
        public void ProfileIsShownAndUpdated()
        {
            LogOut();
            var profile = Phone.Web.Accounts["installer@example.com"].Profile;
            // The job title is saved so the finally block can restore it on the shared profile.
            string job = (string)profile["jobTitle"];
            try
            {
                LogIn("installer@example.com", "Guru-1234");
                Menu("Manage Account Information");
                var details = Phone.WaitFor<PartnerPortalDetailsPage>();
                // Waits up to 20 seconds, in 50 ms steps, for the first name to show the profile's
                // value; if it never does, the loop just ends and the asserts below fail.
                for (var end = DateTime.Now.AddSeconds(20); DateTime.Now < end && Phone.OnMain(() => details.FindByName<Entry>("FirstNameEntry").Text) != (string)profile["firstName"]; System.Threading.Thread.Sleep(50)) { }
                Assert.Equal((string)profile["lastName"], Phone.OnMain(() => details.FindByName<Entry>("LastNameEntry").Text));
                Assert.NotEqual("Please select language", Phone.OnMain(() => details.FindByName<Label>("LanguageSelector").Text));
                Fill(details, ("JobTitleEntry", "Site lead"));
                // The button is clicked through SendClicked on the main thread rather than through
                // Phone.Tap.
                Assert.Contains("Update succesful", Assert.Single(Phone.Alerts(() => Phone.OnMain(() => { details.FindByName<Button>("UpdateButton").SendClicked(); return 0; }))));
                Assert.Equal("Site lead", (string)profile["jobTitle"]);
            }
            finally
            {
                profile["jobTitle"] = job;
                LogOut();
            }
        }

        [Fact]
        public void AlertSubscriptionsAreShownAndUpdated()
        {
            LogOut();
            var subscribed = Phone.Web.Accounts["installer@example.com"].Alerts;
            try
            {
                LogIn("installer@example.com", "Guru-1234");
                Menu("Manage Alerts");
                var alerts = Phone.WaitFor<ManageAlertsPartnerPortalPage>();
                // The seeded account has four alert types, with ids 1 and 3 subscribed.
                Assert.Equal(4, Phone.OnMain(() => alerts.boxesForAlert.Count));
                Assert.Equal(new[] { 1, 3 }, Phone.OnMain(() => alerts.boxesForAlert.Where(b => b.subscribed).Select(b => b.id).ToArray()));
                // Selects Software releases; after the second Update, id 2 is expected among the
                // server's subscriptions.
                Phone.Tap(Phone.Find<CustomLabel>(alerts, l => l.Text == "Software releases"));
                // The portal refuses the change once (the password was changed elsewhere); the next tap sends it again.
                Phone.Web.Accounts["installer@example.com"].Password = "Changed-1";
                // With the server password changed, the first Update raises one alert without
                // "updated".
                Assert.DoesNotContain("updated", Assert.Single(Phone.Alerts(() => Phone.Tap(alerts, "Update"))));
                Phone.Web.Accounts["installer@example.com"].Password = "Guru-1234";
                Assert.Contains("updated", Assert.Single(Phone.Alerts(() => Phone.Tap(alerts, "Update"))));
                Assert.Contains(2, subscribed);
            }
            finally
            {
                Phone.Web.Accounts["installer@example.com"].Password = "Guru-1234";
                // Removing id 2 restores the seeded subscriptions.
                subscribed.Remove(2);
                LogOut();
            }
        }

        [Fact]
        public void EmailListSignUpAboutAndEulaOpenFromTheMenu()
        {
            LogOut();
            try
            {
                LogIn("installer@example.com", "Guru-1234");
                Menu("Sign Up for Email List");
                Assert.Equal("Email List Signup", Phone.WaitFor<GenericWebPage>().Title);
                Menu("About");
                var about = Phone.WaitFor(p => p is GenericWebPageNoRotation && p.Title == "About");
                Menu("EULA");
                // About and EULA open the same page type, so the EULA wait excludes the About page
                // already found.
                Phone.WaitFor(p => p is GenericWebPageNoRotation && p != about);
            }
            finally { LogOut(); }
        }
    }
}
