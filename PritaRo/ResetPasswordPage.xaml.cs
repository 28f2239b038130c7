/*
 * Runs a change-password form. The constructor relabels the three reset entries as old, new and
 * retyped password, shows the stored user name, and wires the button. On a click, the input is
 * checked locally, then the old, new and confirmation passwords go as JSON to the contacts
 * change-password endpoint. An empty reply counts as success, after which the stored credentials
 * take the new password and the page pops. OnAppearing widens the button and clears the entries on
 * the first appearance only.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Acr.UserDialogs;
using Newtonsoft.Json;

namespace PritaRo
{
    public partial class ResetPasswordRequestPage : CustomContentPage
    {
        IProgressDialog activityIndicator;
        bool firstTimeAppearing = true;

        public ResetPasswordRequestPage (bool changePassword)
		{
			InitializeComponent ();

            ResetEmailLabel.Text = "Please type old password";
            ResetCodeLabel.Text = "Please type new password";
            ResetEmailEntry.IsPassword = true;
            ResetCodeEntry.IsPassword = true;
            ResetPasswordLabel.Text = "Please re-type new password";
            ResetPasswordEntry.IsPassword = true;

            this.Title = "Partner Portal";
            PartnersPortalLoginTitleLabel.Text = "Change Password";
            ResetPasswordButton.Text = "Change Password";
            DivisionNewPassword.IsVisible = false;
            UserLabel.IsVisible = true;

            string user = "";
            string action = "";
            string _email = "";
            // Only the user name from the stored credentials is shown here; the other two values
            // read by this call are not used.
            DatabaseHandler.PartnersPortalCredentialsHandler.GetUserCredentials(out user, out action, out _email);

            UserLabel.Text = "User: " + user;

            ResetPasswordButton.Clicked += async (sender, e) =>
            {
                // ResetPasswordEntry holds the retyped new password, ResetEmailEntry the old one
                // and ResetCodeEntry the first new one, matching the labels set in the
                // constructor.
                string password = ResetPasswordEntry.Text;
                string oldPassword = ResetEmailEntry.Text;
                string newPassword = ResetCodeEntry.Text;
                bool error2 = false;
                bool error3 = false;
                if (newPassword != password)
                    error2 = true;
                if (newPassword.Length < 6)
                    error3 = true;
                // A mismatch is reported before length, and length before emptiness. So the
                // empty-fields message is reached only when the old password is empty, because an
                // empty new password already fails the length check: "" and "" match but have
                // length 0 < 6.
                if (password == ""||newPassword==""||oldPassword==""||error2||error3)
                {
                    if (error2)
                    {
                        await this.DisplayAlert("Error", "The new password fields should match", "OK");
                        return;
                    }
                    if (error3)
                    {
                        await this.DisplayAlert("Error", "The new password is too short (must be at least 6 characters)", "OK");
                        return;
                    }
                    await this.DisplayAlert("Error", "The password and new password fields cannot be empty", "OK");
                    return;
                }

                activityIndicator = UserDialogs.Instance.Loading("Please wait...");

                string requestResult = "";
                string requestMethod = "";

                string user2 = "";
                string Password2 = "";
                string _email2 = "";
                // Re-read at click time so the user name and email can be written back unchanged
                // alongside the new password on success.
                DatabaseHandler.PartnersPortalCredentialsHandler.GetUserCredentials(out user2, out Password2, out _email2);

                // newPassword and confirmPassword get the two new-password fields, which
                // validation has already made equal.
                string json_object = JsonConvert.SerializeObject(new json_change_password_class
                {
                    oldPassword = oldPassword,
                    newPassword = password,
                    confirmPassword = newPassword
                }, Formatting.Indented);

                requestMethod = "/api/v1/contacts/me/changepassword";
                requestResult = await JsonTokenHandler.RequestToDamSafe(requestMethod, json_object, false);
                activityIndicator.Hide();
                // An empty result means success. The literal "Generic error" is treated as a
                // connection problem, and any other text is shown to the user as the error.
                if (string.IsNullOrEmpty(requestResult))
                {
                    await this.DisplayAlert("Success", "The password has been correctly changed", "OK");
                    DatabaseHandler.PartnersPortalCredentialsHandler.UpdateUserCredentials(user2, password, _email2);
                    await this.Navigation.PopAsync();
                    return;
                }
                else if (requestResult == "Generic error")
                {
                    await AlertsClass.AlertInternetConnection(this, "", "");
                    return;
                }
                else
                {
                    await this.DisplayAlert("Error", requestResult, "OK");
                    return;
                }
            };
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            
            if (firstTimeAppearing)
            {
                firstTimeAppearing = false;
                double widthRequestAux = ResetPasswordButton.Width;

                // Widens the button to 1.4 times its laid-out width, e.g. 200 becomes 280.
                widthRequestAux = widthRequestAux * 1.4;
                ResetPasswordButton.WidthRequest = widthRequestAux;


                ResetEmailEntry.Text = "";
                ResetCodeEntry.Text = "";
                ResetPasswordEntry.Text = "";

            }
        }
    }
}
