using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Acr.UserDialogs;


using Xamarin;


namespace PritaRo
{
	public partial class ForgotPasswordRequestPage : CustomContentPage
	{
		bool firstTimeAppearing = true;

		public ForgotPasswordRequestPage ()
		{
			InitializeComponent ();

			RequestResetCodeButton.Clicked += 
				async(sender,args)=>
			{
				var email = ResetEmailAddress.Text??"";
				if (!DependencyService.Get<IStreamService>().IsValidEmail(email))
				{
					await DisplayAlert("Error","Please provide a valid email address","OK");
					return ;
				}
				var activityIndicator = UserDialogs.Instance.Loading("Please wait...",null,null,true,null);
				// The address is escaped before it is appended to the query string, so characters such
				// as '+' or '&' reach the server as typed.
				var resultForgot = await JsonTokenHandler.RequestToDamNoAuthSafe("/api/v1/contacts/forgot?email="+Uri.EscapeDataString(email), "0");
				activityIndicator.Hide();
				// An empty result means the request succeeded; any other string is an error
				// message shown to the user.
				if(string.IsNullOrEmpty(resultForgot))
				{
					await DisplayAlert("Success","An email with the reset code has been sent to the provided email address","OK");
					await this.Navigation.PopAsync();
				}
				else
				{
					await DisplayAlert("Error",resultForgot,"OK");
				}
			};


		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
			if(firstTimeAppearing == true)
			{
				firstTimeAppearing = false;

				// Runs once, after the first layout, so Width is already measured; widens the
				// button to 1.4 times its natural size, e.g. 100 becomes 140.
				var requestWidth = RequestResetCodeButton.Width;
				requestWidth*= 1.4;
				RequestResetCodeButton.WidthRequest = requestWidth;

				// Cleared only on first appearance, so text typed before navigating away survives
				// a return to this page.
				ResetEmailAddress.Text = "";
			}
		}

	}
}
