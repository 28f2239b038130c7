/*
 * Registers a new System Design Tool user. The button validates email, full name and password,
 * then sends them URL-encoded in the query string of the Register request inside Task.Run. The
 * reply is parsed as XML, and an isError element equal to "true" marks failure; its label and
 * message are shown when both exist. On success, the credentials are stored, every
 * SystemDesignToolLoginPage is removed from the navigation stack and this page pops, so the pop
 * skips past the login page. OnAppearing clears the entries and widens the button on the first
 * appearance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Xml;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Acr.UserDialogs;

using PdfSharpCore.Drawing;
using PdfSharpCore.Pdf;
using PdfSharpCore.Pdf.IO;

using System.Xml.Linq;


namespace PritaRo
{
    public partial class SystemDesignToolSignUpPage : CustomContentPage
    {
        bool firstTimeAppearing = true;

        public SystemDesignToolSignUpPage()
        {
            InitializeComponent();

            CreateUserButton.Clicked += async (sender, e) =>
            {
                if (!VerifyDataUtility.IsValidEmailId(EmailEntry.Text))
                {
                    await this.DisplayAlert("Error", "Please insert a valid email address", "OK");
                    return;
                }
                // Checks run in order email, name, password; a name of only spaces fails because
                // it is trimmed first.
                if (UserNameEntry.Text.Trim() == "")
                {
                    await this.DisplayAlert("Error", "Please insert a valid Full Name", "OK");
                    return;
                }
                // The minimum length is 5: "abcd" is rejected and "abcde" passes.
                if (PasswordEntry.Text.Length < 5)
                {
                    await this.DisplayAlert("Error", "The password should be long 5 characters or more", "OK");
                    return;
                }

                var activityIndicator = UserDialogs.Instance.Loading("Please wait...");

                // Starts as failed; it is cleared only when the reply parses as XML and has no
                // isError element equal to "true".
                bool error = true;
                string labelError = "";
                string messageError = "";
                await Task.Run(() =>
                {
                    string name = WebUtility.UrlEncode(UserNameEntry.Text);
                    string user = WebUtility.UrlEncode(EmailEntry.Text);
                    string pass = WebUtility.UrlEncode(PasswordEntry.Text);
                    string restUri = string.Format("https://design-service.example/membership/MembershipService.svc/User/Register?user={0}&password={1}&name={2}", user, pass, name);
                    XDocument xDoc = null;
                    string responseText = "";
                    var resultData = DependencyService.Get<IStreamService>().HttpGet(restUri, "", "", "", "", 15000, false, "", "application/json", false);
                    if (resultData != null)
                    {
                        responseText = (string)resultData;
                    }
                    // A null or empty reply returns early with error still true and both error
                    // texts empty, which leads to the connection alert.
                    if (resultData == null || responseText == null || responseText == "")
                    {
                        xDoc = null;
                        return;
                    }

                    try
                    {
                        // DTD processing is prohibited and no resolver is set, so a reply carrying
                        // a DTD fails to load. Any parse failure leaves xDoc null, and the same
                        // connection alert follows.
                        var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null, IgnoreWhitespace = true };
                        using (var reader = XmlReader.Create(new StringReader(responseText), settings))
                            xDoc = XDocument.Load(reader);
                    }
                    catch (Exception)
                    {
                        xDoc = null;
                    }
                    if (xDoc == null)
                        return;
                    // Elements are matched by local name anywhere in the document, whatever their
                    // namespace. A missing isError, or one not equal to "true" ignoring case,
                    // counts as success.
                    XElement Iserror = xDoc.Descendants().FirstOrDefault(p => p.Name.LocalName == "isError");
                    if (Iserror != null && Iserror.Value.ToLower() == "true")
                    {
                        XElement label = xDoc.Descendants().FirstOrDefault(p => p.Name.LocalName == "label");
                        if (label != null)
                            labelError = label.Value;
                        XElement message = xDoc.Descendants().FirstOrDefault(p => p.Name.LocalName == "message");
                        if (message != null)
                            messageError = message.Value;
                    }
                    else
                        error = false;
                });
                activityIndicator.Hide();
                if (error)
                {
                    // The server's own label and message are shown only when both are non-empty;
                    // otherwise the generic connection alert is used.
                    if (messageError == "" || labelError == "") 
                        await AlertsClass.AlertInternetConnection(this, "", "");
                    else
                        await this.DisplayAlert(labelError, messageError, "OK");
                    return;
                }
                await this.DisplayAlert("Operation Succesful", "Created new user: " + EmailEntry.Text, "OK");

                DatabaseHandler.SystemDesignToolCredentialsHandler.UpdateUserCredentials(EmailEntry.Text, PasswordEntry.Text);

                var loginAux = new List<Page>();
                // Login pages are collected first and removed in a second loop so the stack is not
                // changed while it is being enumerated.
                foreach (var page in Navigation.NavigationStack)
                {
                    if (page is SystemDesignToolLoginPage)
                        loginAux.Add(page);
                }
                foreach (var page in loginAux)
                {
                    Navigation.RemovePage(page);
                }


                if (CheckIfAlreadyTapped())
                    return;

                await this.Navigation.PopAsync();
            };
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            MainScrollView.VerticalIndicator = ScrollBarVisibility.Always;

            if (firstTimeAppearing)
            {
                EmailEntry.Text = "";
                UserNameEntry.Text = "";
                PasswordEntry.Text = "";

                // Widened to 1.2 times its laid-out width, e.g. 150 becomes 180.
                double widthRequestAux = CreateUserButton.Width;
                widthRequestAux *= 1.2;

                CreateUserButton.WidthRequest = widthRequestAux;
            }

            firstTimeAppearing = false;
        }
    }
}
