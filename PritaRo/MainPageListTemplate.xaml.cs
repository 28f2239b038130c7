/*
 * A XAML-defined view that exposes its named list control so code outside the view can use it.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PritaRo
{
    public partial class MainPageListTemplate : ContentView
    {
        public MainPageListTemplate()
        {
            // This loads the XAML and sets MainListView, which GetListView then returns.
            InitializeComponent();
        }

        public CustomListView GetListView()
        {
            return MainListView;
        }
    }
}
