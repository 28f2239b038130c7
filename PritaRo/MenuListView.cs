/*
 * Shows the given navigation pages as image rows, binding each row's text to the page's MainTitle
 * and its icon to MainIcon.
 */
using Xamarin.Forms;

namespace PritaRo
{
    public class MenuListView : ListView
    {
		public MenuListView(CustomNavigationPage[] pages)
		{
            CustomNavigationPage[] data = pages;
			ItemsSource = data;
            VerticalOptions = LayoutOptions.FillAndExpand;
            BackgroundColor = Color.Transparent;
			var cell = new DataTemplate(typeof(ImageCell));
			cell.SetBinding(TextCell.TextProperty, "MainTitle");
			cell.SetBinding(ImageCell.ImageSourceProperty, "MainIcon");

			ItemTemplate = cell;
        }
    }
}
