/*
 * Lets the user pick a troubleshooting fault from the alerts that are active on the recorder. The
 * page asks for the recorder's admin password when none is stored, then opens an HTTP session and,
 * on recorders that are not RMP types, an SSH link to read the software version. It then fetches
 * the alerts with a SOAP call and shows them next to the troubleshooting groups whose symptoms
 * match them. Control runs from OnAppearing or the password popup, through
 * ProvisioningUtilities.CheckNVRForData, into GoToAlerts and then GetAlerts. These methods share
 * NVRDeviceSession, the global App credentials and the static alert map. Any failure ends on the
 * connection wizard, the password popup or a pop back to the previous page.
 */
#region Using Directives

using Acr.UserDialogs;
using PdfSharpCore.Pdf;
using Renci.SshNet;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Xml.Linq;
using Xamarin.Forms;
using PritaRo.SourceCode.AuditReport;

#endregion

namespace PritaRo
{
	/// <summary>
	/// Page that lists the active NVR alerts and the troubleshooting faults matching them
	/// </summary>
	/// <seealso cref="PritaRo.CustomContentPage" />
	public partial class AgentAlertsFilterPage : CustomContentPage
	{
		#region Private Variables

		/// <summary>
		/// Recorder address taken from the audit utilities; every session, SSH, SOAP and logout
		/// call on this page targets it.
		/// </summary>
		private static readonly string NVRAddress = SecurityAuditUtilities.NVRMainAddress;

		/// <summary>
		/// Rebuilt on each GoToAlerts and GetAlerts run and set to null when Connect throws, which
		/// is why later checks test for null before reading IsConnected.
		/// </summary>
		private SshClient sshClient;
		/// <summary>
		/// Parsed from the constructor's string argument and handed on to TroubleshootingStepsPage;
		/// any text other than "true" or "false" in any letter case leaves it false.
		/// </summary>
		private bool fromRMA;
		/// <summary>
		/// Shared loading dialog: OnAppearing creates a fresh one each time, and CheckConnection
		/// and GoToAlerts reuse it by changing its title and showing it again; GetAlerts uses its
		/// own local dialog instead.
		/// </summary>
		private IProgressDialog activityIndicator;
        /// <summary>
        /// Guard against double taps in ListViewTapped: the first tap clears it and OnAppearing
        /// sets it again when the page comes back into view.
        /// </summary>
        private bool backgroundEnabled = true;

		/// <summary>
		/// Product family key that selects the troubleshooting data, the Wi-Fi port, the dongle
		/// setting and the RMP check.
		/// </summary>
		private string product_group = "";

		/// <summary>
		/// Class of the last SSH connect failure as returned by GetSSHClientError; GoToAlerts reads
		/// it to choose between asking for the password again and sending the user to the
		/// connection wizard.
		/// </summary>
		private SSHClientUtility.SshErrorType sshClientError = SSHClientUtility.SshErrorType.None;
		#region Current Alerts

		/// <summary>
		/// Passed as the last argument of CheckNVRForData; it is true only until the first data
		/// check or the first press of the password OK button.
		/// </summary>
		private bool firstCheckNVRData = true;
		/// <summary>
		/// Session string from HttpUtility.GetDeviceSession; it counts as valid only while it
		/// contains "sessionId" and is emptied otherwise, and a non-empty value makes
		/// OnDisappearing log out.
		/// </summary>
		private string NVRDeviceSession = "";

        /// <summary>
        /// Static, so every instance of the page shares one map from alert code to display texts,
        /// filled once by InitAlertMapping.
        /// </summary>
        private static readonly Dictionary<string, AlertDescriptionInfo> AlertDescriptionMap = new Dictionary<string, AlertDescriptionInfo>();
		#endregion

		#endregion

		#region Constructor

