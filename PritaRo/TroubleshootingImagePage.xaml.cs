/*
 * Shows one troubleshooting picture in a scroll view that fills the page, loading it from
 * Images/troubleshooting with a .jpg extension appended to the given name.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PritaRo
{
    public partial class TroubleshootingImagePage : CustomAllOrientationsContentPage
    {

        public TroubleshootingImagePage(string imageFile)
        {
            InitializeComponent();

            CustomScrollView scrollView;
            // For example, an imageFile of "x" resolves to Images/troubleshooting/x.jpg.
            scrollView = new CustomScrollView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                SingleImage = "Images/troubleshooting/" + imageFile + ".jpg"
            };


            MainLayout.Children.Add(scrollView);

            EnableBackground = false;
        }
    }
}
