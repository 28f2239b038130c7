/*
 * Builds a page of tappable alert tiles from an alerts array and sends any subscription changes to
 * a partner service. Each alert becomes a Grid that stacks a bordered box and a title label, and
 * the Grids alternate between the left and right columns. Tapping a title flips that box's
 * subscribed flag and its border style. The update button posts one request per box whose flag
 * differs from its baseline, using stored credentials, and stops at the first response without
 * "success". Tile heights are evened out on the first appearance, once layout has measured them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.Net.Http;

using Newtonsoft.Json;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;


using System.Xml.Serialization;


using Xamarin;
using Plugin.Media;

namespace PritaRo
{
	public partial class ManageAlertsPartnerPortalPage : CustomContentPage
	{
		/// <summary>
		/// Holds the current choice in subscribed and the last value known to the server in
		/// oldSubscribed; the two are compared to decide which alerts to send.
		/// </summary>
		public class BoxViewForAlerts : CustomBoxView 
		{ 
			public int id {get;set;} 
			public bool subscribed {get;set;} 
			public bool oldSubscribed {get;set;} 

			public BoxViewForAlerts(){id=0;subscribed=false;oldSubscribed=false;}
		}

		public List<Grid> boxList;
		public List<BoxViewForAlerts> boxesForAlert;

		/// <summary>
		/// Set in the constructor and cleared on the first OnAppearing, so the sizing below runs
		/// once.
		/// </summary>
		bool firstAppearing;

		protected override void OnAppearing()
		{
			base.OnAppearing();
			if(firstAppearing == true)
			{
				firstAppearing = false;

				if(DeviceUtility.DeviceFamily == DeviceFamily.Phone)
				{
					BottomLayoutParent.BackgroundColor = Color.Black;
				}

				// Widths are only measured by the first appearance; a button 100 wide is asked to
				// be 140.
				var alertWidth = UpdateAlerts.Width;
				UpdateAlerts.WidthRequest = alertWidth*1.4;

				// Takes the tallest tile and applies it to all of them, so tiles of 80 and 120
				// both become 120 and the two columns line up.
				double boxHeight = 0;
				foreach(var box in boxList)
				{
					if(box.Height > boxHeight)
						boxHeight = box.Height;
				}
				foreach(var box in this.boxList)
				{
					box.HeightRequest = boxHeight;
				}
				MainLayoutTop.VerticalOptions = LayoutOptions.FillAndExpand;
			}

			// Runs on every appearance, not only the first.
			MainScrollView.VerticalIndicator = ScrollBarVisibility.Always;
		}

		public ManageAlertsPartnerPortalPage(ManagePartnerPortalAccountPage.json_alerts_array_class.json_alert_class[] json_alerts)
		{
			firstAppearing = true;

			InitializeComponent();

			//--> original object list for the items to store
			var objects = new ObservableCollection<ForListClass2>();
			foreach(var json_alert in json_alerts)
			{
				objects.Add(new ForListClass2{id=json_alert.Id,title=json_alert.Name,subscribed=json_alert.Subscribed});
			}

			// notFirst and notLast default to 1; with a single alert both are cleared on the same
			// item.
			if(objects.Count > 0)
			{
				objects.First().notFirst = 0;
				objects.Last().notLast = 0;
			}

			//--> create the boxes for all alerts
			boxList = new List<Grid>();
			boxesForAlert = new List<BoxViewForAlerts>();
			int alertCount=0;
			foreach(var objectData in objects)
			{
				//--> create a grid for the box and the title
				var box = new Grid{HorizontalOptions=LayoutOptions.FillAndExpand,VerticalOptions=LayoutOptions.FillAndExpand};

				//--> create the box
				var boxItem = new BoxViewForAlerts{CurrentBoxColor=Color.White,oldSubscribed=objectData.subscribed,subscribed=objectData.subscribed};
				boxItem.Color = Color.Transparent;
				// Subscribed boxes get a blue border of width 4 and others a gray border of width
				// 2; the tap handler keeps the same mapping.
				if(objectData.subscribed == true)
				{
					boxItem.BoxBorderColor = Color.Blue;
				}
				else
				{
					boxItem.BoxBorderColor = Color.Gray;
				}
				boxItem.BorderRadius = 6;
				boxItem.BorderWidth = objectData.subscribed?4:2;
				boxItem.id = objectData.id;

				//--> add to the boxesForAlert
				boxesForAlert.Add(boxItem);

				//--> create the title
				var title = new StackLayout{Padding = new Thickness(10,10,10,10),HorizontalOptions=LayoutOptions.CenterAndExpand,VerticalOptions=LayoutOptions.CenterAndExpand};
				var title_text = new CustomLabel{CenterGravity = true,TextColor = Color.Black,Text=objectData.title,MaxLines=5,HorizontalOptions=LayoutOptions.CenterAndExpand,VerticalOptions=LayoutOptions.CenterAndExpand};
				title_text.FontAttributes = FontAttributes.Bold;
				title_text.FontSize*=0.7;

				// The handler captures this iteration's boxItem, so each tile toggles only its own
				// box; it is attached to both the label and its layout.
				var gesture = new TapGestureRecognizer();
				gesture.Tapped += 
					(sender,args)=>
					{
						if(boxItem.subscribed == false)
						{
							boxItem.subscribed = true;
							boxItem.BoxBorderColor = Color.Blue;
							boxItem.BorderWidth = 4;
						}
						else
						{
							boxItem.subscribed = false;
							boxItem.BoxBorderColor = Color.Gray;
							boxItem.BorderWidth = 2;
						}
					};
				//--> add tap event to all the box items
				title_text.GestureRecognizers.Add(gesture);
				title.GestureRecognizers.Add(gesture);

				title.Children.Add(title_text);

				box.Children.Add(boxItem,0,0);
				box.Children.Add(title,0,0);

				boxList.Add(box);

				// The post-increment sends indexes 0, 2 and 4 to the left column and 1 and 3 to
				// the right, so five alerts give three left and two right.
				if(alertCount++%2==0)
				{
					LeftLayout.Children.Add (box);
				}
				else
				{
					RightLayout.Children.Add (box);
				}
			}

			BottomLayoutParent.IsVisible = true;

			UpdateAlerts.Clicked += 
				async(sender,args)=>
				{
					bool foundError = false;

					//--> go through the boxes
					foreach(var boxItem in boxesForAlert)
					{
						if(boxItem.subscribed != boxItem.oldSubscribed)
						{
							// The method name is appended to the service address to choose the
							// operation.
							string method = boxItem.subscribed ? "Subscribe" : "UnSubscribe";

							string username = "";string password = "";string email = "";
							string response = "";
							//--> get the login username and password
							DatabaseHandler.PartnersPortalCredentialsHandler.GetUserCredentials (out username, out password, out email);

							//--> make the post request
							object retObj = DependencyService.Get<IStreamService> ().HttpGet (
								"https://partners.example/api/profile.asmx/"+method, ///url
								"", ///header name
								"", ///header value
								"", ///basic authentication token
								"username="+Uri.EscapeDataString(username??"")+"&password="+Uri.EscapeDataString(password??"")+"&alertid="+boxItem.id.ToString(), ///data post to the server
								15000,false, ///timeoutInMilliseconds
								"","application/x-www-form-urlencoded",false);

							// A null result leaves the response empty, which the check below
							// treats as a failure.
							if(retObj != null)
							{
								response = (string)retObj;
							}

							// The match ignores case; after a break, boxes handled earlier in the
							// loop keep their new baseline.
							if((response.ToLower().Contains("success") == false))
							{
								foundError = true;
								break;
							}
							// The baseline follows only a change that was sent, so a failed one is
							// sent again on the next tap.
							boxItem.oldSubscribed = boxItem.subscribed;
						}
					}

					//--> if there was an error throw an internet connection alert
					if(foundError == true)
					{
						//--> throw alert for internet connectivity issue
						await AlertsClass.AlertInternetConnection (this, "" , "");
					}
					else
					{
						// Reached only when every changed box got a success response, or when
						// nothing changed.
						await DisplayAlert("Success","The subscription alerts have been updated","OK");
						await this.Navigation.PopAsync();
					}
				};
		}

		/// <summary>
		/// Intermediate item built from each alert before its tile is created.
		/// </summary>
		public class ForListClass2 
		{ 
			public int id {get; set;}
			public string title {get; set;}
			public double notLast {get; set;}
			public double notFirst {get; set;}
			public bool subscribed {get; set;}

			public ForListClass2(){id=0;title="";notFirst=1;notLast=1;subscribed = false;}
		}
	}
}
