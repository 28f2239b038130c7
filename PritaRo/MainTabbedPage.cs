using Xamarin.Forms;

namespace PritaRo
{
    // A NavigationPage, as CustomNavigationRenderer (a NavigationRenderer) draws it.
    public class MainTabbedPage : NavigationPage
    {
    }
}
