using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xunit;

namespace PritaRo.Tests
{
    public class SystemPlanningTests
    {
        /// <summary>
        /// The URL the tool page must keep as its source, and the one the web log must show
        /// answered with 200.
        /// </summary>
        const string Tool = "https://storagetool.example/app.html";

        static void Type(Page page, string entry, string text) => Phone.OnMain(() => page.FindByName<Entry>(entry).Text = text);

        /// <summary>The first alert starting with this text shown once the action has run (a TimeoutException if none comes).</summary>
        static string Alert(Action act, string start) => Phone.Printed(act, l => l.Count > 0, start).FirstOrDefault() ?? throw new TimeoutException("no " + start);

        static List<string> Mail() { lock (Phone.Web) return Phone.Web.Mail.ToList(); }

        static SystemDesignToolLoginPage Login(out Page menu)
        {
            menu = Phone.Open(null, "System Planning");
            Phone.SelectRow(menu, "Design Tool Account");
            return Phone.WaitFor<SystemDesignToolLoginPage>();
        }

        [Fact]
        public void TheSolutionRowsOpenTheWebPagesTheyName()
        {
            var menu = Phone.Open(null, "System Planning");
            foreach (var (row, title, url) in new[] {
                ("Retail", "Retail Solution", "https://www.vendor.example/solutions/retail/build-your-solution.aspx"),
                ("Banking", "Financial Solution", "https://www.vendor.example/solutions/financial/build-your-solution.aspx"),
                ("Third-Party", "Third-Party Support", "https://www.vendor.example/partners/integrations/integration-partners.aspx") })
            {
                Page page = null;
                // A row counts as loaded once the web log shows its URL answered, with any status
                // after "->", and the loading dialog was hidden.
                Func<List<string>, bool> loaded = l => l.Any(x => x.StartsWith("web: " + url + " -> ")) && l.Contains("loading hidden: Please wait...");
                Assert.True(loaded(Phone.Printed(() => { Phone.SelectRow(menu, row); page = Phone.WaitFor(p => p is GenericWebPageNoRotation); }, loaded)));
                Assert.Equal(title, page.Title);
                // Pops back to the menu and waits for it before the next row, so that SelectRow
                // acts on the menu.
                Phone.OnMain(() => page.Navigation.PopAsync());
                Phone.WaitFor(p => p == menu);
            }
        }

        [Fact]
        public void TheDesignToolLoginRefusesAnEmptyFieldAndAWrongPasswordAndKeepsAGoodLogin()
        {
            // Clearing stored design tool credentials means the saved login checked at the end
            // comes from this test.
            Phone.OnMain(() => { DatabaseHandler.SystemDesignToolCredentialsHandler.DeleteUserCredentials(); return 0; });
            var login = Login(out var menu);
            Type(login, "EmailEntry", "installer@example.com");
            // With only the email filled, the generic Error alert asks for both fields.
            Assert.Contains("Please Provide Email and Password", Alert(() => Phone.Tap(login, "Login"), "alert: Error"));

            Type(login, "PasswordEntry", "Guru-9999");
            Alert(() => Phone.Tap(login, "Login"), "alert: Authentication Error");

            Type(login, "PasswordEntry", "Guru-1234");
            Alert(() => Phone.Tap(login, "Login"), "alert: Login Succesful");
            Phone.WaitFor(p => p == menu);
            Phone.SelectRow(menu, "Design Tool Account");
            // A new login page, distinct from the first, shows the saved email and password, so a
            // good login is kept.
            var again = (SystemDesignToolLoginPage)Phone.WaitFor(p => p is SystemDesignToolLoginPage && p != login);
            Assert.Equal("installer@example.com", Phone.OnMain(() => again.FindByName<Entry>("EmailEntry").Text));
            Assert.Equal("Guru-1234", Phone.OnMain(() => again.FindByName<Entry>("PasswordEntry").Text));
        }

