/*
 * Shows a URL in the no-rotation web page with a loading dialog that stays up until the browser
 * reports a new page; the URL is stored so each appearance can assign it.
 */
using Acr.UserDialogs;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PritaRo
{
    public class StorageToolBasePage : GenericWebPageNoRotation
    {
        string urlSource = "";

        public StorageToolBasePage(string title, string url)
            : base(title, url)
        {
            urlSource = url;
        }


        protected override void OnAppearing()
        {
            base.OnAppearing();

            var activityIndicator = UserDialogs.Instance.Loading("Please wait...");
            // Subscribed before Source is set so the first NewPage navigation can hide the dialog.
            browser.Navigated += (sender, e) =>
            {
                if (e.NavigationEvent == WebNavigationEvent.NewPage)
                {
                    if (activityIndicator != null && activityIndicator.IsShowing)
                    {
                        activityIndicator.Hide();
                    }
                }
            };

            browser.Source = urlSource;

        }
    }
}
