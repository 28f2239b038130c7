using System;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Acr.UserDialogs;

namespace PritaRo
{	
	public partial class RMAShippingStatus : CustomContentPage
	{	
		ToolbarItem TrackShipmentPageButton = null;
		string trackingNumberFound = "";

		public RMAShippingStatus()
		{	
			InitializeComponent();

			// Created once and then added or removed, so the same item can be taken off the
			// toolbar by reference.
			TrackShipmentPageButton = new ToolbarItem { Text = "Track", Order = ToolbarItemOrder.Primary, Command = new Command(()=>{TrackShipmentPage();})};

			GetStatusButton.Clicked += async (sender, e) => {
				
				RMAIDEntry.Unfocus();
				bool errorFound = false;

				string rmaNumber = "";
				string rmaTracking = "";
				string shipmentDate = "";
				string shipmentSerial = "";

				Description.IsVisible = false; //hide display description
				// Removed before each lookup so the toolbar never offers the tracking number from
				// an earlier result while a new one is loading or after it fails.
				this.ToolbarItems.Remove(TrackShipmentPageButton); //hide track shipment button
				var activityIndicator = UserDialogs.Instance.Loading("Please wait...", null, null, true,null); //show activity indicator

				bool rmaIdNotFound = false;
				string errorDescription = "";

				// The request and parsing run off the UI thread; results come back through the
				// captured locals and are shown only after the await.
				await Task.Run(() =>
				{
					//Get shipping status
					string URI = "https://webservices.rma-portal.example/api/v1/rma/"+ RMAIDEntry.Text;

					string json = "";
					bool Canconnect = false;
					try
					{
						object response = DependencyService.Get<IStreamService>().HttpGet(URI, "", "", "", "", 15000, false, "", "application/json", false);
						if(response != null)
						{
							json = (string)response;
							Canconnect = true;
						}
					}
					catch (Exception) { Canconnect = false; }

					// A thrown request, a null response and an empty body are all treated as a
					// connection failure.
					if (!Canconnect || json == null || json == ""){errorFound = true;}

					if(!errorFound)
					{
						try
						{
							var jsonClassShippingStatus = JsonConvert.DeserializeObject<JsonClasses.ShippingStatusMain>(json);

							//Get error description (sometimes it is not set to null; so look out for "")
							if (jsonClassShippingStatus.status.description != null && jsonClassShippingStatus.status.description != "")
							{
								errorDescription = jsonClassShippingStatus.status.description;
							}

							//info may be null if RMA is not found
							if (jsonClassShippingStatus.info != null)
							{
								rmaNumber = jsonClassShippingStatus.info.rmaNumber == null ? "" : jsonClassShippingStatus.info.rmaNumber;

								//show shipping data if exists
								if(jsonClassShippingStatus.info.shipping != null)
								{
									rmaTracking = jsonClassShippingStatus.info.shipping.rmaTracking == null ? "" : jsonClassShippingStatus.info.shipping.rmaTracking;

									//shipDate may be null if still not shipped
									shipmentDate = jsonClassShippingStatus.info.shipping.shipDate.ToString();

									shipmentSerial = jsonClassShippingStatus.info.shipping.shipSerial == null ? "" : jsonClassShippingStatus.info.shipping.shipSerial;
								}
							}
						}
						catch (Exception) { errorFound = true; }
					}
				});

				activityIndicator.Hide(); //hide activity indicator

				if (errorFound)
				{
					await AlertsClass.AlertInternetConnection(this); return; //stop, internet connection failed or server is down
				}

				// An empty RMA number means the service returned no info block, so the RMA is
				// reported as not found.
				if(rmaIdNotFound || rmaNumber == null || rmaNumber == "")
				{
					await DisplayAlert("Error", "RMA not found", "OK"); return;
				}

				//show data
				rmaTracking = VerifyDataUtility.ReturnNAifNullOrEmpty(rmaTracking);
				shipmentDate = VerifyDataUtility.ReturnNAifNullOrEmpty(shipmentDate);
				shipmentSerial = VerifyDataUtility.ReturnNAifNullOrEmpty(shipmentSerial);

				Description.Text = "RMA Number:\n" + rmaNumber + "\n\nRMA Tracking:\n" + rmaTracking + "\n\nShipment Date:\n" + shipmentDate + "\n\nShipped Serial:\n" + shipmentSerial;
				Description.IsVisible = true; //display description
				// ReturnNAifNullOrEmpty turns a missing tracking value into "N/A", so the track
				// button stays hidden when there is nothing to track.
				if (rmaTracking == "N/A") { return; } //stop, no RMA number, most likely still doesn't have a shipping tracking

				//Show track shipment button
				trackingNumberFound = rmaTracking;
				this.ToolbarItems.Add(TrackShipmentPageButton);
			};
		}

		//XAML Buttons
		public void TrackShipmentPage()
		{
			// Trimmed before the length check so stray spaces do not change which courier is
			// chosen.
			trackingNumberFound = trackingNumberFound.Trim();
			// Tracking numbers of 15 or 12 characters open the FedEx page; any other length falls
			// through to UPS.
			if (trackingNumberFound.Length == 15 || trackingNumberFound.Length == 12)
			{
				if (CheckIfAlreadyTapped()) { return; } //avoid tapping button multiple times
				Navigation.PushAsync(new GenericWebPage("Shipment", "https://www.fedex.com/apps/fedextrack/?action=track&cntry_code=ca_english&tracknumbers=" + trackingNumberFound));
			}
			else
			{
				if (CheckIfAlreadyTapped()) { return; } //avoid tapping button multiple times
				Navigation.PushAsync(new GenericWebPage("Shipment", "https://m.ups.com/mobile/track?loc=en_US&trackingNumber=" + trackingNumberFound + "&t=t"));
			}
		}

		bool firstTimeAppearing = true;
		// This is done only once, otherwise will be resizing the widths everytime the user switches views, actually would make them wider since later the size used will be size*1.2 everytime
		protected override void OnAppearing()
		{
			base.OnAppearing();
			if (firstTimeAppearing)
			{
				RMAIDEntry.WidthRequest = RMATitleLabel.Width; // make the same size as RMATitleLabel so it is centered
				double tempGetStatusButtonWidth = GetStatusButton.Width; //original size of button
				tempGetStatusButtonWidth = tempGetStatusButtonWidth * 1.2; //increase size just a little bit more
				GetStatusButton.WidthRequest = tempGetStatusButtonWidth;
			}
			// Cleared after the first appearance so the widths are set only once; otherwise a
			// 100-wide button would become 120, then 144, and keep growing each time the page
			// reappears.
			firstTimeAppearing = false;
		}
	}
}