        [Fact]
        public void ASignedUpUserCanLogIn()
        {
            var email = "planner." + Guid.NewGuid().ToString("N").Substring(0, 8) + "@example.com";
            var login = Login(out var menu);
            Phone.Tap(login, "Not Yet Registered?");
            var signUp = Phone.WaitFor<SystemDesignToolSignUpPage>();
            Type(signUp, "UserNameEntry", "Ana Reyes");
            Type(signUp, "EmailEntry", "installer@example.com");
            Type(signUp, "PasswordEntry", "Plan");
            // A four-character password is refused for its length.
            Assert.Contains("5 characters or more", Alert(() => Phone.Tap(signUp, "Create User"), "alert: Error"));

            // (a quote in the password goes to the login as JSON)
            Type(signUp, "PasswordEntry", "Plan\"5678");
            // With a long enough password, the already registered address reaches the service and
            // is refused there.
            Assert.Contains("The e-mail address is already registered.", Alert(() => Phone.Tap(signUp, "Create User"), "alert: Registration Failed"));

            Type(signUp, "EmailEntry", email);
            Alert(() => Phone.Tap(signUp, "Create User"), "alert: Operation Succesful");
            Phone.WaitFor(p => p == menu);
            // Success mails a welcome to the new address; the address is then prefilled on the
            // next login page.
            Assert.Contains(Mail(), m => m.StartsWith("To: " + email + "\nSubject: Welcome"));

            Phone.SelectRow(menu, "Design Tool Account");
            login = (SystemDesignToolLoginPage)Phone.WaitFor(p => p is SystemDesignToolLoginPage && p != login);
            Assert.Equal(email, Phone.OnMain(() => login.FindByName<Entry>("EmailEntry").Text));
            // No password is typed here: the login succeeds with what the page already holds.
            Alert(() => Phone.Tap(login, "Login"), "alert: Login Succesful");
        }

        [Fact]
        public void AResetPasswordIsMailedAndLogsIn()
        {
            var member = "reset." + Guid.NewGuid().ToString("N").Substring(0, 8) + "@example.com";
            lock (Phone.Web)
                Phone.Web.DesignMembers[member] = "Old-pass1";
            var login = Login(out _);
            Type(login, "EmailEntry", "not an address");
            Assert.Contains("Please provide a valid email address", Alert(() => Phone.Tap(login, "Forgot Password"), "alert: Error"));

            Type(login, "EmailEntry", "nobody@example.com");
            // A well-formed but unknown address passes the format check and fails at the service,
            // under a different alert title.
            Assert.Contains("Please verify email or your connection", Alert(() => Phone.Tap(login, "Forgot Password"), "alert: Error | Please verify"));

            Type(login, "EmailEntry", member);
            Alert(() => Phone.Tap(login, "Forgot Password"), "alert: Password Reset OK");
            var mail = Mail().Last(m => m.StartsWith("To: " + member + "\n"));
            // The new password is the text after the first "is " in the mail, minus trailing
            // periods; e.g. "... is Xy12." gives "Xy12".
            var password = mail.Substring(mail.IndexOf("is ") + 3).TrimEnd('.');
            Assert.NotEqual("Old-pass1", password);

            Type(login, "PasswordEntry", password);
            Alert(() => Phone.Tap(login, "Login"), "alert: Login Succesful");
        }

        [Fact]
        public void TheToolPageKeepsTheToolsUrlAndClosesItsLoadingDialogOnceLoaded()
        {
            var menu = Phone.Open(null, "System Planning");
            StorageToolBasePage tool = null;
            // Loaded means the tool URL answered 200 and every loading dialog shown has been
            // hidden, i.e. equal counts of shown and hidden lines.
            Func<List<string>, bool> loaded = l => l.Any(x => x.StartsWith("web: " + Tool + " -> 200")) && l.Count(x => x.StartsWith("loading shown")) == l.Count(x => x.StartsWith("loading hidden"));
            Assert.True(loaded(Phone.Printed(() => { Phone.SelectRow(menu, "System Design Tool"); tool = Phone.WaitFor<StorageToolBasePage>(); }, loaded)));
            Assert.Equal(Tool, Phone.OnMain(() => (tool.browser.Source as UrlWebViewSource)?.Url));
            // The tool page opens without a SystemDesignToolMainPage in the navigation stack.
            Assert.DoesNotContain(Phone.OnMain(() => tool.Navigation.NavigationStack.ToList()), p => p is SystemDesignToolMainPage);
        }
    }
}