		/// <summary>
		/// product_group may be empty, in which case the selected product's family is used; fromRMA
		/// arrives as text and is parsed further down.
		/// </summary>
		public AgentAlertsFilterPage(string product_group, string fromRMA = "false")
		{
			InitializeComponent();

			// When the family equals the one tested below, the model name plus " Series" replaces
			// it, e.g. model "M1" gives "M1 Series".
			if (product_group == "" && App.SelectedProductType.family != "")
			{
				product_group = App.SelectedProductType.family;
				if (product_group == "RideSafe Series")
				{
					product_group = App.SelectedProductType.model + " Series";
				}
			}

			// Must run before any alert is parsed, since ParseTitle and ParseDescription read the
			// map it fills.
			InitAlertMapping();

			// On Apple tablets the XAML password entry is replaced by a new centered one inside a
			// ContentView, so the PasswordEntry field then refers to the new control that both
			// button handlers read.
			if (DependencyService.Get<IDeviceInfoService>(DependencyFetchTarget.GlobalInstance).IsTablet() && DeviceUtility.DeviceFamily == DeviceFamily.Apple)
			{
				PasswordButtonsLayout.Spacing = 30;
				NotesLayout.Padding = new Thickness(10, 20, 10, 20);
				NotesLayout.Children.Remove(PasswordEntry);
				ContentView CVPass = new ContentView();
				CVPass.HorizontalOptions = LayoutOptions.FillAndExpand;
				CVPass.VerticalOptions = LayoutOptions.FillAndExpand;

				// The new entry starts with the prompt as its text; the handlers and OnAppearing
				// clear it before the popup is used.
				PasswordEntry = new CustomEntry { IsPassword = true, Text = "Insert NVR Password", HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };
				CVPass.Content = PasswordEntry;
				// Index 1 puts the new entry where the removed one sat, just after the first child
				// of NotesLayout.
				NotesLayout.Children.Insert(1, CVPass);
				PasswordButtonsLayout.HorizontalOptions = LayoutOptions.Center;
				PasswordButtonsLayout.VerticalOptions = LayoutOptions.Center;
				PasswordLabel.HorizontalOptions = LayoutOptions.Fill;
				PasswordLabel.VerticalOptions = LayoutOptions.Start;
				PasswordOKButton.HorizontalOptions = LayoutOptions.End;
				PasswordOKButton.VerticalOptions = LayoutOptions.End;
				PasswordCancelButton.HorizontalOptions = LayoutOptions.Start;
				PasswordCancelButton.VerticalOptions = LayoutOptions.End;
			}

			// Cancel fades the popup out and then leaves the page, so no alerts are loaded without
			// a password.
			PasswordCancelButton.Clicked += (object sender, EventArgs e) =>
			{
				PopupLayout.Opacity = 1f;
				PasswordEntry.Text = "";
				// Animate arguments: opacity goes from 1 to 0, at a rate of 1 ms per frame, over
				// 500 ms, with linear easing; the repeat callback returns false so the fade runs
				// once.
				this.Animate("animation", (d) =>
				{
					PopupLayout.Opacity = d;
				},
							 1,
							 0,
							 1,
							 500,
							 Easing.Linear,
							 (a, b) =>
							 {
								 PopupLayout.IsVisible = false;
								 Navigation.PopAsync();
							 },
							() => { return false; });
			};

			// OK stores the typed password with the fixed user "admin" in the global App
			// credentials, then, once the fade ends, hands GoToAlerts to CheckNVRForData as its
			// callback.
			PasswordOKButton.Clicked += (object sender, EventArgs e) =>
			{
				firstCheckNVRData = false;
				PopupLayout.Opacity = 1f;
				// A null entry text is stored as an empty string, which OnAppearing treats as "no
				// password yet".
				App.provisioningPass = PasswordEntry.Text == null ? "" : PasswordEntry.Text;
				App.provisioningUser = "admin";

				this.Animate("animation", (d) =>
				{
					PopupLayout.Opacity = d;
				},
							 1,
							 0,
							 1,
							 500,
							 Easing.Linear,
							 async (a, b) =>
							 {
								 App.provisioningUser = "admin";
								 App.provisioningPass = PasswordEntry.Text; ;
								 PopupLayout.IsVisible = false;
								 // firstCheckNVRData was already cleared when the button was
								 // pressed, so this call always receives false.
								 await ProvisioningUtilities.CheckNVRForData(GoToAlerts, activityIndicator, true, this, PasswordLabel, PopupLayout, true, product_group, firstCheckNVRData);
								 firstCheckNVRData = false;
							 },
							() => { return false; });
			};

			// Clears the warranty page's issue fields so that only a tap on this page's fault list
			// sets them again.
			WarrantyCheckPage.issueFromTroubleshooting = "";
			WarrantyCheckPage.issueCodeFromTroubleshooting = "";

			if (fromRMA.ToLower() == "false")
			{
				this.fromRMA = false;
			}
			else if (fromRMA.ToLower() == "true")
			{
				this.fromRMA = true;
			}

			this.product_group = product_group;
			// UseWifiDongle decides which connection wizard variant the failure branches open.
			UseWifiDongle = ProvisioningUtilities.UseWifiDongle(this.product_group);

			// Only the first product whose product_type equals product_group is used; its groups
			// appear unfiltered until GetAlerts replaces the list with the matching ones.
			var products = App.troubleshootingHandler.products.Where(p => p.product_type == product_group);
			var products_forlist = products.FirstOrDefault();
			if (products_forlist != null)
			{
				FaultsListView.ItemsSource = products_forlist.groups;
				FaultsListView.HasUnevenRows = true;
				FaultsListView.ItemTapped += ListViewTapped;
			}

			DescriptionListView.HasUnevenRows = true;
			// Clearing the selection stops a tapped alert row from staying highlighted.
			DescriptionListView.ItemTapped += (object sender, ItemTappedEventArgs e) =>
			{
				((ListView)sender).SelectedItem = null;
			};
        }
        #endregion
        /// <summary>
        /// True until the end of the first OnAppearing; it picks the one-time sizing code and
        /// whether a failed Wi-Fi check asks before opening the wizard.
        /// </summary>
        private bool firstTime = true;
        /// <summary>
        /// The parameter hides the field of the same name. A connection counts only when the SSID
        /// starts with "MN" and the recorder port answers the check; a missing password or a
        /// changed SSID then opens the password popup, otherwise alerts load with port "80".
        /// </summary>
        async Task CheckConnection(bool firstTime)
		{
			bool connected = false;
			string ssid = await DependencyService.Get<IWifiSettingsService>(DependencyFetchTarget.GlobalInstance).GetCurrentWifiName();

			// An empty SSID or any other prefix skips the port check entirely and goes to the
			// wizard prompt.
			if (ssid == "" || !ssid.StartsWith("MN", StringComparison.CurrentCulture))
				connected = false;
			else {

				if (activityIndicator == null)
				{
					activityIndicator = UserDialogs.Instance.Loading("Verifying NVR connection status...", null, null, true, null);
				}
				else
				{
					activityIndicator.Title = "Verifying NVR connection status...";
					activityIndicator.Show();
				}
				// The port check runs on the thread pool and writes its result into the captured
				// local before the dialog is hidden.
				await Task.Run(async () =>
				{
					if (await DependencyService.Get<IWifiSettingsService>(DependencyFetchTarget.GlobalInstance).CheckConnectionPort(
						NVRAddress,
						ProvisioningUtilities.GetWifiConnectionPort(product_group),
						6))
					{
						connected = true;
					}
				});
				activityIndicator.Hide();

			}

			if (connected)
			{
				// A different SSID than the last connection means the stored password may belong
				// to another recorder, so it is asked for again.
				if (App.provisioningPass == "" || App.lastWifiConnectionName != ssid)
				{
					PopupLayout.Opacity = 0f;
					PopupLayout.IsVisible = true;
					PasswordEntry.Text = "";

					this.Animate("animation", (d) =>
					{
						PopupLayout.Opacity = d;
					},
								 0,
								 1,
								 1,
								 500,
								 Easing.Linear,
								 (a, b) =>
								 {

								 },
								() => { return false; });
				}
				else
				{
					App.provisioningUser = "admin";
					await GoToAlerts("80");
				}
			}
			else
			{
				if (await DisplayAlert("NVR Connection Required", "You are not connected to the NVR. You will be now redirected to the connection wizard", "OK", "Cancel"))
					await Navigation.PushAsync(new ConnectionWizardMainPage(true, product_group, UseWifiDongle));
				else
					await Navigation.PopAsync();
			}
		}

