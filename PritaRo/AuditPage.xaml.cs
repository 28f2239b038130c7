/*
 * Runs an on-site audit of a recorder from this page. It checks that the phone is on the
 * recorder's Wi-Fi and that a password is stored, asking for one in a popup if not. It then makes
 * sure Setsecure is enabled, asking the user first and retrying if needed, and collects the audit
 * document and PDF path before showing its warnings. The handlers share one loading dialog, the
 * static App credentials and AuditUtilities.pdfReport. CheckNVRForData calls back into
 * UpdateLabels, which refreshes the port the later steps use. OnAppearing gates everything behind
 * Partner Portal credentials and permissions before starting the connection and password flow.
 */
using Acr.UserDialogs;
using PritaRo.SourceCode.AuditReport;
using Newtonsoft.Json;
using PdfSharpCore.Pdf;
using PdfSharpCore.Pdf.IO;
using PdfSharpCore.Pdf.Security;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PritaRo
{
	public partial class AuditPage : CustomContentPage
	{

		/// <summary>
		/// Passed to CheckNVRForData and cleared after each call, so only the first call sees true;
		/// the password OK handler clears it before its call, so that handler always passes false.
		/// </summary>
		bool firstCheckNVRData = true;
		string NVRSeries = "8000 Series";
		/// <summary>
		/// Overwritten by UpdateLabels when CheckNVRForData reports the recorder's HTTP port;
		/// RefreshPage and the audit steps read the latest value.
		/// </summary>
		string localHttpPort = "80";
        /// <summary>
        /// Shared loading dialog, created lazily by whichever method needs it first and afterwards
        /// reused through Title, Show and Hide; the password OK handler uses it without a null
        /// check, so it must already exist by then.
        /// </summary>
        IProgressDialog activityIndicator;
		bool createReport;
		public AuditPage(string nvrSeries)
		{
			InitializeComponent();
			// On Apple tablets the XAML password entry is removed and a new one is inserted at
			// index 1 inside a centred ContentView; the field is reassigned, so every later
			// handler reads the new entry.
			if (Xamarin.Forms.DependencyService.Get<IDeviceInfoService>().IsTablet() && DeviceUtility.DeviceFamily == DeviceFamily.Apple) {
				PasswordButtonsLayout.Spacing = 30;
				NotesLayout.Padding = new Thickness(10, 20, 10, 20);
				NotesLayout.Children.Remove(PasswordEntry);
				var contentView = new ContentView();
				contentView.HorizontalOptions = LayoutOptions.FillAndExpand;
                contentView.VerticalOptions = LayoutOptions.FillAndExpand;
				PasswordEntry = new CustomEntry { IsPassword = true, Text = "Insert Recorder Password", HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };
				contentView.Content = PasswordEntry;
				NotesLayout.Children.Insert(1, contentView);
				PasswordButtonsLayout.HorizontalOptions = LayoutOptions.Center;
                PasswordButtonsLayout.VerticalOptions = LayoutOptions.Center;
				PasswordLabel.HorizontalOptions = LayoutOptions.Fill;
                PasswordLabel.VerticalOptions = LayoutOptions.Start;
                PasswordOKButton.HorizontalOptions = LayoutOptions.End;
                PasswordOKButton.VerticalOptions = LayoutOptions.End;
                PasswordCancelButton.HorizontalOptions = LayoutOptions.Start;
                PasswordCancelButton.VerticalOptions = LayoutOptions.End;
			}
			// An empty series falls back to the selected product's family; for the RideSafe family
			// the model name plus " Series" is used instead.
			if (nvrSeries == "" && App.SelectedProductType.family != "")
			{
				nvrSeries = App.SelectedProductType.family;
				if (nvrSeries == "RideSafe Series")
					nvrSeries = App.SelectedProductType.model + " Series";
			}

			this.NVRSeries = nvrSeries;
			// Derived from the final series and passed to every ConnectionWizardMainPage opened
			// from this page.
			this.UseWifiDongle = ProvisioningUtilities.UseWifiDongle(NVRSeries);
			SendReportButton.Clicked += SendReport;

			// Cancel clears the entry, fades the popup from opacity 1 to 0 over 500 ms, then hides
			// it and pops this page, so declining to give a password leaves the audit.
			PasswordCancelButton.Clicked +=
	async (sender, e) =>
	{
		PopupLayout.Opacity = 1;
		PasswordEntry.Text = "";
		this.Animate("animation",
			(d) => {
				PopupLayout.Opacity = d;
			}, 1, 0, 1, 500, Easing.Linear,
			 async (a, b) =>
			 {
				 PopupLayout.IsVisible = false;
				 await Navigation.PopAsync();
			 },
			() => { return false; });
	};

			// Stores the typed password (null becomes "") and the fixed user "admin", then fades
			// the popup out. The finish callback shows the dialog and calls CheckNVRForData with
			// UpdateLabels as its callback. The repeat callback hides the dialog and returns
			// false, so the animation runs once.
			PasswordOKButton.Clicked +=
async (sender, e) =>
{
	firstCheckNVRData = false;
	PopupLayout.Opacity = 1;

	App.provisioningPass = PasswordEntry.Text == null ? "" : PasswordEntry.Text;
	App.provisioningUser = "admin";

	this.Animate("animation",
			(d) => {
				PopupLayout.Opacity = d;
			}, 1, 0, 1, 500, Easing.Linear,
			 async (a, b) =>
			 {
				 activityIndicator.Title = "Gathering information from NVR...";
				 activityIndicator.Show();
				 App.provisioningUser = "admin";
				 App.provisioningPass = PasswordEntry.Text;
				 PopupLayout.IsVisible = false;
				 await ProvisioningUtilities.CheckNVRForData(UpdateLabels, activityIndicator, true, this, PasswordLabel,
	PopupLayout, true, NVRSeries, firstCheckNVRData);
				 firstCheckNVRData = false;
			 },
			() => { activityIndicator.Hide(); return false; });
};

			// Opens whatever PDF path GetDeviceAuditInfo last wrote; the button is enabled only
			// after a run that found a serial number.
			ReviewReportButton.Clicked +=
				async (sender, e) =>
				{
                    await Navigation.PushAsync(new GenericWebPagePdf() { pdfPath = AuditUtilities.pdfReport, EnableBackground = false });
                };

			// Steps run in a fixed order: confirm the recorder connection, query Setsecure, handle
			// errors, enable Setsecure if needed, collect the audit, show warnings, then turn
			// Setsecure back off if it started disabled.
			GenerateReportButton.Clicked +=
	async (sender, e) =>
	{
        // Cleared first so a failed run cannot leave an earlier report reviewable.
        AuditUtilities.pdfReport = "";
		bool connectionError = false;
		bool isSetSecureEnabled = false;
        bool aborted = false;
		AuditUtilities.ForPdfDocument document = null;
		// When RefreshPage finds no recorder, only the wizard opens and none of the later steps
		// run, including the final Setsecure restore.
		if (await RefreshPage() == false)
		{
			await Navigation.PushAsync(new ConnectionWizardMainPage(true, NVRSeries, UseWifiDongle));
		}
		else
		{
			if (activityIndicator == null)
				activityIndicator = UserDialogs.Instance.Loading("Retrieving information from the NVR...");
			else
			{
				activityIndicator.Title = "Retrieving information from the NVR...";
				activityIndicator.Show();
			}

			// The address and SSH port are used for the Setsecure calls; agent checks and the
			// audit use localHttpPort instead.
			string mainUrl2 = SecurityAuditUtilities.NVRMainAddress;
			int mainPort2 = SecurityAuditUtilities.NVRSSHPort;
			bool isSetSecureEnabled2 = false;
			bool connErr = false;
			bool credErr = false;
			// RMP recorders are treated as already enabled, so no SSH query is made for them.
			if (DeviceUtility.IsRMPRecorder(NVRSeries))
			{
				isSetSecureEnabled = true;
			}
			else
			{
				// The query runs off the UI thread. Exceptions are classified by exact message
				// text; any other message sets neither flag and leaves Setsecure counted as
				// disabled.
				await Task.Run(() =>
				{
					try
					{
						isSetSecureEnabled2 = AuditUtilities.IsSetSecureEnabled(mainUrl2, mainPort2, "admin", App.provisioningPass);
					}
					catch (Exception ex)
					{
						if (ex.Message == "Connection Error")
							connErr = true;
						else if (ex.Message == "Credential Error")
							credErr = true;
					}
				});
				isSetSecureEnabled = isSetSecureEnabled2;
			}

			activityIndicator.Hide();

			// A connection error marks the run aborted but does not return, so execution still
			// reaches the final block that turns Setsecure off.
			if (connErr)
			{
				await DisplayAlert("Connection Error", "Please verify the connection between GURU and the NVR", "OK");
                aborted = true;
			}
			// With no stored password the popup fades in from 0 to 1 so the user can enter one;
			// otherwise CheckNVRForData is retried with the stored password. Either way the
			// handler returns early and the user must press Generate again.
			if (credErr)
			{
				if (App.provisioningPass == "")
				{
					PopupLayout.Opacity = 0;
					PopupLayout.IsVisible = true;
					PasswordEntry.Text = "";
					this.Animate("animation",
						(d) => {
							PopupLayout.Opacity = d;
						}, 0, 1, 1, 500, Easing.Linear,
						async (a, b) =>
						{	
						},
						() => { return false; });
				}
				else
				{
					App.provisioningUser = "admin";
					await ProvisioningUtilities.CheckNVRForData(UpdateLabels, activityIndicator, true, this, PasswordLabel,
	PopupLayout, true, NVRSeries, firstCheckNVRData);
					firstCheckNVRData = false;
				}
				return;
			}


            // If Setsecure is already on, the agent must answer over HTTP with the same
            // credentials; on failure this branch aborts and never tries to re-enable it.
            if (!aborted && isSetSecureEnabled == true && !AuditUtilities.CheckAgentConnection(mainUrl2, "admin", App.provisioningPass, localHttpPort))
            {
                await DisplayAlert("Audit Report Aborted", "GURU could not enable Setsecure on the Recorder. Please manually enable Setsecure using the same password as the putty admin user", "OK");
                aborted = true;
            }
            // When Setsecure is off, the user is asked for consent before it is changed.
            if (!aborted && isSetSecureEnabled == false)
			{
				//ask
				if (await DisplayAlert("Setsecure Disabled", "GURU Audit feature requires Setsecure to be enabled temporarily. Proceed?", "Yes", "No") == false)
				{
					await DisplayAlert("Audit Report Aborted", "The Audit Report cannot continue with Setsecure disabled. Please enable it manually or restart the Audit Report allowing GURU to change the Setsecure status.", "OK");
                    aborted = true;
				}
                if (!aborted)
                {
                    bool enabled = false;
                    // Allows up to four attempts (i = 0..3). Each attempt sends the enable command
                    // and then polls up to three times, 5 s apart, so about 15 s at most. An
                    // attempt counts only when IsSetSecureEnabled is true and the agent also
                    // answers. Any exception marks the attempt failed.
                    for (int i = 0; i <= 3; i++)
                    {
                        activityIndicator.Title = "Enabling Setsecure...";
                        activityIndicator.Show();

                        enabled = false;
                        await Task.Run(async () =>
                        {
                            try
                            {
                            await Task.Run(() => AuditUtilities.SetSecureFunction(true, mainUrl2, mainPort2, "admin", App.provisioningPass));

                            enabled = false;
                            for (int j = 0; j < 3; j++)
                            {
                                await Task.Delay(5000);
                                enabled = AuditUtilities.IsSetSecureEnabled(mainUrl2, mainPort2, "admin", App.provisioningPass);
                                if (enabled == true)
                                {
                                    if (AuditUtilities.CheckAgentConnection(mainUrl2, "admin", App.provisioningPass, localHttpPort))
                                    {
                                        break;
                                    }
                                    else enabled = false;
                                }
                            }
                            }
                            catch (Exception)
                            {
                                enabled = false;
                            }
                        });
                        if (enabled) break;
                        activityIndicator.Hide();
                        // After a failed attempt the user chooses between retrying and aborting.
                        if (await DisplayAlert("Problems while enabling Setsecure", "Do you want to retry?", "Yes", "No") == false)
                        {
                            await DisplayAlert("Audit Report Aborted", "The Audit Report cannot continue with Setsecure disabled. Please enable it manually or restart the Audit Report allowing GURU to change the Setsecure status.", "OK");
                            aborted = true;
                            break;
                        }
                    }
                    // On success the dialog stays visible, and the next step reuses it with a new
                    // title.
                    if(aborted)
                        activityIndicator.Hide();
                }
            }
            if (!aborted)
            {
                activityIndicator.Title = "Retrieving information from the Recorder...";
                activityIndicator.Show();
                AuditUtilities auditUtility = null;
                // GetDeviceAuditInfo receives the dialog to update and writes the PDF path through
                // its out parameter into the static field. Any exception marks a connection error.
                // The logout runs in its own try, so a failed constructor (leaving auditUtility
                // null) is silently ignored there.
                await Task.Run(() =>
                {
                    try
                    {
                        auditUtility = new AuditUtilities(mainUrl2, mainPort2, "admin", App.provisioningPass, localHttpPort, NVRSeries);
                        document = auditUtility.GetDeviceAuditInfo(activityIndicator, NVRSeries, out AuditUtilities.pdfReport, localHttpPort);
                    }
                    catch (Exception)
                    {
                        connectionError = true;
                    }
                    try
                    {
                        auditUtility.LogoutFromNVR();
                    }
                    catch (Exception)
                    {
                    }

                });
                activityIndicator.Hide();

                if (connectionError)
                {
                    await DisplayAlert("Connection Error", "Please verify the connection between GURU and the Recorder", "OK");
                    aborted = true;
                }
            }
            // A null document skips the whole results section, so Send and Review stay as they
            // were.
            if (!aborted && document != null)
			{
				// Each non-empty warning is appended on its own line in this fixed order. For
				// example, only a disk and a thumbnails warning give the header, the disk line and
				// then the thumbnails line. If none are present, "No Warnings present" follows the
				// header.
				string warnings = "REPORT WARNINGS:\n";
				if (document.forWarnings.bitRateWarning != "")
				{
					warnings = warnings + document.forWarnings.bitRateWarning + "\n";
				}
				if (document.forWarnings.dateTimeWarning != "")
				{
					warnings = warnings + document.forWarnings.dateTimeWarning + "\n";
				}
				if (document.forWarnings.diskWarning != "")
				{
					warnings = warnings + document.forWarnings.diskWarning + "\n";
				}
				if (document.forWarnings.registrationWarning != "")
				{
					warnings = warnings + document.forWarnings.registrationWarning + "\n";
				}
				if (document.forWarnings.camerasInfoWarning != "")
				{
					warnings = warnings + document.forWarnings.camerasInfoWarning + "\n";
				}
				if (document.forWarnings.cameraOfflineWarning != "")
				{
					warnings = warnings + document.forWarnings.cameraOfflineWarning + "\n";
				}
				if (document.forWarnings.textWarning != "")
				{
					warnings = warnings + document.forWarnings.textWarning + "\n";
				}
                if (document.forWarnings.nextworkWarning != "")
                {
                    warnings = warnings + document.forWarnings.nextworkWarning + "\n";
                }
                if (document.forWarnings.dataRatesWarning != "")
                {
                    warnings = warnings + document.forWarnings.dataRatesWarning + "\n";
                }
                if (document.forWarnings.deviceInfoWarning != "")
                {
                    warnings = warnings + document.forWarnings.deviceInfoWarning + "\n";
                }
                if (document.forWarnings.thumbnailsWarning != "")
                {
                    warnings = warnings + document.forWarnings.thumbnailsWarning + "\n";
                }
                if (warnings == "REPORT WARNINGS:\n")
					warnings += "No Warnings present\n";
				EditorWarnings.Text = warnings;

				// Send is enabled whenever a document exists, but it becomes fully opaque and
				// Review is enabled only when a serial number was read. OnAppearing also uses
				// Send's enabled state to skip its connection checks.
				SendReportButton.IsEnabled = true;
				if (document.deviceInfo != null && document.deviceInfo.serial != "")
				{
					DataCollected.Text = "Data Collected from Recorder with Serial #: " + document.deviceInfo.serial;
					DataCollected.IsVisible = true;
					SendReportButton.Opacity = 1;
					ReviewReportButton.IsEnabled = true;
				}
			}
			// Turns Setsecure off whenever the initial check reported it disabled, including
			// aborted runs; the call is synchronous and runs on the UI thread.
			if (isSetSecureEnabled == false)
			{
				AuditUtilities.SetSecureFunction(false, mainUrl2, mainPort2, "admin", App.provisioningPass);
			}
		}
	};

			SwitchConnectionButton.Clicked +=
	async (sender, e) =>
	{
		await Navigation.PushAsync(new ConnectionWizardMainPage(true, NVRSeries, UseWifiDongle));
	};
		}

		/// <summary>
		/// Online, it goes on to AuditReportMain. Offline, it shows an alert and opens the wizard
		/// with false as its first argument, unlike the true passed from the other handlers.
		/// </summary>
		private async void SendReport(object sender, EventArgs e)
		{
			if (activityIndicator == null)
				activityIndicator = UserDialogs.Instance.Loading("Checking Internet connection...");
			else
			{
				activityIndicator.Title = "Checking Internet connection...";
				activityIndicator.Show();
			}

			bool internet_ok = await DependencyService.Get<IWifiSettingsService>().CheckInternetConnectionAsync();

			activityIndicator.Hide();

			if (internet_ok)
			{
				await Navigation.PushAsync(new AuditReportMain(NVRSeries));
			}
			else
			{
				await DisplayAlert(AppResources.SwitchConnection, AppResources.SwitchConnectionMessage, AppResources.AlertOK);
				await Navigation.PushAsync(new ConnectionWizardMainPage(false, NVRSeries, UseWifiDongle));
			}
		}

		/// <summary>
		/// Callback handed to CheckNVRForData. It stores the reported port and, on a background
		/// thread, blocks on the info page and the Wi-Fi name. It takes the serial as the text
		/// between "system.details.serial: " and the next CRLF, then sets both labels back on the
		/// calling context.
		/// </summary>
		public async Task UpdateLabels(string httpPort)
		{
            string serial = "";
			localHttpPort = httpPort;
            string connectionName = "";
			await Task.Run(() => {
				var info = AuditUtilities.GetInfoPage(SecurityAuditUtilities.NVRMainAddress, httpPort).Result.Item2;
				int i = 0;
                serial = TextUtilities.FindBetween(info, "system.details.serial: ", "\r\n", out i);
                connectionName = DependencyService.Get<IWifiSettingsService>().GetCurrentWifiName().Result;
            });
			WifiConnectionStatusLabel.Text = "Connected to Wi-Fi: " + connectionName;
            NVRSerialLabel.Text = "Recorder Serial #: " + serial;
		}

        /// <summary>
        /// Stays true until OnAppearing reaches its end, so the early returns for missing
        /// credentials or denied permissions repeat the first-time setup next time.
        /// </summary>
        bool firstTimeOnAppearing = true;
        bool firstTimeConnectionCheck = true;

        /// <summary>
        /// Returns true only when the current Wi-Fi name starts with "MN" and either the info page
        /// yields a non-empty serial, or the page is empty, the recorder is not RMP and the SSH
        /// query succeeds reporting Setsecure disabled. No Wi-Fi or any other network name gives
        /// false.
        /// </summary>
        private async Task<bool> RefreshPage()
        {
            bool OK = false;
            if (activityIndicator == null)
                activityIndicator = UserDialogs.Instance.Loading("Getting Wi-Fi information...");
            else
            {
                activityIndicator.Title = "Getting Wi-Fi information...";
                activityIndicator.Show();
            }

            string serial_text = "";
            string wifi_text = "";

            await Task.Run(async () =>
            {
                serial_text = "";

				string wifi = await DependencyService.Get<IWifiSettingsService>().GetCurrentWifiName();
				if (wifi == "")
				{
					wifi_text = "No Wi-Fi connection";
				}
				else if (!wifi.StartsWith("MN", StringComparison.CurrentCulture))
				{
					wifi_text = "Connected to Wi-Fi: " + wifi;
					serial_text = "Not Connected to a Recorder";
				}
				else
				{
					wifi_text = "Connected to Wi-Fi: " + wifi;

					if (activityIndicator == null)
						activityIndicator = UserDialogs.Instance.Loading("Getting Wi-Fi information...");
					else
					{
						activityIndicator.Title = "Getting Wi-Fi information...";
						activityIndicator.Show();
					}

					var rs = await AuditUtilities.GetInfoPage(SecurityAuditUtilities.NVRMainAddress, localHttpPort);
					string info = rs.Item2;
					activityIndicator.Hide();

					//found info on nvr
					if (info != "")
					{
						int i = 0;
						// Here the end marker is "system", so the line break before the next key
						// is captured and then stripped. For example, "system.details.serial:
						// ABC\r\nsystem.x" gives "ABC\r\n", which becomes "ABC".
						string serial = TextUtilities.FindBetween(info, "system.details.serial: ", "system", out i);
						serial = serial.Replace("\r", "");
						serial = serial.Replace("\n", "");
						if (serial != "")
						{
							OK = true;
							serial_text = "Recorder Serial #: " + serial;
						}
					}
					//info were empty
					else
					{
						// An empty info page still counts as connected when the SSH query succeeds
						// and says Setsecure is off; an exception or an enabled result leaves OK
						// false.
						if (DeviceUtility.IsRMPRecorder(NVRSeries) == false)
						{
							await Task.Run(() =>
							{
								bool isEnabled = false;
								bool connErr = false;
								try
								{
									isEnabled = AuditUtilities.IsSetSecureEnabled(SecurityAuditUtilities.NVRMainAddress, SecurityAuditUtilities.NVRSSHPort, "admin", App.provisioningPass);
								}
								catch (Exception)
								{
									connErr = true;
								}

								if (isEnabled == false && connErr == false)
									OK = true;
							});
						}
					}
				}
			});

            // Labels are written only after the background work finishes, back on the calling
            // context.
            NVRSerialLabel.Text = serial_text;
            WifiConnectionStatusLabel.Text = wifi_text;


            activityIndicator.Hide();

            return OK;
        }





        /// <summary>
        /// If a session token is held, it sends an HTTPS Logout to the recorder with a 15000
        /// timeout without awaiting it, then clears the token so a later disappearance does not
        /// send it again.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            Console.WriteLine("AuditReport page disappearing");
            if (AuditUtilities.MainDeviceSession != "")
            {
                DependencyService.Get<IStreamService>().HttpGet(
                    "https://" + SecurityAuditUtilities.NVRMainAddress + ":" + App.provisioningHttpsPort + "/Logout",
                    AuditUtilities.MainDeviceSession,
                    "",
                    "",
                    "",
                    15000,
                    false,
                    "",
                    "",
                    false);
                AuditUtilities.MainDeviceSession = "";
            }
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            //handle partner credentials
            string user; string pass; string email;
            // Any empty Partner Portal value stops the page. Cancel pops it and Login opens the
            // portal login page, each only when CheckIfAlreadyTapped returns false, and the method
            // returns before any recorder work.
            DatabaseHandler.PartnersPortalCredentialsHandler.GetUserCredentials(out user, out pass, out email);
            if (user == "" || pass == "" || email == "")
            {
                if (await DisplayAlert("Missing Credentials", "Please log into the Partner Portal to continue", "Login", "Cancel") == false)
                {
                    if (CheckIfAlreadyTapped())
                        return;
                    await Navigation.PopAsync();
                    return;
                }
                if (CheckIfAlreadyTapped())
                    return;
                await Navigation.PushAsync(new PartnersPortalLoginPage(""));
                return;
            }

            if (firstTimeOnAppearing == true)
			{
				// Acr.UserDialogs creates the dialog hidden here (show is false) so later steps
				// can set a title and show it when needed.
				activityIndicator = UserDialogs.Instance.Loading("Retrieving information from Recorder...", null, null, false, null);

				PermissionType[] ListPermissions = {
					PermissionType.camera,
					PermissionType.storage,
					PermissionType.location
				};
                // On Android 13 and later, storage is dropped from the request; if any requested
                // permission is refused, the page is popped.
                if (DeviceInfo.Platform == DevicePlatform.Android && DeviceInfo.Version.Major >= 13) //android 13
                {
                    ListPermissions = new PermissionType[]
                    {
                        PermissionType.camera,
                        PermissionType.location
                    };
                }
				if (await RequestPermissionClass.RequestPermission(ListPermissions, this) == false)
				{
					await Navigation.PopAsync();
					return;
				}

				if (Xamarin.Forms.DependencyService.Get<IDeviceInfoService>().IsTablet() && DeviceUtility.DeviceFamily == DeviceFamily.Apple)
				{
					// Sizes are derived from the Cancel button's font size; for example, a font of
					// 20 gives buttons 180 wide, and an entry 360 wide and 60 high with a font of
					// 40.
					PasswordOKButton.WidthRequest = PasswordCancelButton.FontSize * 9;
					PasswordCancelButton.WidthRequest = PasswordOKButton.WidthRequest;
					PasswordEntry.WidthRequest = PasswordOKButton.WidthRequest * 2;
					PasswordEntry.HeightRequest = PasswordCancelButton.FontSize * 3;
					PasswordEntry.FontSize = PasswordCancelButton.FontSize * 2;
				}
				else
				{
                    PasswordOKButton.HeightRequest = PasswordOKButton.FontSize * 1.3;
					PasswordCancelButton.HeightRequest = PasswordCancelButton.FontSize * 1.3;
				}

				// All three buttons take 1.2 times Generate's current width, so they end up the
				// same width.
				GenerateReportButton.WidthRequest = GenerateReportButton.Width * 1.2;
				ReviewReportButton.WidthRequest = GenerateReportButton.Width * 1.2;
				SendReportButton.WidthRequest = GenerateReportButton.Width * 1.2;
				// Fonts shrink to 0.7 on non-Android devices and to 0.9 on Android phones; Android
				// tablets keep their sizes.
				if (DeviceUtility.DeviceFamily != DeviceFamily.Android)
				{
					GenerateReportButton.FontSize = GenerateReportButton.FontSize * 0.7;
					SendReportButton.FontSize = SendReportButton.FontSize * 0.7;
					EditorWarnings.FontSize = EditorWarnings.FontSize * 0.7;
				}
				else
				if (!Xamarin.Forms.DependencyService.Get<IDeviceInfoService>().IsTablet())
				{
					GenerateReportButton.FontSize = GenerateReportButton.FontSize * 0.9;
					SendReportButton.FontSize = SendReportButton.FontSize * 0.9;
					EditorWarnings.FontSize = EditorWarnings.FontSize * 0.9;
				}
			}

			// Once a report exists, returning to the page skips the connection and password
			// checks.
			if (SendReportButton.IsEnabled == false)
			{
				//check wifi connectivity
				if (await ProvisioningUtilities.CheckWiFiConnectivity(activityIndicator, NVRSeries) == false)
				{
					// On the first appearance it goes straight to the wizard; on later ones the
					// user may instead cancel, which pops the page.
					if (firstTimeOnAppearing == false)
					{
						if (await DisplayAlert("Recorder Connection Required", "You are not connected to the Recorder. You will be now redirected to the connection wizard", "OK", "Cancel") == true)
						{
							await Navigation.PushAsync(new ConnectionWizardMainPage(true, NVRSeries, UseWifiDongle));
						}
						else
						{
							await Navigation.PopAsync();
						}
					}
					else
					{
						await Navigation.PushAsync(new ConnectionWizardMainPage(true, NVRSeries, UseWifiDongle));
					}
				}
				else
				{
					// Same password handling as a credential error in Generate: show the popup
					// when no password is stored, otherwise query the recorder directly.
					if (App.provisioningPass == "")
					{
						PopupLayout.Opacity = 0;
						PopupLayout.IsVisible = true;
						PasswordEntry.Text = "";
						this.Animate("animation",
							(d) => {
								PopupLayout.Opacity = d;
							}, 0, 1, 1, 500, Easing.Linear,
							async (a, b) =>
							{
							},
							() => { return false; });
					}
					else
					{
						App.provisioningUser = "admin";
						await ProvisioningUtilities.CheckNVRForData(UpdateLabels, activityIndicator, true, this, PasswordLabel,
		PopupLayout, true, NVRSeries, firstCheckNVRData);
						firstCheckNVRData = false;
					}
				}

			}
			firstTimeOnAppearing = false;

		}

	}
}
