using Xamarin.Forms;

namespace PritaRo
{
    /// <summary>
    /// ManagePartnerPortalAccountPage pushes it with Navigation.PushAsync, so it is a page.
    /// </summary>
    public class DashboardContentView : ContentPage
    {
    }
}
