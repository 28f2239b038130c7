/*
 * Final wizard step that confirms Internet access. Its button shows a loading dialog and asks the
 * platform Wi-Fi service whether the Internet is reachable. On success it alerts the user and pops
 * this page off the navigation stack. On failure it alerts the user, who stays on the page and can
 * retry.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using PdfSharpCore.Drawing.Layout;
using Plugin.Messaging;
using System.Xml.Serialization;
using System.Net.Http;
using Acr.UserDialogs;

namespace PritaRo
{
    public partial class ConnectionUnplugPage : CustomWizardPage, IWizardPage
    {
        /// <summary>
        /// Created lazily on the first click and reused on later clicks, which only retitle it and
        /// call Show again.
        /// </summary>
        IProgressDialog activityIndicator;

        public ConnectionUnplugPage(ConnectionWizardMainPage mainPage):
        base(mainPage)
        {
            InitializeComponent();

            VerifyConnectionButton.Clicked += async (sender, e) =>
            {
                if (activityIndicator == null)
                    activityIndicator = UserDialogs.Instance.Loading("Checking Internet connection...");
                else
                {
                    activityIndicator.Title = "Checking Internet connection...";
                    activityIndicator.Show();
                }
                // The loading dialog is hidden before either alert, so the alert appears on its
                // own.
                var success = await DependencyService.Get<IWifiSettingsService>().CheckInternetConnectionAsync();
                activityIndicator.Hide();
                if (success)
                {
                    await DisplayAlert("Connection OK", "The Internet connection works correctly", "OK");
                    await this.Navigation.PopAsync();
                }
                else
                {
                    await DisplayAlert("Connection Error", "The Internet connection does not work correctly", "OK");
                }

            };

        }

        /// <summary>
        /// Required by IWizardPage; this page has no preparation to do before it appears.
        /// </summary>
        public void BeforeAppearing()
        {
        }
    }
}
