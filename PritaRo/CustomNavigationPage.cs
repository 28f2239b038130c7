/*
 * A NavigationPage that also carries MainTitle and MainIcon as plain, non-bindable properties.
 */
using Xamarin.Forms;

namespace PritaRo
{
    public class CustomNavigationPage : NavigationPage
    {
        public CustomNavigationPage(Page root) : base(root)
        {
        }

        public string MainTitle { get; set; }

        public ImageSource MainIcon { get; set; }
    }
}
