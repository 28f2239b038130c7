/*
 * Side-menu page on a dark background: a white MENU heading sits above a MenuListView of the given
 * pages, and the Menu property exposes that list to callers.
 */
using Xamarin.Forms;
using Newtonsoft.Json;
using System.Net.Http;

namespace PritaRo
{
	public class MenuPage : ContentPage
	{
		ManagePartnerPortalAccountPage testAccountPage;
        protected override bool OnBackButtonPressed()
        {
            return base.OnBackButtonPressed();
        }

		public ListView Menu { get; set; }
		public MenuPage(CustomNavigationPage[] pages)
		{
			IconImageSource = ImagesUtility.GetImageFullPath("ic_drawer");
			Title = "menu"; // The Title property must be set.
			BackgroundColor = Color.FromHex("333333");
			Menu = new MenuListView(pages);

			var menuLabel = new ContentView
			{
				Padding = new Thickness(10, 36, 0, 5),
				Content = new Label
				{
					TextColor = Color.White,
					Text = "MENU" 
				}
			};

			// Zero spacing keeps the heading's 5-unit bottom padding as the only gap above the
			// list.
			var stack = new StackLayout { Spacing = 0, VerticalOptions = LayoutOptions.FillAndExpand};
			stack.Children.Add(menuLabel);
			stack.Children.Add(Menu);
			this.Content = stack;
		}
	}
}
