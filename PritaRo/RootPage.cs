using Xamarin.Forms;
using Newtonsoft.Json;
using System.Net.Http;

namespace PritaRo
{
	/// <summary>
	/// Shell with a slide-over menu and a detail area that starts on pages[0].
	/// </summary>
	public class RootPage : MasterDetailPage
	{
		public ManagePartnerPortalAccountPage MainMenuPage;
		CustomNavigationPage[] testPages;

		/// <summary>
		/// pages must hold at least one page or the constructor throws.
		/// </summary>
		public RootPage(params CustomNavigationPage[] pages)
		{
			testPages = pages;
			MainMenuPage = new ManagePartnerPortalAccountPage();
			MainMenuPage.IconImageSource = ImagesUtility.GetImageFullPath("ic_drawer");
			MainMenuPage.Title = "menu"; // The Title property must be set.

			MainMenuPage.ForMenuPage = true;
			MainMenuPage.EnableBackground = true;

			// set the menu page to slide on top
			MasterBehavior = MasterBehavior.Popover;

			// Parent Master MainMenuPage
			Master = MainMenuPage;

			// default page on startup
			Detail = pages[0];
		}

		public void ResetToHomePage()
		{
			// Reassigning Detail only when it differs avoids rebuilding the current navigation
			// stack.
			if (Detail != testPages[0])
			{
				Detail = testPages[0];
			}
			// The home page refreshes its login display each time it is returned to.
			if (Detail is CustomNavigationPage && (Detail as CustomNavigationPage).RootPage is MainHomePage)
			{
				((Detail as CustomNavigationPage).RootPage as MainHomePage).UpdateUserLogin();
			}
		}
	}
}