		/// <summary>
		/// Logging out here keeps no session open on the recorder after leaving; LogoutFromNVR
		/// empties the field so a second disappearance does not log out again.
		/// </summary>
		protected override void OnDisappearing()
		{
			base.OnDisappearing();
			Console.WriteLine("AgentAlertsFilterPage disappearing");
            if (NVRDeviceSession != "")
            {
                LogoutFromNVR(NVRAddress, App.provisioningHttpsPort, NVRDeviceSession);
            }
        }

		/// <summary>
		/// Runs on every appearance: it makes a new dialog, reopens the tap guard, checks Wi-Fi and
		/// then opens the wizard, shows the password popup or starts the data check.
		/// </summary>
		protected async override void OnAppearing()
		{
			base.OnAppearing();

			// The fourth argument is false, so the dialog is created hidden and only shown by the
			// steps that need it.
			activityIndicator = UserDialogs.Instance.Loading("Verifying NVR connection status...", null, null, false, null);
            backgroundEnabled = true;
			if (firstTime)
			{
				MainTroubleshootingPage.currentPage = this;

				// Sizes follow the cancel button's font, e.g. font size 20 gives buttons 180 wide
				// and an entry 360 wide and 60 high with font size 40.
				if (DependencyService.Get<IDeviceInfoService>(DependencyFetchTarget.GlobalInstance).IsTablet() && DeviceUtility.DeviceFamily == DeviceFamily.Apple)
				{
					PasswordOKButton.WidthRequest = PasswordCancelButton.FontSize * 9;
					PasswordCancelButton.WidthRequest = PasswordOKButton.WidthRequest;
					PasswordEntry.WidthRequest = PasswordOKButton.WidthRequest * 2;
					PasswordEntry.HeightRequest = PasswordCancelButton.FontSize * 3;

					PasswordEntry.FontSize = PasswordCancelButton.FontSize * 2;

				}
				else
				{
					// Elsewhere only the button heights change, e.g. font size 20 gives a height
					// of 26.
					PasswordOKButton.HeightRequest = PasswordOKButton.FontSize * 1.3;
					PasswordCancelButton.HeightRequest = PasswordCancelButton.FontSize * 1.3;

				}

				PasswordLabel.HorizontalTextAlignment = TextAlignment.Center;
			}

            if(!await ProvisioningUtilities.CheckWiFiConnectivity(activityIndicator, product_group))
            {
                // On the first appearance the wizard opens without asking; on later ones the user
                // may decline and leave the page.
                if (!firstTime)
                {
                    if (await DisplayAlert("NVR Connection Required", "You are not connected to the NVR. You will be now redirected to the connection wizard", "OK", "Cancel"))
                        await Navigation.PushAsync(new ConnectionWizardMainPage(true, product_group, UseWifiDongle));
                    else
                        await Navigation.PopAsync();
                }
                else
                    await Navigation.PushAsync(new ConnectionWizardMainPage(true, product_group, UseWifiDongle));
            }
            else if (App.provisioningPass == "")
            {
                // The popup starts transparent and fades in from 0 to 1 over 500 ms; its buttons
                // continue the flow.
                PopupLayout.Opacity = 0f;
                PopupLayout.IsVisible = true;
                PasswordEntry.Text = "";

                this.Animate("animation", (d) =>
                {
                    PopupLayout.Opacity = d;
                },
                             0,
                             1,
                             1,
                             500,
                             Easing.Linear,
                             (a, b) =>
                             {

                             },
                            () => { return false; });
            }
            else
            {
                App.provisioningUser = "admin";
                // With a stored password the data check runs straight away and calls GoToAlerts
                // when it succeeds.
                await ProvisioningUtilities.CheckNVRForData(GoToAlerts, activityIndicator, true, this, PasswordLabel, PopupLayout, true, product_group, firstCheckNVRData);
                firstCheckNVRData = false;
            }
            // Cleared after every branch, including those that navigate away.
            firstTime = false;
		}

