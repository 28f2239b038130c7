/*
 * Logs into the System Design Tool membership service, requests password resets and leads to
 * sign-up. Each request runs the service's HttpGet inside Task.Run behind a loading dialog and
 * treats a reply containing "isError":false as success. A successful login stores the email and
 * password through SystemDesignToolCredentialsHandler and pops the page; a failed login or any
 * reset request deletes the stored credentials. OnAppearing refills the entries from those stored
 * credentials on every appearance.
 */
using System;
using System.Linq;
using System.Net;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Acr.UserDialogs;

using PdfSharpCore.Drawing;
using PdfSharpCore.Pdf;
using PdfSharpCore.Pdf.IO;



namespace PritaRo
{
    public partial class SystemDesignToolLoginPage : CustomContentPage
    {
        bool firstTimeAppearing = true;

        public SystemDesignToolLoginPage()
        {
            InitializeComponent();

            // Navigation is skipped when CheckIfAlreadyTapped returns true.
            NotYetRegisteredButton.Clicked += async (sender, e) =>
            {
                if (CheckIfAlreadyTapped())
                    return;
                await this.Navigation.PushAsync(new SystemDesignToolSignUpPage());
            };

            ForgotPasswordButton.Clicked += async (sender, e) =>
            {
                if (!VerifyDataUtility.IsValidEmailId(EmailEntry.Text))
                {
                    await this.DisplayAlert("Error", "Please provide a valid email address", "OK");
                    return;
                }
                // Stored credentials are cleared before the request is sent, whether or not the
                // reset then succeeds.
                DatabaseHandler.SystemDesignToolCredentialsHandler.DeleteUserCredentials();
                // Starts as failed; only a reply containing "isError":false clears it, so a null
                // reply or any other text leads to the error alert.
                bool error = true;

                string user = EmailEntry.Text;

                var activityIndicator = UserDialogs.Instance.Loading("Please wait...");

                await Task.Run(() =>
                {
                    string emailStr = user;
                    string restUri = string.Format("https://design-service.example/membership/MembershipService.svc/User/" + emailStr + "/ResetPassword");
                    string aux_user = "";
                    string responseText = "";
                    bool OK = false;
                    var resultData = DependencyService.Get<IStreamService>().HttpGet(restUri,"","","",aux_user, 15000, false, "", "application/json", false);
                    if (resultData != null)
                    {
                        responseText = (string)resultData;
                        OK = true;
                    }
                    if (OK)
                    {
                        // With error true, a reply containing the success marker gives true &
                        // !true = false; any other reply keeps it true.
                        error &= !responseText.Contains("\"isError\":false");
                    }
                });
                activityIndicator.Hide();
                if (error)
                {
                    await this.DisplayAlert("Error", "Please verify email or your connection", "OK");
                    return;
                }
                await this.DisplayAlert("Password Reset OK", "Email with new password sent to user: " + user ,"OK");
            };

            LoginButton.Clicked += async (sender, e) =>
            {
                bool error = true;
                string user = EmailEntry.Text;
                string pass = PasswordEntry.Text;
                if (string.IsNullOrEmpty(EmailEntry.Text) || string.IsNullOrEmpty(PasswordEntry.Text))
                {
                    await this.DisplayAlert("Error", "Please Provide Email and Password", "OK");
                    return;
                }
                var activityIndicator = UserDialogs.Instance.Loading("Please wait...");

                // Set only when the reply lacks the success marker but contains "Authentication
                // Failed". This selects the credentials alert over the connection alert.
                bool authenticationError = false;

                await Task.Run(() =>
                {
                    // The email is URL-encoded for the path. The password is sent JSON-serialized
                    // as a quoted string, in the HttpGet argument that the reset request leaves
                    // empty.
                    string emailStr = WebUtility.UrlEncode(user);
                    string restUri = string.Format("https://design-service.example/membership/MembershipService.svc/User/" + emailStr + "/Login");
                    string jsonRequest = Newtonsoft.Json.JsonConvert.SerializeObject(pass);
                    string responseText = "";
                    bool OK = false;
                    var resultData = DependencyService.Get<IStreamService>().HttpGet(restUri, "", "", "", jsonRequest, 15000, false, "", "application/json", false);
                    if (resultData != null)
                    {
                        responseText = (string)resultData;
                        OK = true;
                    }
                    if (OK)
                    {
                        if (responseText.Contains("\"isError\":false"))
                        {
                            error = false;
                            return;
                        }
                        else
                        {
                            authenticationError |= responseText.Contains("Authentication Failed");
                        }
                    }
                });
                activityIndicator.Hide();
                // On any failure the stored credentials are deleted, so a later OnAppearing shows
                // empty fields.
                if (error)
                {
                    if (authenticationError)
                        await this.DisplayAlert("Authentication Error","Please verify your email and password", "OK");
                    else
                        await AlertsClass.AlertInternetConnection(this, "", "");

                    DatabaseHandler.SystemDesignToolCredentialsHandler.DeleteUserCredentials();
                }
                else
                {
                    await this.DisplayAlert("Login Succesful", "Correctly Logged into the System Design Tool as user: " + user, "OK");
                    // Saved only after success, so OnAppearing can prefill these values next time.
                    DatabaseHandler.SystemDesignToolCredentialsHandler.UpdateUserCredentials(user, pass);

                    if (CheckIfAlreadyTapped())
                        return;
                    await this.Navigation.PopAsync();
                }
            };
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            MainScrollView.VerticalIndicator = ScrollBarVisibility.Always;

            if (firstTimeAppearing)
            {
                // All three buttons get 1.2 times the sign-up button's laid-out width, e.g. 150
                // becomes 180, so they line up.
                double widthRequestAux = NotYetRegisteredButton.Width;
                widthRequestAux *= 1.2;

                ForgotPasswordButton.WidthRequest = widthRequestAux;
                LoginButton.WidthRequest = widthRequestAux;
                NotYetRegisteredButton.WidthRequest = widthRequestAux;
            }
            // Cleared on every appearance, so the widths are set only once.
            firstTimeAppearing = false;

            string user = "";
            string pass = "";
            DatabaseHandler.SystemDesignToolCredentialsHandler.GetUserCredentials(out user, out pass, true);
            // Both stored values must be non-empty to prefill; otherwise both entries are cleared,
            // e.g. a stored user with an empty password shows nothing.
            if (user != "" && pass != "")
            {
                EmailEntry.Text = user;
                PasswordEntry.Text = pass;
                return;
            }

            EmailEntry.Text = "";
            PasswordEntry.Text = "";
        }
    }
}
