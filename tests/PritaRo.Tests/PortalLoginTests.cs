/*
 * Drives the Partners Portal login through the headless UI and checks a refused and an accepted
 * attempt against the stored credentials. LogIn reaches the login page through the home page's
 * "Login" toolbar item, then hands that page to Phone.LogIn, which returns the alerts shown.
 */
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xunit;

namespace PritaRo.Tests
{
    public class PortalLoginTests
    {
        static List<string> LogIn(string user, string password)
        {
            var home = Phone.Home();
            // The toolbar item is activated inside Phone.OnMain; the lambda returns 0 only because
            // OnMain takes a value-returning function.
            Phone.OnMain(() => { ((IMenuItemController)home.ToolbarItems.First(t => t.Text == "Login")).Activate(); return 0; });
            return Phone.LogIn(Phone.WaitFor<PartnersPortalLoginPage>(), user, password);
        }

        [Fact]
        public void TheSeededAccountLogsInAndAWrongPasswordIsRefused()
        {
            // Forgetting the login before the restart makes the first attempt start logged out, so
            // that an empty stored user name can show the refusal was not saved.
            Phone.ForgetLogin();
            Phone.Restart();
            var refused = LogIn("installer@example.com", "wrong-pass");
            Assert.Single(refused);
            Phone.OnMain(() => { DatabaseHandler.PartnersPortalCredentialsHandler.GetUserCredentials(out var u, out _, out _); Assert.Equal("", u); return 0; });

            Assert.Contains("incorrect", refused[0]);

            var accepted = LogIn("installer@example.com", "Guru-1234");
            Assert.Contains("Login Succesful", Assert.Single(accepted));
            var home = Phone.WaitFor<MainHomePage>();
            // After success, the home toolbar carries an item whose text is "installer".
            Assert.Contains(Phone.OnMain(() => home.ToolbarItems.Select(t => t.Text).ToList()), t => t == "installer");
            Phone.OnMain(() => { DatabaseHandler.PartnersPortalCredentialsHandler.GetUserCredentials(out var u, out _, out _); Assert.Equal("installer@example.com", u); return 0; });
        }
    }
}