		/// <summary>
		/// Needs an SSID of exactly four characters starting with "MN". It reuses or opens the HTTP
		/// session and, on recorders that are not RMP types, reads the software version over SSH; a
		/// credential error reopens the password popup, other failures lead to the wizard, an old
		/// version shows a notice and pops, and only a valid session with a supported version
		/// reaches GetAlerts.
		/// </summary>
		public async Task GoToAlerts(string httpPort)
		{
			string ssid = await DependencyService.Get<IWifiSettingsService>(DependencyFetchTarget.GlobalInstance).GetCurrentWifiName();
			if (ssid.StartsWith("MN") && ssid.Length == 4)
			{
				bool notSupported = false;
				if (activityIndicator == null)
				{
					activityIndicator = UserDialogs.Instance.Loading("Please wait...", null, null, true, null);
				}
				else
				{
					activityIndicator.Title = "Please wait...";
					activityIndicator.Show();
				}

				bool versionError = false;
				bool isSessionValid = false;
				var isUserNameError = false;
				// An existing session is reused, so the login request runs only once per session.
				if(NVRDeviceSession == "")
				{
					NVRDeviceSession = HttpUtility.GetDeviceSession(NVRAddress, App.provisioningHttpsPort, App.provisioningUser, App.provisioningPass, true);
				}
				// Validity is judged only by the "sessionId" text in the returned string; anything
				// else is discarded so the next run logs in again.
				if (NVRDeviceSession.Contains("sessionId"))
				{
					isSessionValid = true;
				}
				else
				{
					NVRDeviceSession = "";
					isSessionValid = false;
				}

				// RMP recorders skip SSH, so for them only the HTTP session decides, and
				// versionError and notSupported stay false.
				if (!DeviceUtility.IsRMPRecorder(product_group))
				{
					sshClient = SSHClientUtility.GetSSHClient(NVRAddress, SecurityAuditUtilities.NVRSSHPort, App.provisioningUser, App.provisioningPass);
					try
					{
						sshClient.Connect();
						Console.WriteLine("ssh client isConnected:" + sshClient.IsConnected);
					}
					catch (Exception ex)
					{
						sshClient = null;
						Console.WriteLine("ssh connection exception:" + ex.Message);
						// The error class is derived from the exception message text.
						sshClientError = SSHClientUtility.GetSSHClientError(ex.Message);
					}

					if (sshClient != null && sshClient.IsConnected)
						await Task.Run(() =>
						{
							try
							{
								string command = "./showvers";
								string _NVRVersion = sshClient.RunCommand(command).Result;
								string[] result = _NVRVersion.Split(new string[] { "Unit Software" }, StringSplitOptions.None);

								if (result.Length > 1)
								{
									var NVRVersion = result[1].TrimStart().Split('\n')[0];
									if (new Version(NVRVersion) < new Version("5.7.8.0"))
									{
										notSupported = true;
										return;
									}
								}
								else
								{
									// Output without the marker counts as a version error, which
									// is handled like an invalid session below.
									versionError = true;
								}
							}
							catch (Exception ex)
							{
								// Any exception here, including Version failing on a malformed
								// string, is treated as an unsupported recorder.
								notSupported = true;
							}

						});

					// For these recorders a valid session also needs a live SSH link.
					if (isSessionValid)
					{
						isSessionValid = sshClient != null && sshClient.IsConnected;
					}
					// Only a credential-type SSH failure sends the user back to the password
					// popup; every other failure goes to the wizard.
					if (versionError || !isSessionValid)
					{
						isUserNameError = sshClientError == SSHClientUtility.SshErrorType.CredentialError;
					}

					// The link is closed once the version is read; GetAlerts opens its own.
					if (sshClient != null && sshClient.IsConnected)
						sshClient.Disconnect();
				}

				// Hidden before any dialog or popup so the loading overlay does not cover it.
				activityIndicator.Hide();

				if (versionError || !isSessionValid)
				{
					if (isUserNameError)
					{
						PasswordLabel.Text = "Please re-type the admin password";

						PopupLayout.Opacity = 0f;
						PopupLayout.IsVisible = true;
						PasswordEntry.Text = "";

						this.Animate("animation", (d) =>
						{
							PopupLayout.Opacity = d;
						},
									 0,
									 1,
									 1,
									 500,
									 Easing.Linear,
									 (a, b) =>
									 {

									 },
									() => { return false; });
					}
					else
					{
						if (await DisplayAlert("NVR Connection Required", "You are not connected to the NVR. You will be now redirected to the connection wizard", "OK", "Cancel"))
							await Navigation.PushAsync(new ConnectionWizardMainPage(true, product_group, UseWifiDongle));
						else
							await Navigation.PopAsync();
					}
				}
				else
				{
					// Reached only with a valid session and a parsed version, so notSupported
					// alone decides between loading alerts and leaving.
					if (!notSupported) {
						await GetAlerts(httpPort);
					}else {
						await DisplayAlert("Alert", "This functionality is supported only for NVR software 5.7.8 and greater", "OK");
						await Navigation.PopAsync();
					}
				}
			}
			else
			{
				if (await DisplayAlert("NVR Connection Required", "You are not connected to the NVR. You will be now redirected to the connection wizard", "OK", "Cancel"))
					await Navigation.PushAsync(new ConnectionWizardMainPage(true, product_group, UseWifiDongle));
				else
					await Navigation.PopAsync();
			}
		}

