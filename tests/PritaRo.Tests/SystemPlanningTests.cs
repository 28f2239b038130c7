using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Xamarin.Forms;
using Xunit;

namespace PritaRo.Tests
{
    /// <summary>The lines the phone prints (pages, alerts, loading dialogs, web loads) while this is alive.</summary>
    sealed class Printed : IDisposable
    {
        readonly List<string> lines = new List<string>();

        public Printed() => StandIn.Log.Printed += Add;

        void Add(string line) { lock (lines) lines.Add(line); }

        public void Dispose() => StandIn.Log.Printed -= Add;

        public List<string> Lines { get { lock (lines) return lines.ToList(); } }

        /// <summary>Waits until the lines so far pass the test.</summary>
        public void Until(Func<List<string>, bool> test)
        {
            for (var end = DateTime.Now.AddSeconds(20); !test(Lines); Thread.Sleep(50))
                if (DateTime.Now > end)
                    throw new TimeoutException("printed:\n" + string.Join("\n", Lines));
        }

        /// <summary>Waits for a line starting with this text, and returns it.</summary>
        public string WaitFor(string start)
        {
            Until(l => l.Any(x => x.StartsWith(start)));
            return Lines.First(x => x.StartsWith(start));
        }
    }

    public class SystemPlanningTests
    {
        const string Tool = "https://storagetool.example/app.html";

        static void Type(Page page, string entry, string text) => Phone.OnMain(() => page.FindByName<Entry>(entry).Text = text);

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
                using var printed = new Printed();
                Phone.SelectRow(menu, row);
                var page = Phone.WaitFor(p => p is GenericWebPageNoRotation);
                Assert.Equal(title, page.Title);
                printed.WaitFor("web: " + url + " -> ");
                printed.WaitFor("loading hidden: Please wait...");
                Phone.OnMain(() => page.Navigation.PopAsync());
                Phone.WaitFor(p => p == menu);
            }
        }

        [Fact]
        public void TheDesignToolLoginRefusesAnEmptyFieldAndAWrongPasswordAndKeepsAGoodLogin()
        {
            Phone.OnMain(() => { DatabaseHandler.SystemDesignToolCredentialsHandler.DeleteUserCredentials(); return 0; });
            var login = Login(out var menu);
            using var printed = new Printed();
            Type(login, "EmailEntry", "installer@example.com");
            Phone.Tap(login, "Login");
            Assert.Contains("Please Provide Email and Password", printed.WaitFor("alert: Error"));

            Type(login, "PasswordEntry", "Guru-9999");
            Phone.Tap(login, "Login");
            printed.WaitFor("alert: Authentication Error");

            Type(login, "PasswordEntry", "Guru-1234");
            Phone.Tap(login, "Login");
            printed.WaitFor("alert: Login Succesful");
            Phone.WaitFor(p => p == menu);
            Phone.SelectRow(menu, "Design Tool Account");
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
            using var printed = new Printed();
            Type(signUp, "UserNameEntry", "Ana Reyes");
            Type(signUp, "EmailEntry", "installer@example.com");
            Type(signUp, "PasswordEntry", "Plan");
            Phone.Tap(signUp, "Create User");
            Assert.Contains("5 characters or more", printed.WaitFor("alert: Error"));

            // (a quote in the password goes to the login as JSON)
            Type(signUp, "PasswordEntry", "Plan\"5678");
            Phone.Tap(signUp, "Create User");
            Assert.Contains("The e-mail address is already registered.", printed.WaitFor("alert: Registration Failed"));

            Type(signUp, "EmailEntry", email);
            Phone.Tap(signUp, "Create User");
            printed.WaitFor("alert: Operation Succesful");
            Phone.WaitFor(p => p == menu);
            Assert.Contains(Mail(), m => m.StartsWith("To: " + email + "\nSubject: Welcome"));

            Phone.SelectRow(menu, "Design Tool Account");
            login = (SystemDesignToolLoginPage)Phone.WaitFor(p => p is SystemDesignToolLoginPage && p != login);
            Assert.Equal(email, Phone.OnMain(() => login.FindByName<Entry>("EmailEntry").Text));
            Phone.Tap(login, "Login");
            printed.WaitFor("alert: Login Succesful");
        }

        [Fact]
        public void AResetPasswordIsMailedAndLogsIn()
        {
            var member = "reset." + Guid.NewGuid().ToString("N").Substring(0, 8) + "@example.com";
            lock (Phone.Web)
                Phone.Web.DesignMembers[member] = "Old-pass1";
            var login = Login(out _);
            using var printed = new Printed();
            Type(login, "EmailEntry", "not an address");
            Phone.Tap(login, "Forgot Password");
            Assert.Contains("Please provide a valid email address", printed.WaitFor("alert: Error"));

            Type(login, "EmailEntry", "nobody@example.com");
            Phone.Tap(login, "Forgot Password");
            Assert.Contains("Please verify email or your connection", printed.WaitFor("alert: Error | Please verify"));

            Type(login, "EmailEntry", member);
            Phone.Tap(login, "Forgot Password");
            printed.WaitFor("alert: Password Reset OK");
            var mail = Mail().Last(m => m.StartsWith("To: " + member + "\n"));
            var password = mail.Substring(mail.IndexOf("is ") + 3).TrimEnd('.');
            Assert.NotEqual("Old-pass1", password);

            Type(login, "PasswordEntry", password);
            Phone.Tap(login, "Login");
            printed.WaitFor("alert: Login Succesful");
        }

        [Fact]
        public void TheToolPageKeepsTheToolsUrlAndClosesItsLoadingDialogOnceLoaded()
        {
            var menu = Phone.Open(null, "System Planning");
            using var printed = new Printed();
            Phone.SelectRow(menu, "System Design Tool");
            var tool = Phone.WaitFor<StorageToolBasePage>();
            printed.WaitFor("web: " + Tool + " -> 200");
            printed.Until(l => l.Count(x => x.StartsWith("loading shown")) == l.Count(x => x.StartsWith("loading hidden")));
            Assert.Equal(Tool, Phone.OnMain(() => (tool.browser.Source as UrlWebViewSource)?.Url));
            Assert.DoesNotContain(Phone.OnMain(() => tool.Navigation.NavigationStack.ToList()), p => p is SystemDesignToolMainPage);
        }
    }
}
