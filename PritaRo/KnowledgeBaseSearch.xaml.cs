/*
 * Runs a knowledge-base search page backed by the partner-portal web service, using credentials
 * read from the local database. On each appearance the page checks for stored credentials and, on
 * its first successful appearance, loads data. If a product label came in through the constructor,
 * it searches issues for that product straight away. Otherwise it fills the product picker and
 * waits for the user. Picking a product fetches that product's releases, and the Search button
 * posts product, release and keywords to the issues endpoint. Every network call runs inside
 * Task.Run and sets local flags that the UI thread reads after the await to choose between an
 * error alert, a "not found" note or the result list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using System.Net.Http;
using System.Threading.Tasks;
using Acr.UserDialogs;
using static PritaRo.JsonClasses;
using Newtonsoft.Json;
using Xamarin.Forms.Xaml;

namespace PritaRo
{
	public partial class KnowledgeBaseSearch : CustomContentPage
	{
		/// <summary>
		/// Filled by the product load in OnAppearing; the release and search handlers look up a
		/// productId here by matching productName against the selector text.
		/// </summary>
		KnowledgeBaseProductResponse[] productsList;
		/// <summary>
		/// Created only in OnAppearing's first load; the selector and search handlers reuse it with
		/// Show and Hide.
		/// </summary>
		IProgressDialog activityIndicator;
		/// <summary>
		/// Product label taken from the constructor argument. When it is non-empty, the selectors
		/// are locked and OnAppearing searches issues directly instead of loading the product list.
		/// </summary>
		string parameter = "";
		string user = "";
		string password = "";
		string email = "";
		/// <summary>
		/// Cleared only after credentials are found, so a page left for login still does its first
		/// data load when it reappears.
		/// </summary>
		bool firstTime = true;
		/// <summary>
		/// Guards the one-time layout tweaks, which rely on widths already measured by the time the
		/// page appears.
		/// </summary>
		bool firstTimeForWidth = true;
		/// <summary>
		/// Ensures HasUnevenRows is set only before the first list is shown, in either OnAppearing
		/// or the search handler.
		/// </summary>
		bool firstTimeRow = true;

		protected async override void OnAppearing ()
		{
			base.OnAppearing ();

			// Button widths grow by 20% of their current size, so a 100-unit button gets a
			// WidthRequest of 120; doing this on every appearance would keep compounding.
			if (firstTimeForWidth) {

				if (DependencyService.Get<IDeviceInfoService> ().IsIphoneX ()) {
					BottomLayoutParent.Padding = new Thickness (0, 0, 0, 20);
				}

				if (DeviceUtility.DeviceFamily == DeviceFamily.Android) {
					LayoutLogin.BackgroundColor = Color.Black;
				}

				double widthButton = LogoutButton.Width;
				widthButton *= 1.20;
				LogoutButton.WidthRequest = widthButton;

				double widthButton2 = SearchButton.Width;
				widthButton2 *= 1.20;
				SearchButton.WidthRequest = widthButton2;

				SearchButton.HeightRequest = KeywordsEntry.Height;

			}
			firstTimeForWidth = false;

			// Credentials are re-read on every appearance, so returning from the login page, or
			// from a logout, re-runs this check.
			DatabaseHandler.PartnersPortalCredentialsHandler.GetUserCredentials (out user, out password, out email);
			// If any one of the three values is empty, the page counts as logged out. "Login"
			// pushes the login page and "Cancel" pops this page; neither path loads data.
			if (user == "" || password == "" || email == "") {
				LogoutButton.IsVisible = false;
				UserNameLabel.Text = "Not logged in";

				if (await DisplayAlert ("Missing Credentials", "Please log into the Partner Portal to continue", "Login", "Cancel")) {
					if (CheckIfAlreadyTapped()) {
						return;
					}
					await Navigation.PushAsync (new PartnersPortalLoginPage (""));
				} else {
					if (CheckIfAlreadyTapped()) {
						return;
					}
					await Navigation.PopAsync ();
				}
				return;
			}
			LogoutButton.IsVisible = true;
			UserNameLabel.Text = "User: " + user;


			KBListView.VerticalIndicator = ScrollBarVisibility.Default;


			// The progress dialog is created here and is not hidden until one of the two network
			// calls below finishes.
			if (firstTime) {
				firstTime = false;

				activityIndicator = Acr.UserDialogs.UserDialogs.Instance.Loading ("Please wait...");
				List<ForKnowledgeBaseListView> knowledgeBaseList = null;


				// With a preset product label, both selectors are grey and disabled. The release
				// text "All Releases" is later sent as releasename by the issue query below.
				if (parameter != "") {

					ProductSelectorLayout.BackgroundColor = Color.Gray;
					ProductSelector.IsEnabled = false;
					ProductSelector.Text = parameter;

					ReleaseSelectorLayout.BackgroundColor = Color.Gray;
					ReleaseSelector.IsEnabled = false;
					ReleaseSelector.Text = "All Releases";

				} else {

					// This branch always ends in the return after the product load, so no issue
					// search runs until the user presses Search.
					bool error = false;
					ProductSelector.IsEnabled = true;
					ProductSelector.Text = "Select Product";
					ReleaseSelector.IsEnabled = true;
					ReleaseSelector.Text = "Select Release";

					productsList = null;

					bool noElementsFound = false;

					await Task.Run (() => {

						string username = "";
						string password = "";
						string email = "";
						string responseString = "";

						DatabaseHandler.PartnersPortalCredentialsHandler.GetUserCredentials (out username, out password, out email);

						string URI = "https://webservices.partnerportal.example/api/v1/kb/products";

						string postData = JsonConvert.SerializeObject (new AuthContainer () {
							auth = new JsonClasses.Auth () {
								email = email, 
								username = username,
								password = password
							}
						});
						try {
							object response = DependencyService.Get<IStreamService> ().HttpGet (URI, "", "", "", postData, 15000, false, "", "application/json", true);
							if (response != null) {
								responseString = (string)response;
							}

							// The service answers a literal "not found" body, compared
							// case-insensitively, when there is nothing to list. Any other body is
							// parsed as a product array.
							if (responseString.ToLower () == "not found") {
								noElementsFound = true;
							} else {
								productsList = JsonConvert.DeserializeObject<KnowledgeBaseProductResponse []> (responseString);
							}

						} catch (Exception) {
							error = true;
						}

					});

					activityIndicator.Hide ();

					if (error) {
						await AlertsClass.AlertInternetConnection (this, "", "");
						if (CheckIfAlreadyTapped()) {
							return;
						}
						await Navigation.PopAsync ();
					} else {

						if (noElementsFound) {

							NoIssueLabel.IsVisible = true;
							KBListView.IsVisible = false;
							await DisplayAlert ("Note", "No Knowledge Base articles found with the current search parameters", "OK");

						} else {

							try {
								string[] pickerItems;
								// "Select Product" is placed first in the picker and doubles as
								// the placeholder that the Search handler rejects. If no array was
								// parsed, Select throws and the catch below turns it into the
								// connection alert.
								pickerItems = productsList.Select (product => product.productName).ToArray ();
								pickerItems = new string[]{ "Select Product" }.Concat (pickerItems).ToArray ();

								ProductSelector.SetPopupListSource (pickerItems);
								ProductSelector.Text = "Select Product";

								// Releases stay as a lone placeholder until a product is picked,
								// because the release list depends on the product id.
								string[] pickerItems2 = new string[]{ "Select Release" };
								ReleaseSelector.SetPopupListSource (pickerItems2);
								ReleaseSelector.Text = "Select Release";
							} catch (Exception) {
								error = true;
							}

							if (error) {
								await AlertsClass.AlertInternetConnection (this, "", "");
								if (CheckIfAlreadyTapped()) {
									return;
								}
								await Navigation.PopAsync ();
							} else {
								return;
							}
						}

					}
					return;

				}

				// Reached only with a preset product label: the label itself, not a productId, is
				// sent as the product.
				bool errorFound = false;
				bool noElementsFound2 = false;

				await Task.Run (() => {


					string responseString = "";
					string email = "";
					string username = "";
					string password = "";

					DatabaseHandler.PartnersPortalCredentialsHandler.GetUserCredentials (out username, out password, out email);

					string URI = "https://webservices.partnerportal.example/api/v1/kb/issues";

					string postData = JsonConvert.SerializeObject (new KnowledgeBaseIssueAuthRequest () {
						auth = new JsonClasses.Auth () {
							username = username,
							password = password,
							email = email
						},
						releasename = ReleaseSelector.Text,
						product = parameter,
						keywords = KeywordsEntry.Text
					});

					try {
						object response = DependencyService.Get<IStreamService> ().HttpGet (URI, "", "", "", postData, 15000, false, "", "application/json", true);
						if (response != null) {
							responseString = (string)response;
						}

						if (responseString.ToLower () == "not found") {
							noElementsFound2 = true;
						} else {
							KnowledgeBaseIssueResponse [] thisList = JsonConvert.DeserializeObject<KnowledgeBaseIssueResponse []> (responseString);
							// Each issue is flattened to strings for the list view. For example,
							// fixedProperty true becomes "true", and a null
							// fixedInWhichReleaseName becomes "".
							knowledgeBaseList = thisList.Select (element => new ForKnowledgeBaseListView {
								Description = element.description,
								IssueId = element.issueId.ToString(),
								Workaround = element.workaround,
								Fixed = element.fixedProperty ? "true" : "false",
								FixedInWhichReleaseName = element.fixedInWhichReleaseName != null ? element.fixedInWhichReleaseName : "",
								FoundInWhichReleaseName = element.foundInWhichReleaseName,
								ProductNames = element.productNames
							}).ToList<ForKnowledgeBaseListView>();
						}

					} catch (Exception) {
						errorFound = true;
						knowledgeBaseList = null;
					}

				});

				activityIndicator.Hide ();

				if (errorFound) {

					await AlertsClass.AlertInternetConnection (this, "", "");
					if (CheckIfAlreadyTapped()) {
						return;
					}
					await Navigation.PopAsync ();

				} else {

					if (noElementsFound2) {

						NoIssueLabel.IsVisible = true;
						KBListView.IsVisible = false;
						await DisplayAlert ("Note", "No Knowledge Base articles found with the current search parameters", "OK");

					} else {

						if (firstTimeRow) {
							KBListView.HasUnevenRows = true;
						}
						firstTimeRow = false;
				
						// A valid but empty array gets the same label as "not found", but without
						// the alert.
						if (knowledgeBaseList.Count() <= 0) {
							NoIssueLabel.IsVisible = true;
							KBListView.IsVisible = false;
						} else {
							NoIssueLabel.IsVisible = false;
							KBListView.IsVisible = true;
							if (knowledgeBaseList.Count () > 0) {
								// Only the first and last rows get 0 in notFirst and notLast;
								// every other row keeps the value ForKnowledgeBaseListView gives
								// it.
								knowledgeBaseList.First ().notFirst = 0;
								knowledgeBaseList.Last ().notLast = 0;
							}
							KBListView.ItemsSource = knowledgeBaseList;
						}
					}
				}
			}

		}

		public KnowledgeBaseSearch (string parameter)
		{
			InitializeComponent ();


			// Logging out removes the stored credentials and goes to the login page. When this
			// page appears again, the credential check in OnAppearing decides what happens.
			LogoutButton.Clicked += async delegate (object sender, EventArgs e) {

				DatabaseHandler.PartnersPortalCredentialsHandler.DeleteUserCredentials();

				if (CheckIfAlreadyTapped()) {
					return;
				}
				await Navigation.PushAsync (new PartnersPortalLoginPage(""));
			}; 

			// Both selectors use the popup layouts declared in XAML. Their list sources are filled
			// later, by the product load and by the product-selected handler.
			ProductSelector.SetCustomPopup(SelectionProductPopupLayout);
			ProductSelector.BackgroundColor = Color.Transparent;
			ProductSelector.TextColor = Color.Black;
			ProductSelector.SetPopupTitle("Please select Product");

			ReleaseSelector.SetCustomPopup(SelectionReleasePopupLayout);
			ReleaseSelector.BackgroundColor = Color.Transparent;
			ReleaseSelector.TextColor = Color.Black;
			ReleaseSelector.SetPopupTitle("Please select Release");

			ScrollFrame.Padding = DependencyService.Get<IDeviceInfoService> ().IsTablet () ? 40 : 20;

			// The argument is split on '*': the first part is a product name and the optional
			// second part holds keywords. For example, "Model 8000 Pro*reboot;loop" gives the
			// label "All 8000 Series" and keywords "reboot loop". An empty argument leaves
			// parameter "" and selects the picker path.
			string[] parameters = parameter.Split (new Char[] { '*' });
			this.parameter = parameters [0];
			// The checks run in order, so a name containing both "8000" and "4000" maps to the
			// 8000 family. Names matching none of the checks are kept as given.
			if (this.parameter.Contains ("8000")) {
				this.parameter = "All 8000 Series";
			} else if (this.parameter.Contains ("4000")) {
				this.parameter = "All 4000 Series";
			} else if (this.parameter.Contains ("ameras")) {
				this.parameter = "All Cameras";
			} else if (this.parameter.ToLower ().Contains ("x12") || this.parameter.ToLower ().Contains ("x04") || this.parameter.ToLower ().Contains ("x16")) {
				this.parameter = "All X-Series";
			}

			KeywordsEntry.Text = "";
			if (parameters.Length > 1) {
				KeywordsEntry.Text = parameters [1].Replace (';', ' ');
			}


			// Clearing SelectedItem lets the same row be tapped again. The tapped row object is
			// handed to the details page as is.
			KBListView.ItemTapped += (object sender, ItemTappedEventArgs e) => {
				((ListView)sender).SelectedItem = null;

				if (CheckIfAlreadyTapped()) {
					return;
				}
				Navigation.PushAsync (new KnowledgeBaseDetails ((ForKnowledgeBaseListView)e.Item), true);
			};




			// Picking a product asks the service for that product's releases. The product name is
			// turned into its productId through productsList, and the id is placed in the URL.
			ProductSelector.SelectedListPopupItem += async delegate(string itemSelected) {

				activityIndicator.Show();
				bool error = false;
				List<string> releaseNamesList = new List<string>();

				bool noElementsFound = false;

				await Task.Run(() => {
					string username = "";
					string password = "";
					string email = "";
					string responseString = "";

					string productSelected = productsList.Where(product => product.productName == itemSelected).Select(product => product.productId).FirstOrDefault().ToString();
					DatabaseHandler.PartnersPortalCredentialsHandler.GetUserCredentials(out username, out password, out email);

					string URI = "https://webservices.partnerportal.example/api/v1/kb/products/" + productSelected;

					string postData = JsonConvert.SerializeObject(new AuthContainer() {
						auth = new JsonClasses.Auth()
						{
							email = email,
							username = username,
							password = password
						}
					});
					// Only the request and parsing are inside this try; a failure here pops the
					// page after the connection alert.
					try {
						object response = DependencyService.Get<IStreamService> ().HttpGet (URI, "", "", "", postData, 15000, false, "", "application/json", true);
						if (response != null) {
							responseString = (string)response;
						}

						if (responseString.ToLower() == "not found")
						{
							noElementsFound = true;
						}else{
							KnowledgeBaseReleaseResponse [] result = JsonConvert.DeserializeObject<KnowledgeBaseReleaseResponse []>(responseString);
							releaseNamesList = result.Select(element => element.name).ToList();
						}
					}catch(Exception){
						error = true;
					}

				});

				activityIndicator.Hide();

				if (error)
				{
					await AlertsClass.AlertInternetConnection (this, "", "");
					if (CheckIfAlreadyTapped()) {
						return;
					}
					await Navigation.PopAsync();
				} else {

					if (noElementsFound)
					{
						NoIssueLabel.IsVisible = true;
						KBListView.IsVisible = false;
						await DisplayAlert("Note", "No Knowledge Base articles found with the current search parameters", "OK");
					}else{

						// An empty release array disables the selector and shows "No Releases".
						// "All Releases" is still placed at the head of the popup list either way.
						ReleaseSelector.IsEnabled = releaseNamesList.Count > 0;
						ReleaseSelector.Text = releaseNamesList.Count > 0 ? "Select Release" : "No Releases";

						string[] releaseNames = releaseNamesList.ToArray ();
						releaseNames = new string[]{ "All Releases" }.Concat (releaseNames).ToArray ();
						ReleaseSelector.SetPopupListSource (releaseNames);
					}

				}
			};

			SearchButton.Clicked += async delegate(object sender, EventArgs e) {

				// Only the product placeholder blocks a search; the release selector text is sent
				// unchanged as releasename.
				if (ProductSelector.Text == "Select Product") {

					await DisplayAlert("Missing Product Information", "Please select Product and Release", "OK");

				} else {
					
					string keywords = KeywordsEntry.Text;


					bool errorFound = false;

					activityIndicator.Show();

					List<ForKnowledgeBaseListView> knowledgeBaseList = null;


					bool noElementsFound = false;

					await Task.Run(() => {


						string responseString = "";
						string email = "";
						string username = "";
						string password = "";

						string productToSend = "";

						try {
							// Maps the shown product name to its productId. If the lookup throws,
							// the name itself is sent instead.
							productToSend = productsList.Where(product => product.productName == ProductSelector.Text).Select(product => product.productId).FirstOrDefault().ToString();
						}catch(Exception){
							productToSend = ProductSelector.Text;
						}

						// These family labels match no productName in productsList, so the id
						// lookup above may give "0". Here the label itself is sent
						// as the product instead. "All X-Series" is not in this list.
						if (ProductSelector.Text == "All 8000 Series" || ProductSelector.Text == "All 4000 Series" || ProductSelector.Text == "All Cameras") {
							productToSend = ProductSelector.Text;
						}
						

						DatabaseHandler.PartnersPortalCredentialsHandler.GetUserCredentials(out username, out password, out email);

						string URI = "https://webservices.partnerportal.example/api/v1/kb/issues";

						string postData = JsonConvert.SerializeObject(new KnowledgeBaseIssueAuthRequest()
						{
							auth = new JsonClasses.Auth() {
								email = email,
								username = username,
								password = password
							},
							releasename = ReleaseSelector.Text,
							product = productToSend,
							keywords = KeywordsEntry.Text
						});
				
						// Parsing and mapping match the preset-product query in OnAppearing, so
						// the list view gets the same row shape from both paths.
						try {

							object response = DependencyService.Get<IStreamService> ().HttpGet (URI, "", "", "", postData, 15000, false, "", "application/json", true);
							if (response != null) {
								responseString = (string)response;
							}

							if (responseString.ToLower() == "not found")
							{
								noElementsFound = true;
							}else{
								KnowledgeBaseIssueResponse [] thisList = JsonConvert.DeserializeObject<KnowledgeBaseIssueResponse []>(responseString);
								knowledgeBaseList = thisList.Select(element => new ForKnowledgeBaseListView
								{
									Description = element.description,
									IssueId = element.issueId.ToString(),
									Workaround = element.workaround,
									Fixed = element.fixedProperty ? "true" : "false",
									FixedInWhichReleaseName = element.fixedInWhichReleaseName != null ? element.fixedInWhichReleaseName : "",
									FoundInWhichReleaseName = element.foundInWhichReleaseName,
									ProductNames = element.productNames
								}
								).ToList<ForKnowledgeBaseListView>();
							}

						}catch(Exception){
							errorFound = true;
							knowledgeBaseList = null;
						}

					});

					activityIndicator.Hide();

					if (errorFound)
					{
						await AlertsClass.AlertInternetConnection (this, "", "");
						if (CheckIfAlreadyTapped()) {
							return;
						}
						await Navigation.PopAsync();
					}else{

						if (noElementsFound)
						{
							NoIssueLabel.IsVisible = true;
							KBListView.IsVisible = false;
							await DisplayAlert("Note", "No Knowledge Base articles found with the current search parameters", "OK");
						} else 
						{
							// From here on the result handling mirrors OnAppearing: an empty array
							// shows the label, and otherwise the first and last rows are marked
							// and the list is rebound.
							if (firstTimeRow) {
								KBListView.HasUnevenRows = true;
							}
							firstTimeRow = false;

							if (knowledgeBaseList.Count () <= 0) {
								NoIssueLabel.IsVisible = true;
								KBListView.IsVisible = false;
							}
							else {
								NoIssueLabel.IsVisible = false;
								KBListView.IsVisible = true;
								if ((knowledgeBaseList.Count ()) > 0) {
									knowledgeBaseList.First ().notFirst = 0;
									knowledgeBaseList.Last ().notLast = 0;
								}
								KBListView.ItemsSource = knowledgeBaseList;
							}
						}
					}

				}



			};

		}
		}
}
