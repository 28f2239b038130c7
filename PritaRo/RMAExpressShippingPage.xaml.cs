/*
 * Fills in and submits an RMA (return) request for one device. On first appearance it loads a
 * table of symptom names and ids from an embedded text file, adjusts the layout, and attaches a
 * submit handler. That handler builds the JSON request from the form fields and the positional
 * `parameters` array, sends it through `IStreamService`, and reports the outcome. On every
 * appearance the page also fetches the saved shipping details for the stored portal credentials
 * and fills the form with them, or leaves the page if that fails. The `contactType`, `trainingRef`
 * and `sapID` fields carry values from that fetch into the submit handler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Acr.UserDialogs;
using Newtonsoft.Json;

namespace PritaRo
{
	public partial class RMAExpressShippingPage : CustomContentPage
	{
		#region Fields

		/// <summary>
		/// Shared by both loading dialogs; each request replaces it before starting and hides it
		/// after its `Task.Run` finishes.
		/// </summary>
		IProgressDialog activityIndicator;
		/// <summary>
		/// Keeps the setup below to one run, so `Clicked` gets a single handler; a second handler
		/// would send the RMA once per handler.
		/// </summary>
		bool firstTimeAppearing = true;

		/// <summary>
		/// Positional values read by index: 0 fault description, 1 service level, 2 customer
		/// reference, 3 generation, 4 software version, 5 symptom, 7 part number, 8 warranty
		/// status, 9 warranty expiry, 10 serial number, 13 product family text.
		/// </summary>
		string[] parameters;
		string trainingRef = "";
		string sapID = "";
		string contactType = "";

		/// <summary>
		/// Pairs of symptom text and numeric id, loaded once from the embedded file and searched
		/// when the RMA is built.
		/// </summary>
		List<Tuple<string,int>> symptomMatchingList = new List<Tuple<string,int>>();

		#endregion
		
		// Constructor
		public RMAExpressShippingPage(string[] parameters)
		{
			InitializeComponent();

			this.parameters = parameters;
		}

		// LIFECYCLE 
		protected async override void OnAppearing()
		{
			base.OnAppearing();

			string _user = ""; string _password = ""; string _email = "";

			if (firstTimeAppearing)
			{
				if (DeviceUtility.DeviceFamily == DeviceFamily.XDesign)
				{
					BottomLayoutParent.BackgroundColor = Color.Black;
				}

				if (DependencyService.Get<IDeviceInfoService>().IsIphoneX())
				{
					BottomLayoutParent.Padding = new Thickness(0, 0, 0, 20);
				}

				// Get the symptom-code list

				var assembly = typeof(MainProductPage).GetTypeInfo().Assembly;
				
				string contents = "";

				// Check for current symptom code
				using (StreamReader reader = new StreamReader(assembly.GetManifestResourceStream($"PritaRo.DataFiles.WarrantyRMA.RMASymptoms.txt")))
				{
					contents = reader.ReadToEnd();
				}

				// Each line is expected as `id = "text"`; for example `3 = "No video"` becomes
				// ("No video", 3) once the surrounding quotes are trimmed.
				foreach (string line in contents.Split(new string[] { Environment.NewLine }, StringSplitOptions.None))
				{
					string[] linesplit = line.Split(new string[] { " = " }, StringSplitOptions.None);
					int value = Int32.Parse(linesplit[0]);

					Tuple<string, int> tup = new Tuple<string, int>(linesplit[1].Trim(new char[] { '"' }), value);

					symptomMatchingList.Add(tup);
				}

				// Set the button width based on the contents of the label plus a little bit of extra space

				var buttonwidth = EmailButton.Width;

				// Widens the button to 1.4 times its current width, for example 100 becomes 140.
				EmailButton.WidthRequest = buttonwidth * 1.4;

				if (DeviceUtility.DeviceFamily != DeviceFamily.XDesign)
				{
					EmailButton.HeightRequest = PhoneExtEntry.Height;
				}

				if(parameters == null)
				{
					// With no parameters the button is relabelled "Update"; the handler below
					// still reads from `parameters` by index.
					EmailButton.Text = "Update";
				}

                EmailButton.Clicked += async(sender, e) =>
                {
					string product_family_description = "8000 Series NVR";

					// Order matters because the tests match substrings: "ridesafe xt" is tested
					// before plain "ridesafe", and "4000" before "8000". So "RideSafe XT 2" maps
					// to "RideSafe XT NVR", and text containing both 4000 and 8000 maps to the
					// 4000 series. The digit tests are case-sensitive; the word tests compare
					// lower-case text.
					if (parameters[13] == null)
					{
						product_family_description = "";
					}
					else if (parameters[13].Contains("4000"))
					{
						product_family_description = "4000 Series NVR";
					}
					else if (parameters[13].Contains("8000"))
					{
						product_family_description = "8000 Series NVR";
					}
					else if (parameters[13].ToLower().Contains("x-series"))
					{
						product_family_description = "X-Series NVR";
					}
					else if (parameters[13].ToLower().Contains("el series"))
					{
						product_family_description = "EL Series NVR";
					}
					else if (parameters[13].ToLower().Contains("ridesafe xt"))
					{
						product_family_description = "RideSafe XT NVR";
					}
					else if (parameters[13].ToLower().Contains("x12"))
					{
						product_family_description = "X12 Series NVR";
					}
					else if (parameters[13].Contains("6000"))
					{
						product_family_description = "6000 Series NVR";
					}
					else if (parameters[13].ToLower().Contains("ridesafe"))
					{
						product_family_description = "Ridesafe Series NVR";
					}
					else if (parameters[13].ToLower().Contains("cameras"))
					{
						product_family_description = "IP Camera";
					}
					else
					{
						product_family_description = "";
					}

					if(product_family_description == "")
					{
						product_family_description = "Not Available";
					}

					string symptom = parameters[5];

					int symptom_id = -1;

					// Case-insensitive exact match on the symptom text; with duplicate texts the
					// first id in file order wins.
					var retlist = this.symptomMatchingList.Cast<Tuple<string, int>>().Where(item => item.Item1.ToLower() == symptom.ToLower()).Select(item => item.Item2).ToList();

					if (retlist.Count > 0)
					{
						symptom_id = retlist.First();
					}

					string temp_symptom_text = "";

					// When the text has no id, it is kept so it can be prefixed to the fault
					// description below.
					if (symptom_id == -1)
					{
						symptom_id = 14;//other symptom
						temp_symptom_text = symptom;
					}

					var rma = new JsonClasses.RMACreate();
					rma.shippingDetails = new JsonClasses.RMAShippingDetails();
					rma.productInformation = new JsonClasses.RMAProductInformation();
					rma.shippingDetails.shipToAddress = new JsonClasses.RMAShippingDetailsShipToAddress();

					#region Shipping

					rma.shippingDetails.firstName = FistNameEntry.Text;
					rma.shippingDetails.lastName = LastNameEntry.Text;
					rma.shippingDetails.company = CompanyEntry.Text;
					rma.shippingDetails.shipToAddress.shipToStreet = ShipToAddressEditor.Text;
					rma.shippingDetails.shipToAddress.shipToCity = CityEntry.Text;
					rma.shippingDetails.shipToAddress.shipToProvince = StateProvinceEntry.Text;
					rma.shippingDetails.shipToAddress.shipToZip = ZipCodeEntry.Text;
					rma.shippingDetails.shipToAddress.shipToCountry = CountryEntry.Text;
					rma.shippingDetails.contactType = contactType == null ? "" : contactType;
					rma.shippingDetails.trainingRef = trainingRef == null ? "" : trainingRef;
					rma.shippingDetails.sapid = sapID == null ? "" : sapID;
					rma.shippingDetails.phone = PhoneEntry.Text;

					if (PhoneExtEntry.Text != null && PhoneExtEntry.Text != "")
					{
						rma.shippingDetails.phone += "x" + PhoneExtEntry.Text;
					}

					rma.shippingDetails.email = EmailEntry.Text;

					#endregion

					#region Product

					rma.productInformation.productDescription = product_family_description;
					rma.productInformation.dvrGeneration = parameters[3] == "" ? "Generation not specified" : parameters[3];
					rma.productInformation.partNumber = parameters[7];
					rma.productInformation.warrantyStatus = parameters[8];
					rma.productInformation.warrantyExpiry = parameters[9];
					rma.productInformation.symptom = symptom_id;
					rma.productInformation.serialNumber = parameters[10];
					rma.productInformation.softwareVersion = parameters[4] == "" ? "Software version not specified" : parameters[4];
					// Any service-level text containing "repair", in any case, gives "Repair";
					// everything else gives "Replacement".
					rma.productInformation.rmaServiceLevel = parameters[1].ToLower().Contains("repair") ? "Repair" : "Replacement";

					string _faultdescription = parameters[0] == "" ? "Description not specified" : parameters[0];

					// For example, an unmatched symptom "Beeping" with description "Fan noisy"
					// gives "Symptom: Beeping - Fan noisy".
					_faultdescription = temp_symptom_text != "" ? "Symptom: " + temp_symptom_text + " - " + _faultdescription : _faultdescription;
					
					rma.productInformation.faultDescription = $"Raised via GURU. {_faultdescription}";

					var recordnum_raw = parameters[2].Trim();
					// Emptiness is judged on the trimmed value, but the untrimmed `parameters[2]`
					// is what gets XML-encoded.
					var recordnum = recordnum_raw == "" ? HttpUtility.XMLEncode("Not specified") : HttpUtility.XMLEncode(parameters[2]);

					rma.productInformation.customerReferenceNum = recordnum;
					#endregion

					#region Auth

					// Credentials are read at click time, so any change made after the page
					// appeared is used.
					DatabaseHandler.PartnersPortalCredentialsHandler.GetUserCredentials(out _user, out _password, out _email);

					rma.auth = new JsonClasses.Auth
					{
						email = _email,
						username = _user,
						password = _password
					};

					#endregion
					string address = $"https://webservices.lumenar.example/api/v1/rma";

					string response = "";

					// `DefaultValueHandling.Ignore` leaves out members that hold their default
					// value, such as null strings and zero ints.
					string stringa = JsonConvert.SerializeObject(rma, new JsonSerializerSettings { DefaultValueHandling = DefaultValueHandling.Ignore });

					activityIndicator = UserDialogs.Instance.Loading("Submitting RMA...");

					bool result = false;

					JsonClasses.RMAResponse responseMessage = null;

					// The request and the parsing run off the UI thread and report back through
					// captured locals. `message` and `rmaNumber` are then normalised to "", so the
					// checks below need no null tests.
					await Task.Run(() => 
					{
						try
						{
							object response_object = DependencyService.Get<IStreamService>().HttpGet(address, "", "", "", stringa, 15000, false);

							if(response_object != null)
							{
								response = (string)response_object;
								result = true;
							}
						}
						catch (Exception r)
						{
							result = false;
						}

						if (response != null && response != "")
						{
							try
							{
								responseMessage = JsonConvert.DeserializeObject<JsonClasses.RMAResponse>(response);
							}
							catch (Exception f)
							{
								responseMessage = new JsonClasses.RMAResponse();
								result = false;
							}
						}

						else
						{
							responseMessage = new JsonClasses.RMAResponse();
							result = false;
						}

						if(responseMessage.message == null)
						{
							responseMessage.message = "";
						}

						if (responseMessage.rmaNumber == null)
						{
							responseMessage.rmaNumber = "";
						}
					});

					activityIndicator.Hide();

					// A failed call, or a reply with neither a message nor an RMA number, gets the
					// generic connection alert. A non-empty message is treated as a server error
					// even if a number is present.
					if (!result || (responseMessage.message == "" && responseMessage.rmaNumber == ""))
					{
						await DisplayAlert("Error - RMA not submitted", "Please check your Internet connection and if necessary call Lumenar Tech Support", "OK");
					}

					else if (responseMessage.message != "")
					{
						await DisplayAlert("Error - RMA not submitted", responseMessage.message, "OK");
					}

					else if (responseMessage.rmaNumber != "")
					{
						await DisplayAlert("Success", $"RMA Submitted - Created ticket #: {responseMessage.rmaNumber}", "OK");

						DependencyService.Get<IAppleService>().SetClipboard(responseMessage.rmaNumber);
						
						// Any warranty status other than "in warranty", in any case, adds a second
						// alert before the page returns home.
						if(parameters[8].ToLower() != "in warranty")
						{
							await DisplayAlert("RMA Pending Completion", "To complete the out of warranty RMA, please reply to the email confirmation attaching a purchase order", "OK");
						}

						NavigationClass.GoToHomePage(this);
					}
                };
			}

			// Everything below runs on every appearance, so the shipping details are fetched again
			// each time the page is shown.
			firstTimeAppearing = false;

			// Do the alignment
			ShipToAddressEditor.HeightRequest = FistNameEntry.Height * 4.0;

			MainScrollView.VerticalIndicator = ScrollBarVisibility.Default;
			
			// The locals are reset here because only the click handler filled them during
			// first-time setup.
			_user = "";
			_password = "";
			_email = "";
			
			DatabaseHandler.PartnersPortalCredentialsHandler.GetUserCredentials(out _user, out _password, out _email);

			var x = new JsonClasses.AuthContainer();
			
			x.auth = new JsonClasses.Auth()
			{
				username = _user,
				password = _password,
				email = _email
			};
			
			// This payload holds only the credentials; the reply is expected to be a
			// shipping-details object.
			var stringa_shipping = JsonConvert.SerializeObject(x);

			activityIndicator = UserDialogs.Instance.Loading("Loading user info...");

			bool result_shipping = false;
			string response_shipping = "";
			string address_shipping = $"https://webservices.lumenar.example/api/v1/rma/shipping";

			JsonClasses.RMAShippingDetails shippingDetails = null;

			// Same pattern as the submit call: network work runs off the UI thread, and an empty
			// or unparseable reply yields an empty details object with the result set to false.
			await Task.Run(() => 
			{
				try
				{
					object response_object = DependencyService.Get<IStreamService>().HttpGet(address_shipping, "", "", "", stringa_shipping, 15000, false);

					if(response_object != null)
					{
						result_shipping = true;
						response_shipping = (string)response_object;
					}
				}
				catch (Exception m)
				{
					result_shipping = false;
				}

				if (response_shipping != null && response_shipping != "")
				{
					try
					{
						shippingDetails = JsonConvert.DeserializeObject<JsonClasses.RMAShippingDetails>(response_shipping);
					}
					catch (Exception r)
					{
						shippingDetails = new JsonClasses.RMAShippingDetails();
						result_shipping = false;
					}
				}

				else
				{
					shippingDetails = new JsonClasses.RMAShippingDetails();
					result_shipping = false;
				}

				if(shippingDetails.message == null)
				{
					shippingDetails.message = "";
				}
			});

			activityIndicator.Hide();

			// A server message takes precedence over a transport failure; in both cases an alert
			// is shown and the page is popped.
			if (shippingDetails.message != "")
			{
				await DisplayAlert("Error - Problems while gathering user information", shippingDetails.message, "OK");
				await Navigation.PopAsync();
			}

			else if (!result_shipping)
			{
				await AlertsClass.AlertInternetConnection(this);
				await Navigation.PopAsync();
			}

			else
			{
				// Only non-null fields overwrite the form, so any other entry keeps its current
				// text.
				if (shippingDetails.firstName != null)
				{
					FistNameEntry.Text = shippingDetails.firstName;
				}

				if (shippingDetails.lastName != null)
				{
					LastNameEntry.Text = shippingDetails.lastName;
				}

				if (shippingDetails.company != null)
				{
					CompanyEntry.Text = shippingDetails.company;
				}

				if (shippingDetails.shipToAddress.shipToStreet != null)
				{
					ShipToAddressEditor.Text = shippingDetails.shipToAddress.shipToStreet;
				}

				if (shippingDetails.shipToAddress.shipToCity != null)
				{
					CityEntry.Text = shippingDetails.shipToAddress.shipToCity;
				}

				if (shippingDetails.shipToAddress.shipToProvince != null)
				{
					StateProvinceEntry.Text = shippingDetails.shipToAddress.shipToProvince;
				}

				if (shippingDetails.shipToAddress.shipToCountry != null)
				{
					CountryEntry.Text = shippingDetails.shipToAddress.shipToCountry;
				}

				if (shippingDetails.shipToAddress.shipToZip != null)
				{
					ZipCodeEntry.Text = shippingDetails.shipToAddress.shipToZip;
				}

				string phonenumberphull = shippingDetails.phone;
				// For example, "5551234x12" splits into "5551234" and "12". A number with no "x"
				// fills only the main phone entry.
				string[] phonenumberextsplit = phonenumberphull != null ? phonenumberphull.Split(new char[] { 'x' }) : new string[0];

				if (phonenumberphull != null)
				{
					PhoneEntry.Text = phonenumberextsplit[0];
				}

				if (phonenumberextsplit.Length > 1)
				{
					PhoneExtEntry.Text = phonenumberextsplit[1];
				}

				if (shippingDetails.email != null)
				{
					EmailEntry.Text = shippingDetails.email;
				}

				// Copied even when null; the submit handler replaces null with "".
				contactType = shippingDetails.contactType;
				trainingRef = shippingDetails.trainingRef;
				sapID = shippingDetails.sapid;
			}
		}
	}
}