	/// <summary>
	/// Takes the product's symptoms at the indices listed in the group's symptomps_pos and returns
	/// true when any alert code matches one, after lower-casing and turning ": " into "*", e.g.
	/// "disk.state: failed" becomes "disk.state*failed". The counter rises once per symptom inside
	/// the Where, so it acts as the symptom's index; symptoms must already be lower case to match.
	/// </summary>
	public bool VerifyFilter(MainXMLHandler.Product product, MainXMLHandler.Group element, AlertDescriptionClass[] alertsList)
	{
		int count = 0;
		foreach (string symptom in product.symptoms.Where(symptom => element.symptomps_pos.Contains(count++)).ToArray())
		{
			foreach (AlertDescriptionClass alert in alertsList)
			{
				if (alert.code.ToLower().Replace(": ", "*") == symptom)
				{
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Turns a raw source id into a readable label when no camera name is known, e.g. "video.ip-3"
	/// gives "IP Camera 3" and "video.v-2" gives "Camera 2".
	/// </summary>
	private string ParseSource (string source)
	{
		return source.Replace ("video.ip-", "IP Camera ").Replace ("video.v-", "Camera ");
	}

		/// <summary>
		/// A mapped code returns its issue text, e.g. "system.fan" gives "Fan Failed"; an unknown
		/// code falls back to "code: value".
		/// </summary>
		private string ParseTitle(string alertCode, string alertValue)
		{
            if (AlertDescriptionMap.ContainsKey(alertCode))
            {
                return AlertDescriptionMap[alertCode].issue;
            }
			return alertCode + ": " + alertValue;
		}

		/// <summary>
		/// Per-value text wins when the entry has one, e.g. "disk.state" with "readonly" gives
		/// "Disk is read-only"; otherwise the entry's general description is returned, and an
		/// unknown code gives an empty string.
		/// </summary>
		private string ParseDescription(string alertCode, string alertValue)
		{
            if (AlertDescriptionMap.ContainsKey(alertCode))
            {
                if (alertValue != "" && AlertDescriptionMap[alertCode].descriptionCodeMap != null && AlertDescriptionMap[alertCode].descriptionCodeMap.Count > 0)
                {
                    if (AlertDescriptionMap[alertCode].descriptionCodeMap.ContainsKey(alertValue))
                        return AlertDescriptionMap[alertCode].descriptionCodeMap[alertValue];
                    else
                        return AlertDescriptionMap[alertCode].description;
                }
                else
                    return AlertDescriptionMap[alertCode].description;
            }
            return "";
		}

		/// <summary>
		/// The Count check makes the static map fill only once, since Add throws on a key that is
		/// already present.
		/// </summary>
		private void InitAlertMapping()
		{
			if (AlertDescriptionMap.Count == 0)
            {
                // Keys are the alertCode values from the recorder's AlertEntry elements; issue
                // becomes the alert row's title.
                AlertDescriptionMap.Add("channel.state", new AlertDescriptionInfo { issue = "Camera Disconnected", description = "Camera connection failed" });
                AlertDescriptionMap.Add("channel.analytic.area_obstruction.license", new AlertDescriptionInfo { issue = "Camera Analytic Unlicensed", description = "Area obstruction detection not licensed" });
                AlertDescriptionMap.Add("channel.analytic.object_tracking.license", new AlertDescriptionInfo { issue = "Camera Analytic Unlicensed", description = "Security analytics not licensed" });
                AlertDescriptionMap.Add("channel.analytic.people_counting.license", new AlertDescriptionInfo { issue = "Camera Analytic Unlicensed", description = "People counting not licensed" });
                AlertDescriptionMap.Add("channel.analytic.scene_verification.license", new AlertDescriptionInfo { issue = "Camera Analytic Unlicensed", description = "Intelligent scene verification not licensed" });
                AlertDescriptionMap.Add("channel.analytic.scene_verification.learn", new AlertDescriptionInfo { issue = "Camera Analytic Failed", description = "Intelligent scene verification failed to calibrate" });
                // Entries with an empty description still give a title through ParseTitle;
                // ParseDescription returns the empty text for them.
                AlertDescriptionMap.Add("channel.receiving", new AlertDescriptionInfo { issue = "Camera Capture Reduced", description = "" });

                // This entry has no general description; its texts are chosen by the alert value
                // through descriptionCodeMap.
                AlertDescriptionMap.Add("disk.state", new AlertDescriptionInfo
                {
                    issue = "Disk Error",
                    descriptionCodeMap = new Dictionary<string, string>
                    {
                        { "readonly", "Disk is read-only" },
                        { "missing", "Disk failed or missing" },
                        { "failed", "Disk is unusable" },
                        { "repairfailed", "Disk repair failed" },
                        { "repairrequir", "Disk repair required" }
                    }
                });
                AlertDescriptionMap.Add("disk.smart", new AlertDescriptionInfo { issue = "Disk Warning", description = "" });
                AlertDescriptionMap.Add("disk.changed", new AlertDescriptionInfo { issue = "Disk Changed", description = "" });

                AlertDescriptionMap.Add("system.clock", new AlertDescriptionInfo { issue = "Device Time Incorrect", description = "" });
                AlertDescriptionMap.Add("system.gps", new AlertDescriptionInfo { issue = "GPS Signal Lost", description = "" });
                AlertDescriptionMap.Add("system.ioboard", new AlertDescriptionInfo { issue = "IO Board Disconnected", description = "" });
                AlertDescriptionMap.Add("system.overcurrent", new AlertDescriptionInfo { issue = "Overcurrent", description = "" });
                AlertDescriptionMap.Add("system.dataport", new AlertDescriptionInfo { issue = "Data Port Disconnected", description = "" });
                AlertDescriptionMap.Add("system.auth.local", new AlertDescriptionInfo { issue = "Local Login Enabled", description = "" });
                AlertDescriptionMap.Add("system.software", new AlertDescriptionInfo { issue = "Software Reset", description = "" });
                AlertDescriptionMap.Add("system.startup", new AlertDescriptionInfo { issue = "Hardware Reset", description = "" });
                AlertDescriptionMap.Add("system.fan", new AlertDescriptionInfo { issue = "Fan Failed", description = "" });
                AlertDescriptionMap.Add("system.key", new AlertDescriptionInfo { issue = "Key Switch", description = "" });
                AlertDescriptionMap.Add("system.power", new AlertDescriptionInfo { issue = "Power Off", description = "" });
                AlertDescriptionMap.Add("system.battery", new AlertDescriptionInfo { issue = "Battery Warning", description = "" });
                AlertDescriptionMap.Add("system.temperature", new AlertDescriptionInfo { issue = "Temperature Warning", description = "" });
                AlertDescriptionMap.Add("system.hardware", new AlertDescriptionInfo { issue = "Hardware Missing", description = "" });
                AlertDescriptionMap.Add("system.recording", new AlertDescriptionInfo { issue = "Recording Failed", description = "" });
                AlertDescriptionMap.Add("system.retention", new AlertDescriptionInfo { issue = "Retention Warning", description = "" });
                AlertDescriptionMap.Add("system.lastupdate", new AlertDescriptionInfo { issue = "Upgrade Failed", description = "" });
                AlertDescriptionMap.Add("switch.state", new AlertDescriptionInfo { issue = "Switch Disconnected", description = "" });
                AlertDescriptionMap.Add("alarm.state", new AlertDescriptionInfo { issue = "Alarm Not Ready", description = "" });
                AlertDescriptionMap.Add("license.expiring", new AlertDescriptionInfo { issue = "License Expiring", description = "" });
                AlertDescriptionMap.Add("system.streaming", new AlertDescriptionInfo { issue = "Stream Failed", description = "" });
                AlertDescriptionMap.Add("system.configured", new AlertDescriptionInfo { issue = "Misconfigured Camera", description = "" });

                // Resource limit alerts: bandwidth, CPU load and memory.
                AlertDescriptionMap.Add("system.bandwidth.recording.limit.exceeded", new AlertDescriptionInfo { issue = "Recording Bandwidth", description = "High recording bandwidth usage" });
                AlertDescriptionMap.Add("system.bandwidth.incoming.ip.limit.exceeded", new AlertDescriptionInfo { issue = "Incoming IP Bandwidth", description = "High incoming bandwidth usage" });
                AlertDescriptionMap.Add("system.bandwidth.incoming.analog.limit.exceeded", new AlertDescriptionInfo { issue = "Incoming Analog Bandwidth", description = "High incoming bandwidth usage" });
                AlertDescriptionMap.Add("system.bandwidth.outgoing.limit.exceeded", new AlertDescriptionInfo { issue = "Outgoing Bandwidth", description = "High outgoing bandwidth usage" });
                AlertDescriptionMap.Add("system.cpuload.limit.exceeded", new AlertDescriptionInfo { issue = "CPU Load", description = "High CPU usage" });
                AlertDescriptionMap.Add("system.memoryUsed.limit.procexceeding", new AlertDescriptionInfo { issue = "Process Memory", description = "Warning: A process is reaching the maximum allowed memory allocation" });
                AlertDescriptionMap.Add("system.memoryUsed.limit.exceeded", new AlertDescriptionInfo { issue = "Physical Memory", description = "Warning: Available memory on the system is low." });
                AlertDescriptionMap.Add("system.gateway.mobile", new AlertDescriptionInfo { issue = "Cloud Access", description = "The device is unable to connect to the cloud server." });
                AlertDescriptionMap.Add("system.untrustedplatform", new AlertDescriptionInfo { issue = "Device became untrusted", description = "The device became untrusted(as a consequence of enabling direct access to its OS)" });
                AlertDescriptionMap.Add("system.login", new AlertDescriptionInfo { issue = "Root user SSH login failed", description = "A login attempt as root user over SSH failed the One Time Password verification" });
                AlertDescriptionMap.Add("system.time.jumped", new AlertDescriptionInfo { issue = "Time Jump", description = "" });
                AlertDescriptionMap.Add("system.weakAuthentication", new AlertDescriptionInfo { issue = "Weak Authentication for Cameras", description = "" });
                AlertDescriptionMap.Add("certificate.expiry", new AlertDescriptionInfo { issue = "Certificate Expiry", description = "" });
                AlertDescriptionMap.Add("certificate.expired", new AlertDescriptionInfo { issue = "Certificate Expired", description = "" });
                AlertDescriptionMap.Add("watchdog.restart", new AlertDescriptionInfo { issue = "Watchdog Restarted", description = "" });
                AlertDescriptionMap.Add("extractor.storage", new AlertDescriptionInfo { issue = "Archiver Storage", description = "" });
                AlertDescriptionMap.Add("extractor.transaction.translator", new AlertDescriptionInfo { issue = "Transaction Parse", description = "" });
                AlertDescriptionMap.Add("extractor.transaction.download", new AlertDescriptionInfo { issue = "Transaction Download", description = "" });
                AlertDescriptionMap.Add("extractor.image.download", new AlertDescriptionInfo { issue = "Image Download", description = "Unable to download images from recorder" });
                AlertDescriptionMap.Add("manager.address.list", new AlertDescriptionInfo { issue = "Device Disconnected", description = "No valid CES addresses are available. Please check Network settings on DVR and CES Console" });

                // Login, traffic and tampering alerts follow.
                AlertDescriptionMap.Add("dos.detected", new AlertDescriptionInfo { issue = "Traffic Flooding", description = "" });
                AlertDescriptionMap.Add("failedLogin.exceeded", new AlertDescriptionInfo { issue = "Login attempts exceeded", description = "" });
                AlertDescriptionMap.Add("failedLogin.ipLocked", new AlertDescriptionInfo { issue = "IP locked", description = "" });
                AlertDescriptionMap.Add("failedLogin.userLocked", new AlertDescriptionInfo { issue = "User locked", description = "" });
                AlertDescriptionMap.Add("channel.certificate.validated", new AlertDescriptionInfo { issue = "Invalid Channel Certificate", description = "The certificate associated to the channel could not be validated" });
                AlertDescriptionMap.Add("system.tampering.log.badblocks", new AlertDescriptionInfo { issue = "Tampering Bad Blocks", description = "" });
                AlertDescriptionMap.Add("system.tampering.log.io", new AlertDescriptionInfo { issue = "Tampering I/O", description = "" });
                AlertDescriptionMap.Add("channel.analytic.obstructed", new AlertDescriptionInfo { issue = "Camera is obstructed", description = "Camera is obstructed. Please check the camera and close the alert to reset" });
                AlertDescriptionMap.Add("manager.primary.connection", new AlertDescriptionInfo { issue = "Primary NIC failed", description = "Connection on primary port lost, recorder switching to redundant port until primary connection restored" });
            }
        }
        #region ListView Taps
        /// <summary>
        /// Row model for the alert list. GetAlerts fills code with "alertCode: value", title from
        /// ParseTitle and description with the camera name or parsed source; notFirst and notLast
        /// start at 1 and are set to 0 on the first and last rows.
        /// </summary>
        public class AlertDescriptionClass
        {
			public int notLast { get; set; }
			public int notFirst { get; set; }
            public string description { get; set; }
            public string title { get; set; }
            public string code { get; set; }
            public AlertDescriptionClass() { notLast = 1; notFirst = 1; }
        }

        /// <summary>
        /// Value type of the alert map; descriptionCodeMap is only set for entries whose text
        /// depends on the alert value and is null elsewhere.
        /// </summary>
        public class AlertDescriptionInfo
        {
            public string issue { get; set; }
            public string description { get; set; }
            public Dictionary<string, string> descriptionCodeMap { get; set; }
        }
        /// <summary>
        /// List cell whose whole view is a LedsCellContentView.
        /// </summary>
        public class LedAgentLedsCell : ViewCell
		{
			public LedAgentLedsCell()
			{
				View = new LedsCellContentView();
			}
		}

		/// <summary>
		/// The sender must be a CustomBoxView carrying an associated group; CheckIfAlreadyTapped
		/// stops a second push while one is pending.
		/// </summary>
		public async void ExecuteTap(object sender, EventArgs args)
		{
			if (CheckIfAlreadyTapped())
			{
				return;
			}
			await Navigation.PushAsync(new TroubleshootingSubStepsPage(((CustomBoxView)sender).AssociatedGroup));
		}

		/// <summary>
		/// Records the tapped group's title and operation code for the warranty page, then opens
		/// its troubleshooting steps.
		/// </summary>
		public async void ListViewTapped(object sender, ItemTappedEventArgs e)
		{
			((ListView)sender).SelectedItem = null;
			if (backgroundEnabled == false)
				return;
			// Stays closed until OnAppearing reopens it, so only one steps page is pushed per
			// visit.
			backgroundEnabled = false;

			WarrantyCheckPage.issueFromTroubleshooting = ((MainXMLHandler.Group)e.Item).title;
			WarrantyCheckPage.issueCodeFromTroubleshooting = ((MainXMLHandler.Group)e.Item).operation_code;

			if (CheckIfAlreadyTapped())
			{
				return;
			}

			await Navigation.PushAsync(new TroubleshootingStepsPage(product_group, (MainXMLHandler.Group)e.Item, fromRMA) { steps_main_product_group = product_group });
		}
		#endregion

		/// <summary>
		/// Sends a GET to "/Logout" with the session cookie and a 15000 timeout, then empties
		/// NVRDeviceSession; an empty cookie skips the request. The returned string stays empty.
		/// </summary>
		private string LogoutFromNVR(string address, string httpsP, string sessionCookie)
		{
			string responseString = "";

			if (sessionCookie != "")
			{
				IStreamService streamService = DependencyService.Get<IStreamService>(DependencyFetchTarget.GlobalInstance);
				streamService.HttpGet("https://" + address + ":" + httpsP + "/Logout", sessionCookie,
														"", "", "", 15000, false, "", "");
                NVRDeviceSession = "";
            }

			return responseString;
		}

		/// <summary>
		/// Loads the unresolved alerts over SOAP, names their cameras, filters the fault groups to
		/// those whose symptoms match and logs out. The outcome is then either the two filled
		/// lists, a "no alerts" notice followed by a pop, or the connection wizard prompt.
		/// </summary>
		private async Task GetAlerts(string httpPort)
		{
			AlertDescriptionClass[] alertArray = { };
			MainXMLHandler.Group[] groupsFiltered = { };
			// This local dialog hides the field of the same name, so the shared one is left
			// untouched.
			IProgressDialog activityIndicator = UserDialogs.Instance.Loading ("Loading alerts...", null, null, true, null);
			AlertsErrorType error = AlertsErrorType.none;

                // Without a valid session nothing is requested and the connection prompt is shown.
                if(NVRDeviceSession == null || !NVRDeviceSession.Contains("sessionId"))
                {
                    error = AlertsErrorType.connection;
                }
                else
                {
				await Task.Run(() =>
				{
					try
					{
						// On recorders that are not RMP types, a command line is written into the
						// recorder's input fifo and its output fifo read over SSH; failures are
						// only logged and do not set an error.
						if (!DeviceUtility.IsRMPRecorder(product_group))
						{
							sshClient = SSHClientUtility.GetSSHClient(NVRAddress, SecurityAuditUtilities.NVRSSHPort, App.provisioningUser, App.provisioningPass);
							try
							{
								sshClient.Connect();
								Console.WriteLine("ssh client isConnected:" + sshClient.IsConnected);
								if (sshClient.IsConnected)
								{
									sshClient.RunCommand("echo -e \"showorsetces oneTimeUsrPwd guru_temp_user\" > /admin/bin/infifo; cat /admin/bin/outfifo;");
									sshClient.Disconnect();
								}

							}
							catch (Exception ex)
							{
								sshClient = null;
								Console.WriteLine("ssh connection exception:" + ex.Message);
								sshClientError = SSHClientUtility.GetSSHClientError(ex.Message);
							}
						}

						string currentAlert = "";

						// SOAP 1.1 envelope with an empty GetAlerts element in the device web
						// service namespace.
						string body = "<?xml version=\"1.0\" encoding=\"utf-8\"?>" +
									  "<soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">" +
									  "<soap:Body>" +
									  "<GetAlerts xmlns=\"http://zensalix.com/device_ws/\" />" +
									  "</soap:Body>" +
									  "</soap:Envelope>";


							// The envelope goes out through HttpGet with the session cookie, a
							// 15000 timeout and a text/xml content type.
							Object response = DependencyService.Get<IStreamService>(DependencyFetchTarget.GlobalInstance).HttpGet("https://" + NVRAddress + ":" + App.provisioningHttpsPort + "/device_ws", NVRDeviceSession,"","", body, 15000, false, "", "text/xml");
							if (response != null)
							{
								currentAlert = (string)response;
							}

							// A null response leaves the text empty, so Parse throws and the outer
							// catch reports a generic error.
							XElement xelement = XElement.Parse(currentAlert);

							XNamespace soapenvelope = "http://schemas.xmlsoap.org/soap/envelope/";
							XNamespace device_ws = "http://zensalix.com/device_ws/";

							List<AlertInfo> alertInfos = new List<AlertInfo>();

							try
							{
								// Each AlertEntry under the SOAP Body must have state, source,
								// alertCode and value children; a missing one throws and the catch
								// below empties the whole list.
								IEnumerable<XElement> parameters = xelement.Descendants(soapenvelope + "Body").Descendants(device_ws + "AlertEntry");

								foreach (var parameter in parameters)
								{
									string alertState = parameter.Element(device_ws + "state").Value;
									string alertSource = parameter.Element(device_ws + "source").Value;
									string alertAlertCode = parameter.Element(device_ws + "alertCode").Value;
									string value = parameter.Element(device_ws + "value").Value;

									AlertInfo alert = new AlertInfo();
									alert.alertCode = alertAlertCode;
									alert.state = alertState;
									alert.source = alertSource;
                                    alert.valueString = value;

									alertInfos.Add(alert);
								}
                                Dictionary<string, string>  cameraInfoMap = new Dictionary<string, string>();
                                // Camera names are fetched only when there are alerts; a repeated
                                // camera id makes Add throw, which also ends in the empty list.
                                if (alertInfos.Count() > 0)
                                {
                                    foreach (var cameraInformation in AuditUtilities.GetCamerasInformation(NVRAddress, App.provisioningHttpsPort, NVRDeviceSession))
                                    {
                                        cameraInfoMap.Add(cameraInformation.id, cameraInformation.name);
                                    }
                                }

                                // Only "unresolved" alerts are kept, e.g. code "channel.state",
                                // value "down", source "video.ip-3" becomes code "channel.state:
                                // down", title "Camera Disconnected" and the camera's name, or "IP
                                // Camera 3" when the id is unknown.
                                alertArray = alertInfos.Where(item => item.state == "unresolved").
                                    Select(item => new AlertDescriptionClass { code = item.alertCode+": " + item.valueString, title = ParseTitle(item.alertCode,item.valueString), description = cameraInfoMap.ContainsKey(item.source) ? cameraInfoMap[item.source] : ParseSource(item.source)}).ToArray();
                            }
                            catch (Exception ex)
							{
								// A parse failure yields no alerts, so the user sees "No active
								// alerts were found" instead of an error.
								List<AlertDescriptionClass> alertArrayRM = new List<AlertDescriptionClass>();
                                alertArray = alertArrayRM.ToArray();
                            }


							if (alertArray.Length > 0)
							{
                                // The edge flags let the first and last rows differ from the rest.
                                alertArray.First().notFirst = 0;
                                alertArray.Last().notLast = 0;

                                var products = App.troubleshootingHandler.products.Where(p => p.product_type == product_group);
                                var products_forlist = products.FirstOrDefault();
                                if (products_forlist != null)
                                {
                                    // Groups come from the shared handler data, so their edge
                                    // flags are first reset to 1 to clear marks left by an earlier
                                    // run, then set to 0 on the new first and last groups.
                                    groupsFiltered = products_forlist.groups.Where(element => VerifyFilter(products_forlist, element, alertArray)).ToArray();
									foreach (MainXMLHandler.Group g in groupsFiltered) {
										g.notLast = 1;
										g.notFirst = 1;
									}
									if (groupsFiltered.Length != 0) {
										groupsFiltered.First ().notFirst = 0;
										groupsFiltered.Last ().notLast = 0;
									}
                                }
                            }

							try
							{
                                // Errors are ignored here; a successful logout also empties the
                                // session so OnDisappearing does not repeat it.
                                LogoutFromNVR(NVRAddress, App.provisioningHttpsPort, NVRDeviceSession);
                            }
							catch (Exception ex)
							{
							}
						}
						catch (Exception ex)
						{
							// Any other failure in the request or parsing becomes a generic error,
							// handled like a lost connection.
							error = AlertsErrorType.generic;
						}
					});
                }

			// The lists are rebound only on success, so after an error the fault list keeps its
			// previous content.
			if (error == AlertsErrorType.none)
			{
                DescriptionListView.ItemsSource = alertArray;
                DescriptionListView.VerticalIndicator = ScrollBarVisibility.Always; //adding scroll control
                
                FaultsListView.ItemsSource = groupsFiltered;
                FaultsListView.VerticalIndicator = ScrollBarVisibility.Always;
            }

            activityIndicator.Hide();
                // An empty result is a notice followed by a pop, not an error.
                if (error == AlertsErrorType.none && alertArray.Count() == 0)
                {
                    await DisplayAlert("Alert Information", "No active alerts were found", "OK");
                    await Navigation.PopAsync();
                }
                else if (error == AlertsErrorType.connection || error == AlertsErrorType.generic)
                {
                    // Connection and generic errors share the same wizard prompt used elsewhere on
                    // the page.
                    if (await DisplayAlert("NVR Connection Required", "You are not connected to the NVR. You will be now redirected to the connection wizard", "OK", "Cancel"))
                        await Navigation.PushAsync(new ConnectionWizardMainPage(true, product_group, UseWifiDongle));
                    else
                        await Navigation.PopAsync();
                }
                else if (error == AlertsErrorType.credentials)
                {
                    // The credentials branch offers the provisioning page instead of the
                    // connection wizard.
                    if (await DisplayAlert("Wi-Fi Connection - Missing Credentials", "You will be redirected to the NVR provisioning page", "OK", "Cancel"))
                        await Navigation.PushAsync(new ProvisioningMain("true", product_group));
                    else
                        await Navigation.PopAsync();
                }
            }
            /// <summary>
            /// Outcome of GetAlerts that chooses which dialog follows the load.
            /// </summary>
            private enum AlertsErrorType
        {
            none,
            credentials,
            connection,
            generic
        }
    }
}
