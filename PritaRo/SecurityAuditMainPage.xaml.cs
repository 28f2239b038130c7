/*
 * Audits the security settings of a connected recorder, shows each checked item with a colored
 * status, and can export the results as a PDF attached to an email. The constructor loads a
 * tab-separated check list from an embedded resource into statusList, keyed by its first column.
 * It also builds a three-page horizontal panel that shows the description, vulnerability and
 * current-status text of whichever list item is tapped. OnAppearing checks stored credentials, a
 * disclaimer, Wi-Fi connectivity and a password popup, then passes GetNVRInformation to
 * ProvisioningUtilities.CheckNVRForData. GetNVRInformation turns the recorder's replies into
 * statuses through SetStatusElement and publishes the list and the email button on the UI thread.
 * CreatePdf then renders statusList together with the serial, version, model and time fields that
 * GetNVRInformation filled in.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using Acr.UserDialogs;
using static PritaRo.DatabaseHandler;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using PritaRo.SourceCode.AuditReport;

namespace PritaRo
{
	public partial class SecurityAuditMainPage : CustomContentPage
	{
		/// <summary>
		/// Horizontal pager holding the three detail pages; it stays disabled until a list item is
		/// tapped, so the user cannot swipe to empty pages.
		/// </summary>
		CustomScrollView scrollView;
		/// <summary>
		/// One dot per detail page; the Scrolled handler keeps exactly the dot of the current page
		/// switched on.
		/// </summary>
		DotImage[] dots;
		StackLayout frameLayout;
		CustomLabelTitle descriptionTitle1, alternateTitle1;
		CustomLabelTitle descriptionTitle2;
		/// <summary>
		/// Four pre-built third-page titles (Good, Caution, Bad, Unknown) sit stacked with the
		/// default title in one AbsoluteLayout. Selection shows only the one matching the item's
		/// status, instead of rewriting a single label.
		/// </summary>
		CustomLabelTitle descriptionTitle3, descriptionTitle3_G, descriptionTitle3_A, descriptionTitle3_R, descriptionTitle3_U;
		/// <summary>
		/// Keyed by the CSV's first column. GetNVRInformation looks up fixed keys here, so the CSV
		/// must contain them or the lookup throws KeyNotFoundException.
		/// </summary>
		Dictionary<string, forSecurityAuditMainList> statusList;
		CustomLabelTitle wifiNameLabel, nvrSerialLabel;
		/// <summary>
		/// NVRSerial is filled by GetNVRInformation and reused in the PDF header and the email
		/// subject; disclaimer is read from a resource in the constructor and shown on first
		/// appearance.
		/// </summary>
		string WifiConnectionName = "", NVRSerial = "", sshPass = "", disclaimer = "";
		/// <summary>
		/// Passed to CheckNVRForData so it can tell the first data check from later ones; it is
		/// cleared after the first check from either OnAppearing or the password OK button.
		/// </summary>
		bool firstCheckNVRData = true;

		/// <summary>
		/// In the non-RMP branch this is only ever set to true, so once a recorder reports being
		/// managed the flag stays set for the life of this page.
		/// </summary>
		bool isManaged;
		/// <summary>
		/// Filled in GetNVRInformation and only read by CreatePdf, so a PDF made before data
		/// gathering shows empty values.
		/// </summary>
		string softwareVersion = "", model = "", nvrTime = "";
		/// <summary>
		/// Shared progress dialog reused for Wi-Fi checks, data gathering and the internet check;
		/// it is re-titled and shown again rather than recreated.
		/// </summary>
		IProgressDialog activityIndicator;
		/// <summary>
		/// Its presence in ToolbarItems marks that data has already been gathered; OnAppearing
		/// skips the whole connection and password flow when it is there.
		/// </summary>
		ToolbarItem emailButton;

		/// <summary>
		/// Resolved once in the constructor; it selects the CSV resource, the RMP or SSH audit
		/// branch, and which rows get a status.
		/// </summary>
		string NVRModel = "";

		/// <summary>
		/// Sets the row's label, tint and, if a message is given, the text for that color. The
		/// padded labels such as " Good " must stay exactly as written, because the ItemSelected
		/// handler compares them for equality and CreatePdf searches them with Contains. An empty
		/// customInfoMessage keeps the text loaded from the CSV; a status other than green, red or
		/// amber falls through to Unknown.
		/// </summary>
		void SetStatusElement(SecurityAuditUtilities.Status status, forSecurityAuditMainList element, string customInfoMessage = "")
		{
			if (status == SecurityAuditUtilities.Status.green)
			{
				element.color = Color.Green.WithLuminosity(0.3);
				element.status = " Good ";
				if (customInfoMessage != "")
					element.green = customInfoMessage;
			}
			else if (status == SecurityAuditUtilities.Status.red)
			{
				element.color = Color.Red.WithLuminosity(0.3);
				element.status = " Bad ";
				if (customInfoMessage != "")
					element.red = customInfoMessage;
			}
			else if (status == SecurityAuditUtilities.Status.amber)
			{
				element.status = " Caution ";
				element.color = Color.FromRgb(255, 191, 0).WithLuminosity(0.3);
				if (customInfoMessage != "")
					element.yellow = customInfoMessage;
			}
			else
			{
				element.status = " Unknown ";
				element.color = Color.Gray.WithLuminosity(0.3);
				if (customInfoMessage != "")
					element.grey = customInfoMessage;
			}
		}

		/// <summary>
		/// Renders the report on a background task, then offers it by email. path is written inside
		/// the task and read after the await, so the email step always sees the final value. Any
		/// exception in the PDF step is only logged; if it happens before GetStream, path stays "".
		/// </summary>
		public async Task CreatePdf()
		{
			string path = "";
			await Task.Run(() =>
			{
				try
				{
					// The font resolver is a process-wide setting, so a static flag makes sure it
					// is installed only once across every page instance.
					if (!AuditUtilities.pdfGlobalFontSet)
					{
						AuditUtilities.pdfGlobalFontSet = true;
						PdfSharpCore.Fonts.GlobalFontSettings.FontResolver = new PdfFontResolver();
					}

					var pdfDocument = new PdfSharpCore.Pdf.PdfDocument();
					pdfDocument.Settings.TrimMargins.Left = 40;
					pdfDocument.Settings.TrimMargins.Top = 40;
					pdfDocument.Settings.TrimMargins.Right = 40;
					pdfDocument.Settings.TrimMargins.Bottom = 40;
					pdfDocument.PageLayout = PdfSharpCore.Pdf.PdfPageLayout.TwoColumnLeft;

					// Header block: a title at 20 pt, then six 10 pt lines stepping 15 points down
					// from y=40 to y=115. The item table starts at y=160.
					PdfSharpCore.Drawing.XGraphics graph = PdfSharpCore.Drawing.XGraphics.FromPdfPage(pdfDocument.Pages.Add());
					PdfSharpCore.Drawing.XFont defaultFont = new PdfSharpCore.Drawing.XFont("Roboto", 20);
					graph.DrawString("Security Audit Report", defaultFont, PdfSharpCore.Drawing.XBrushes.Blue, new PdfSharpCore.Drawing.XPoint(0, 0), PdfSharpCore.Drawing.XStringFormats.TopLeft);
					defaultFont = new PdfSharpCore.Drawing.XFont("Roboto", 10);
					graph.DrawString("Document created by: " + user, defaultFont, PdfSharpCore.Drawing.XBrushes.Black, new PdfSharpCore.Drawing.XPoint(0, 40));
					graph.DrawString("Serial Number: " + NVRSerial, defaultFont, PdfSharpCore.Drawing.XBrushes.Black, new PdfSharpCore.Drawing.XPoint(0, 55));
					graph.DrawString("Unit Software: " + softwareVersion, defaultFont, PdfSharpCore.Drawing.XBrushes.Black, new PdfSharpCore.Drawing.XPoint(0, 70));
					graph.DrawString("Model Name: " + model, defaultFont, PdfSharpCore.Drawing.XBrushes.Black, new PdfSharpCore.Drawing.XPoint(0, 85));
					graph.DrawString("Manufacturer Name: Northwind Surveillance", defaultFont, PdfSharpCore.Drawing.XBrushes.Black, new PdfSharpCore.Drawing.XPoint(0, 100));
					graph.DrawString("Current Recorder Time (UTC): " + nvrTime, defaultFont, PdfSharpCore.Drawing.XBrushes.Black, new PdfSharpCore.Drawing.XPoint(0, 115));

					defaultFont = new PdfSharpCore.Drawing.XFont("Roboto", 12, PdfSharpCore.Drawing.XFontStyle.BoldItalic);
					graph.DrawString("Item", defaultFont, PdfSharpCore.Drawing.XBrushes.Black, new PdfSharpCore.Drawing.XPoint(0, 160));
					graph.DrawString("Status", defaultFont, PdfSharpCore.Drawing.XBrushes.Black, new PdfSharpCore.Drawing.XPoint(440, 160));

					// totalY is the pen position on the current page. pageCount and maxPageCount
					// decide when a new page starts: the first page holds two entries and each
					// later page holds three.
					int totalY = 180;
					int pageCount = 0;
					int maxPageCount = 1;
					int pageNumber = 1;
					bool isFirst = true;

					foreach (KeyValuePair<string, forSecurityAuditMainList> entry in statusList)
					{
						// Worked example: entry 1 skips the check; entry 2 tests 0==1 (no, count
						// becomes 1); entry 3 tests 1==1 and starts page 2 with maxPageCount 2.
						// Entries 4 and 5 test 0==2 and 1==2, and entry 6 tests 2==2 and starts
						// page 3.
						if(!isFirst)
						{
							if (pageCount++ == maxPageCount)
							{
								// Each new page repeats the column headings at y=20 and restarts
								// the pen at y=40.
								graph = PdfSharpCore.Drawing.XGraphics.FromPdfPage(pdfDocument.Pages.Add());
								pageNumber++;
								defaultFont = new PdfSharpCore.Drawing.XFont("Roboto", 12, PdfSharpCore.Drawing.XFontStyle.BoldItalic);
								graph.DrawString("Item", defaultFont, PdfSharpCore.Drawing.XBrushes.Black, new PdfSharpCore.Drawing.XPoint(0, 20));
								graph.DrawString("Status", defaultFont, PdfSharpCore.Drawing.XBrushes.Black, new PdfSharpCore.Drawing.XPoint(440, 20));

								totalY = 40;
								maxPageCount = 2;
								pageCount = 0;
							}
						}
						isFirst = false;
						
						defaultFont = new PdfSharpCore.Drawing.XFont("Roboto", 10, PdfSharpCore.Drawing.XFontStyle.Bold);
						graph.DrawString(entry.Value.title, defaultFont, PdfSharpCore.Drawing.XBrushes.Black, new PdfSharpCore.Drawing.XPoint(0, totalY));
						graph.DrawString(entry.Value.status, defaultFont, PdfSharpCore.Drawing.XBrushes.Black, new PdfSharpCore.Drawing.XPoint(440, totalY));
						defaultFont = new PdfSharpCore.Drawing.XFont("Roboto", 8);

						// Picks the explanation text that matches the status label set by
						// SetStatusElement. Contains is used, so the padded labels still match;
						// any other label falls back to the grey text.
						string currentStateDesc = "";
						if(entry.Value.status.Contains("Bad"))
						{
							currentStateDesc = entry.Value.red;
						}
						else if (entry.Value.status.Contains("Good"))
						{
							currentStateDesc = entry.Value.green;
						}
						else if (entry.Value.status.Contains("Caution"))
						{
							currentStateDesc = entry.Value.yellow;
						}
						else
						{
							currentStateDesc = entry.Value.grey;
						}

						List<Tuple<string, string>> items = new List<Tuple<string, string>>();
						items.Add(new Tuple<string, string>("Description", entry.Value.description));
						items.Add(new Tuple<string, string>("Possible Vulnerabilities", entry.Value.vulnerability));
						items.Add(new Tuple<string, string>("Current Status", currentStateDesc));
						// Each block draws a bold heading, then the body wrapped into a 400 by 80
						// box. LayoutRectangle is the rectangle given to DrawString, so every
						// block advances a fixed 15 + 10 + 80 = 105 points. An entry starting at
						// y=180 therefore ends at 180 + 3*105 + 40 = 535.
						foreach (var item in items)
						{
							defaultFont = new PdfSharpCore.Drawing.XFont("Roboto", 8, PdfSharpCore.Drawing.XFontStyle.Bold);
							totalY += 15;
							graph.DrawString(item.Item1, defaultFont, PdfSharpCore.Drawing.XBrushes.Black, new PdfSharpCore.Drawing.XPoint(0, totalY));
							defaultFont = new PdfSharpCore.Drawing.XFont("Roboto", 8);
							totalY += 10;

							var tf = new PdfSharpCore.Drawing.Layout.XTextFormatter(graph);
							tf.DrawString(item.Item2, defaultFont, PdfSharpCore.Drawing.XBrushes.Black, new PdfSharpCore.Drawing.XRect(0, totalY, 400, 80));
							double txtH = tf.LayoutRectangle.Height;
							totalY += (int)Math.Ceiling(txtH);
						}

						totalY += 40;
					}

					defaultFont = new PdfSharpCore.Drawing.XFont("Roboto", 6);
					// Only one page number is drawn, on the last page created: the page count.
					graph.DrawString(pageNumber.ToString(), defaultFont, PdfSharpCore.Drawing.XBrushes.Black, new PdfSharpCore.Drawing.XPoint(300, 770));

					// The platform service creates the file and returns its path through the out
					// parameter; that path becomes the email attachment below.
					Stream stream2 = DependencyService.Get<IStreamService>().GetStream("security_audit.pdf", out path);
					pdfDocument.Save(stream2);
					stream2.Close();
					pdfDocument.Close();
				}
				catch (Exception exc)
				{
					Console.WriteLine("Excepton while using PDFSharpCore message:" + exc.Message);
				}
			});

			// Email is only composed here, never sent automatically: on Mac the native handler
			// gets the file path, and elsewhere the messaging plugin opens a draft with an empty
			// recipient.
			string subject = "Security Audit - NVR serial: " + NVRSerial;
			if (DeviceUtility.DeviceFamily == DeviceFamily.MacPC)
			{// native email handling for Mac OS X
				// path is empty when the PDF step threw before the stream was obtained, and then
				// no email is opened on this branch.
				if (path != "")
				{
					object Uri = DependencyService.Get<IStreamService>().OpenEmail(path, "", subject, "");

					// OpenEmail may return nothing. A returned object is kept on App for the Mac
					// side to handle later.
					if (Uri != null)
					{
						App.targetUri = Uri;
						App.targetType = "plain/text";
					}
				}
			}
			else
			{
				var emailMessenger = Plugin.Messaging.CrossMessaging.Current.EmailMessenger;
				// CanSendEmail guards devices with no mail account configured; on those the button
				// does nothing after the PDF is written.
				if (emailMessenger.CanSendEmail)
				{
					var email = new Plugin.Messaging.EmailMessageBuilder()
						.To("")
						.Subject(subject)
						.Body("")
						.WithAttachment(path, "application/pdf")
						.Build();

					emailMessenger.SendEmail(email);
				}
			}
		}

		/// <summary>
		/// Gathers audit data on a worker thread and then updates the UI on the main thread; it is
		/// handed to CheckNVRForData as a callback that receives the HTTP port. The async utility
		/// calls are blocked on with .Result, which is acceptable only because this runs inside
		/// Task.Run. Each status starts at red or none, so any check a branch does not run shows as
		/// Bad or Unknown.
		/// </summary>
		public async Task GetNVRInformation(string httpPort)
		{
			// The password popup is hidden first, so a retry through this path does not leave it
			// on screen during the slow network work.
			PopupLayout.IsVisible = false;

			await Task.Run(() =>
			{
				// Item2 of the result is the plain-text info page. Every value below is cut out of
				// it with FindBetween, which returns the text between a key prefix and the next
				// CRLF line ending.
				string infoOutput = AuditUtilities.GetInfoPage(SecurityAuditUtilities.NVRMainAddress, httpPort).Result.Item2;
				int errorCode = 0;
				NVRSerial = TextUtilities.FindBetween(infoOutput, "system.details.serial: ", "\r\n", out errorCode);
				WifiConnectionName = DependencyService.Get<PritaRo.IWifiSettingsService>().GetCurrentWifiName().Result;

				SecurityAuditUtilities.Status portsStatus = SecurityAuditUtilities.Status.red;
				SecurityAuditUtilities.Status sshPassStatus = SecurityAuditUtilities.Status.red;
				SecurityAuditUtilities.Status sshStatus = SecurityAuditUtilities.Status.none;
				SecurityAuditUtilities.Status snmpStatus = SecurityAuditUtilities.Status.none;

				bool showSetSecure = true;
				string infoMessage = "";
				SecurityAuditUtilities.Status setsecureStatus = SecurityAuditUtilities.Status.red;

				// Recorders matched by IsRMPRecorder are judged only from the info page and the
				// stored password; all others are judged over an SSH session.
				if (DeviceUtility.IsRMPRecorder(NVRModel))
				{
					showSetSecure = true; // all rmp/vehicle devices need this
					string http = TextUtilities.FindBetween(infoOutput, "system.interface.httpPort: ", "\r\n", out errorCode);
					string https = TextUtilities.FindBetween(infoOutput, "system.interface.httpsPort: ", "\r\n", out errorCode);

					// Either port matching the listed number marks the ports row red; both have to
					// differ for green.
					if (http == "8000" || https == "44300")
						portsStatus = SecurityAuditUtilities.Status.red;
					else
						portsStatus = SecurityAuditUtilities.Status.green;

					softwareVersion = TextUtilities.FindBetween(infoOutput, "system.details.version: ", "\r\n", out errorCode);
					model = TextUtilities.FindBetween(infoOutput, "system.details.model: ", "\r\n", out errorCode);
					model = AuditUtilities.GetRMPModelName(model);
					nvrTime = AuditUtilities.GetNVRTimeUTCInformation(SecurityAuditUtilities.NVRMainAddress, App.provisioningHttpsPort).ToUniversalTime().ToLongTimeString();

					string IsCesEnabled = TextUtilities.FindBetween(infoOutput, "system.registration.enabled: ", "\r\n", out errorCode);
					// Managed state comes from the registration flag containing "true"; a missing
					// key gives "" and counts as not managed.
					if (IsCesEnabled != "" && IsCesEnabled.Contains("true"))
						isManaged = true;
					else
						isManaged = false;

					if (!isManaged)
					{
						// A blank password or the literal "admin" is rated red whether or not the
						// recorder is managed; only the message text differs between the two
						// branches.
						if (App.provisioningPass == "" || App.provisioningPass == "admin")
						{
							infoMessage = "Using admin or blank password. Recommend to set strong password.";
							setsecureStatus = SecurityAuditUtilities.Status.red;
						}
						else
						{
							setsecureStatus = SecurityAuditUtilities.Status.green;
							infoMessage = "Using strong password";
						}
					}
					else
					{
						if (App.provisioningPass == "" || App.provisioningPass == "admin")
						{
							infoMessage = "NVR is registered to CES but using either admin or blank password. Recommend to set strong password";
							setsecureStatus = SecurityAuditUtilities.Status.red;
						}
						else
						{
							infoMessage = "NVR is registered to CES and is using strong password";
							setsecureStatus = SecurityAuditUtilities.Status.green;
						}
					}
				}
				else
				{
					// The SSH session logs in as admin with the password the user entered in the
					// popup.
					var sshClient = SSHClientUtility.GetSSHClient(SecurityAuditUtilities.NVRMainAddress, SecurityAuditUtilities.NVRSSHPort, "admin", App.provisioningPass);
					try
					{
						sshClient.Connect();
					}
					catch (Exception ex)
					{
						// After a failed connect the client is set to null, and every
						// SecurityAuditUtilities call below receives that null instead of a dead
						// session.
						sshClient = null;
						Console.WriteLine("ssh connection exception:" + ex.Message);
					}

					portsStatus = SecurityAuditUtilities.VerifyPorts(sshClient, App.provisioningPass, infoOutput);
					sshPassStatus = SecurityAuditUtilities.SSHPassword(App.provisioningPass);
					sshStatus = SecurityAuditUtilities.SSHDisabled(sshClient, App.provisioningPass);
					softwareVersion = SecurityAuditUtilities.GetVersionInfo(sshClient, App.provisioningPass, out model);
					nvrTime = SecurityAuditUtilities.GetTime(SecurityAuditUtilities.NVRMainAddress, httpPort);
					snmpStatus = SecurityAuditUtilities.SNMPDisabled(sshClient, App.provisioningPass);

					showSetSecure = true;

					if (SecurityAuditUtilities.NVRisManaged(sshClient, App.provisioningPass))
						isManaged = true;

					infoMessage = "";
					setsecureStatus = SecurityAuditUtilities.SetSecureStatus(sshClient, App.provisioningPass, isManaged, ref infoMessage);

					// IsConnected is checked before Disconnect because a session may have dropped
					// during the checks.
					if (sshClient != null && sshClient.IsConnected)
						sshClient.Disconnect();
				}

				// Labels and list items can only be touched on the UI thread, so all results are
				// applied in one posted block after the worker finishes.
				Device.BeginInvokeOnMainThread(() =>
				{
					wifiNameLabel.Text = "Connected to Wi-Fi: " + WifiConnectionName;
					nvrSerialLabel.Text = "NVR Serial: " + NVRSerial;

					forSecurityAuditMainList element;
					element = statusList["CommunicationPorts"];
					SetStatusElement(portsStatus, element, "");

					// RMP recorders skip the SSH rows, which keep their CSV defaults of Unknown;
					// the RMP CSV therefore only needs the ports and Setsecure keys.
					if(!DeviceUtility.IsRMPRecorder(NVRModel))
					{
						element = statusList["SSHPassword"];
						SetStatusElement(sshPassStatus, element, "");

						element = statusList["SSHDisable"];
						SetStatusElement(sshStatus, element, "");
					}

					if (showSetSecure)
					{
						element = statusList["Setsecure"];
						SetStatusElement(setsecureStatus, element, infoMessage);
						// For a managed recorder the row title and texts are replaced in place, so
						// both the list and the PDF show the managed wording.
						if (isManaged)
						{
							element.title = "Client Passwords – Managed NVR";
							element.description = "In a managed environment, Client access (Admin Console or Command Client) to  the recorder should be managed by the Enterprise Server and therefor a recorder’s Local Authentication should remain off.";
							element.vulnerability = "It is recommended to turn off Local Authentication, on a managed recorder, using the ‘Setsecure’ Provisioning Interface command. If it must be enabled, please use a strong password.";
						}
					}

					if (!DeviceUtility.IsRMPRecorder(NVRModel))
					{
						element = statusList["SNMPDisable"];
						SetStatusElement(snmpStatus, element, "");
					}

					// ItemsSource is assigned only after the statuses are set, so the first
					// rendering already shows final colors.
					MainList.ItemsSource = statusList.Values;

					MainList.IsVisible = true;
					TitleStack.IsVisible = true;
					// Adding the email button also marks the page as loaded; OnAppearing checks
					// for it to skip repeated connection checks.
					this.ToolbarItems.Add(emailButton);
				});
			});
		}

		/// <summary>
		/// Builds the whole page in code and registers its handlers; the device is not contacted
		/// here. nvrModel may be empty, in which case the selected product's family is used, and
		/// one model-name match overrides it with the model plus " Series".
		/// </summary>
		public SecurityAuditMainPage(string nvrModel)
		{
			InitializeComponent();

			// On Apple tablets the XAML password entry is replaced by a new centered CustomEntry
			// inside a ContentView at index 1 of NotesLayout. PasswordEntry is reassigned, so
			// every later use refers to the new control.
			if (DependencyService.Get<IDeviceInfoService>().IsTablet() && DeviceUtility.DeviceFamily == DeviceFamily.Apple)
			{
				PasswordButtonsLayout.Spacing = 30;
				NotesLayout.Padding = new Thickness(10, 20, 10, 20);
				NotesLayout.Children.Remove(PasswordEntry);

				var contentView = new ContentView();
				contentView.HorizontalOptions = LayoutOptions.FillAndExpand;
				contentView.VerticalOptions = LayoutOptions.FillAndExpand;
				PasswordEntry = new CustomEntry()
				{
					IsPassword = true,
					Text = "Insert NVR Password",
					HorizontalOptions = LayoutOptions.Center,
					VerticalOptions = LayoutOptions.Center
				};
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

			if (nvrModel == "" && App.SelectedProductType.family != "")
			{
				nvrModel = App.SelectedProductType.family;
			}
			if (App.SelectedProductType.model.Contains("RideSafe XT"))
			{
				nvrModel = App.SelectedProductType.model + " Series";
			}

			NVRModel = nvrModel;

			// UseWifiDongle is passed on to the connection wizard whenever this page sends the
			// user there.
			UseWifiDongle = ProvisioningUtilities.UseWifiDongle(NVRModel);

			RemoveHomeButton();

			emailButton = new ToolbarItem();
			emailButton.IconImageSource = ImagesUtility.GetImageFullPath("email");
			emailButton.Priority = 1;
			emailButton.Order = ToolbarItemOrder.Primary;

			// The internet is checked before the PDF is built because the result is sent by email.
			// When offline, the user is told to switch networks and taken to the connection
			// wizard.
			emailButton.Command = new Command(async (object obj) =>
			{
				// The constructor assigns activityIndicator just below, so by the time this
				// command runs the existing dialog is re-titled and shown again.
				if (activityIndicator == null)
					activityIndicator = Acr.UserDialogs.UserDialogs.Instance.Loading("Checking Internet connection...", null, null, true, null);
				else
				{
					activityIndicator.Title = "Checking Internet connection...";
					activityIndicator.Show();
				}

				var isConnected = await DependencyService.Get<IWifiSettingsService>().CheckInternetConnectionAsync();
				activityIndicator.Hide();
				if (isConnected)
				{
					await CreatePdf();
				}
				else
				{
					await DisplayAlert(AppResources.SwitchConnection, AppResources.SwitchConnectionMessage, AppResources.AlertOK);
					await Navigation.PushAsync(new ConnectionWizardMainPage(false, NVRModel, UseWifiDongle));
				}
			});

			// Created hidden (its show argument is false); the flows below show it with their own
			// titles.
			activityIndicator = UserDialogs.Instance.Loading("Getting Wi-Fi information...", null, null, false, null);

			// Cancelling fades the popup out over 500 ms and then leaves the page. The last
			// Animate argument is the repeat callback, and returning false runs the animation
			// once.
			PasswordCancelButton.Clicked += (sender, e) =>
			{
				PopupLayout.Opacity = 1;
				PasswordEntry.Text = "";

				this.Animate(
					"animation",
					(d) => { PopupLayout.Opacity = d; },          //callback
					1,                                            //start
					0.0,                                          //end
					1,                                            //rate
					500,                                          //lenght
					Easing.Linear,                                //easing
					(a, b) => { PopupLayout.IsVisible = false; Navigation.PopAsync(); }, //finish
					() => { return false; });                     //canceled
			};

			// OK stores the entered password as the shared provisioning password for user admin,
			// fades the popup out, and starts the data check once the fade completes.
			PasswordOKButton.Clicked += (sender, e) =>
			{
				firstCheckNVRData = false;

				PopupLayout.Opacity = 1;
				App.provisioningPass = PasswordEntry.Text == null ? "" : PasswordEntry.Text;

				App.provisioningUser = "admin";



				this.Animate(
					"animation",
					(d) => { PopupLayout.Opacity = d; },          //callback
					1,                                            //start
					0.0,                                          //end
					1,                                            //rate
					500,                                          //lenght
					Easing.Linear,                                //easing
					async (a, b) =>
					{
						activityIndicator.Title = "Gathering information from NVR...";
						activityIndicator.Show();
	
						App.provisioningUser = "admin";
						App.provisioningPass = PasswordEntry.Text;
						PopupLayout.IsVisible = false;

						// CheckNVRForData receives GetNVRInformation as the routine to run once
						// the recorder is reachable, plus the popup controls it may need to show
						// again.
						await ProvisioningUtilities.CheckNVRForData(GetNVRInformation, activityIndicator, true, this,
							PasswordLabel, PopupLayout, true, NVRModel, firstCheckNVRData);

						firstCheckNVRData = false;
					}, //finish
					() =>
					{
						activityIndicator.Hide();
						return false;
					});
				//canceled
			};

			// Resources are looked up in the assembly that contains MainProductPage, under the
			// PritaRo.DataFiles.SecurityAudit prefix.
			var assembly = typeof(MainProductPage).GetTypeInfo().Assembly;

			string securityAuditCSV = "";
			if (DeviceUtility.IsRMPRecorder(NVRModel))
			{
				Stream securityAuditCSV_stream = assembly.GetManifestResourceStream("PritaRo.DataFiles.SecurityAudit.rmp_security_audit.csv");
				using (var reader = new StreamReader(securityAuditCSV_stream))
					securityAuditCSV = reader.ReadToEnd();
			}
			else
			{
				Stream securityAuditCSV_stream = assembly.GetManifestResourceStream("PritaRo.DataFiles.SecurityAudit.security_audit.csv");
				using (var reader = new StreamReader(securityAuditCSV_stream))
					securityAuditCSV = reader.ReadToEnd();
			}

			// The first two lines of the CSV are dropped, as are any lines starting with the two
			// section-heading texts. Splitting uses Environment.NewLine, so the resource's line
			// endings must match the running platform's, or the whole file stays one line.
			var securityAuditCSV_Lines = securityAuditCSV.Split(new[] { Environment.NewLine }, StringSplitOptions.None).Skip(2).ToArray();
			securityAuditCSV_Lines = securityAuditCSV_Lines.Where(item => !item.StartsWith("Item ID", StringComparison.CurrentCulture)).ToArray();
			securityAuditCSV_Lines = securityAuditCSV_Lines.Where(item => !item.StartsWith("EDGE Devices", StringComparison.CurrentCulture)).ToArray();

			Stream disclaimer_stream = assembly.GetManifestResourceStream("PritaRo.DataFiles.SecurityAudit.security_audit_disclaimer.txt");
			using (var reader = new StreamReader(disclaimer_stream))
				disclaimer = reader.ReadToEnd();

			TitleStack.IsVisible = false;
			// Initial texts only; GetNVRInformation overwrites both labels, and TitleStack stays
			// hidden until then.
			wifiNameLabel = new CustomLabelTitle() { Text = "Connected to Wi-Fi: MNxx", HorizontalTextAlignment = TextAlignment.Center, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand, TextColor = Color.White };
			TitleStack.Children.Add(wifiNameLabel);
			nvrSerialLabel = new CustomLabelTitle() { Text = "NVR Serial: AR1111A111", HorizontalTextAlignment = TextAlignment.Center, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand, TextColor = Color.White };
			TitleStack.Children.Add(nvrSerialLabel);

			// Three detail pages, each one screen wide, sit side by side in frameLayout; its width
			// request is screen width times three.
			int numberofPages = 3;
			scrollView = new CustomScrollView
			{
				Orientation = ScrollOrientation.Horizontal,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				Position = new Point(0, 0),
				Padding = 0,
				AnimateScroll = true,
				Pages = numberofPages
			};
			scrollView.IsEnabled = false;

			frameLayout = new StackLayout { Padding = 0, Margin = new Thickness(0, 0, 0, 0), Spacing = 0, VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand, Orientation = StackOrientation.Horizontal, WidthRequest = App.DeviceScreenSize * numberofPages };

			Grid grid;
			RowDefinitionCollection rowDefin;
			RowDefinition rowDefin1;
			RowDefinition rowDefin2;

			// Each page grid splits its height by star ratio, 40:200 (30:200 on Apple), between
			// the title row and the text row.
			double maxTitleHeight = 40;
			if (DeviceUtility.DeviceFamily == DeviceFamily.Apple)
				maxTitleHeight = 30;
			grid = new Grid();
			rowDefin = new RowDefinitionCollection();
			rowDefin1 = new RowDefinition();
			rowDefin2 = new RowDefinition();
			rowDefin1.Height = new GridLength(maxTitleHeight, GridUnitType.Star);
			rowDefin2.Height = new GridLength(200, GridUnitType.Star);

			rowDefin.Add(rowDefin1);
			rowDefin.Add(rowDefin2);
			grid.RowDefinitions = rowDefin;


			// first row title
			ScrollView scrollDescription1 = new ScrollView() { VerticalOptions = LayoutOptions.FillAndExpand };
			StackLayout stackDescriptionPage1 = new StackLayout { Orientation = StackOrientation.Vertical, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.StartAndExpand };

			// first row description
			descriptionTitle1 = new CustomLabelTitle() { TextColor = Color.White, Text = "Item not selected", HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand, HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.Center, MaxLines = 1 };
			alternateTitle1 = new CustomLabelTitle() { TextColor = Color.White, Text = "Item Description", HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand, HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.Center, MaxLines = 1, IsVisible = false };
			CustomLabel description1 = new CustomLabel() { TextColor = Color.White, Text = "Please select an item from the list above", HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand, HorizontalTextAlignment = TextAlignment.Start, MaxLines = 100 };
			if (DeviceUtility.DeviceFamily == DeviceFamily.Apple)
				description1.FontSize *= 0.8;

			AbsoluteLayout titleAbs1;
			titleAbs1 = new AbsoluteLayout()
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand
			};
			// Both page-one titles occupy the same full-size rectangle; ItemSelected hides the
			// prompt title and shows the alternate one.
			titleAbs1.Children.Add(descriptionTitle1, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
			titleAbs1.Children.Add(alternateTitle1, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
			grid.Children.Add(titleAbs1, 0, 0);

			description1.Margin = new Thickness(0, 10, 0, 0);
			scrollDescription1.Content = description1;
			scrollDescription1.WidthRequest = App.DeviceScreenSize;
			stackDescriptionPage1.Children.Add(scrollDescription1);
			stackDescriptionPage1.Padding = new Thickness(10, 0, 10, 10);
			stackDescriptionPage1.Margin = new Thickness(0, 0, 0, 0);
			grid.RowSpacing = 0;
			grid.Children.Add(stackDescriptionPage1, 0, 1);

			frameLayout.Children.Add(grid);

			grid = new Grid();
			rowDefin = new RowDefinitionCollection();
			rowDefin1 = new RowDefinition();
			rowDefin2 = new RowDefinition();
			rowDefin1.Height = new GridLength(maxTitleHeight, GridUnitType.Star);
			rowDefin2.Height = new GridLength(200, GridUnitType.Star);

			rowDefin.Add(rowDefin1);
			rowDefin.Add(rowDefin2);
			grid.RowDefinitions = rowDefin;

			ScrollView scrollDescription2 = new ScrollView() { VerticalOptions = LayoutOptions.FillAndExpand };
			StackLayout stackDescriptionPage2 = new StackLayout { Orientation = StackOrientation.Vertical, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.StartAndExpand };

			// second row description
			descriptionTitle2 = new CustomLabelTitle() { TextColor = Color.White, Text = "Possible Vulnerability", HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand, HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.Center, MaxLines = 1 };
			CustomLabel description2 = new CustomLabel() { TextColor = Color.White, Text = "", HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand, HorizontalTextAlignment = TextAlignment.Start, MaxLines = 100 };
			if (DeviceUtility.DeviceFamily == DeviceFamily.Apple)
				description2.FontSize *= 0.8;

			stackDescriptionPage2.Padding = new Thickness(10, 0, 10, 10);
			grid.Children.Add(descriptionTitle2, 0, 0);
			stackDescriptionPage2.Children.Add(scrollDescription2);
			stackDescriptionPage2.Margin = new Thickness(0, 0, 0, 0);
			stackDescriptionPage2.Spacing = 0;
			stackDescriptionPage2.WidthRequest = App.DeviceScreenSize;
			grid.Children.Add(stackDescriptionPage2, 0, 1);

			frameLayout.Children.Add(grid);

			grid = new Grid();
			rowDefin = new RowDefinitionCollection();
			rowDefin1 = new RowDefinition();
			rowDefin2 = new RowDefinition();
			rowDefin1.Height = new GridLength(maxTitleHeight, GridUnitType.Star);
			rowDefin2.Height = new GridLength(200, GridUnitType.Star);

			rowDefin.Add(rowDefin1);
			rowDefin.Add(rowDefin2);
			grid.RowDefinitions = rowDefin;

			ScrollView scrollDescription3 = new ScrollView() { VerticalOptions = LayoutOptions.FillAndExpand };
			StackLayout stackDescriptionPage3 = new StackLayout { Orientation = StackOrientation.Vertical, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.StartAndExpand };

			// third row description
			descriptionTitle3 = new CustomLabelTitle() { TextColor = Color.White, Text = "Status: Good", HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand, HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.Center, MaxLines = 1 };
			descriptionTitle3_G = new CustomLabelTitle() { TextColor = Color.White, Text = "Status: Good", HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand, HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.Center, MaxLines = 1, IsVisible = false };
			descriptionTitle3_A = new CustomLabelTitle() { TextColor = Color.White, Text = "Status: Caution", HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand, HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.Center, MaxLines = 1, IsVisible = false };
			descriptionTitle3_R = new CustomLabelTitle() { TextColor = Color.White, Text = "Status: Bad", HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand, HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.Center, MaxLines = 1, IsVisible = false };
			descriptionTitle3_U = new CustomLabelTitle() { TextColor = Color.White, Text = "Status: Unknown", HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand, HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.Center, MaxLines = 1, IsVisible = false };
			CustomLabel description3 = new CustomLabel() { TextColor = Color.White, Text = "", HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand, HorizontalTextAlignment = TextAlignment.Start, MaxLines = 100 };
			if (DeviceUtility.DeviceFamily == DeviceFamily.Apple)
				description3.FontSize *= 0.8;

			stackDescriptionPage3.Padding = new Thickness(10, 0, 10, 10);
			AbsoluteLayout titleAbs3 = new AbsoluteLayout()
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand
			};
			// All five titles overlap in the same rectangle, and only the plain title starts
			// visible.
			titleAbs3.Children.Add(descriptionTitle3, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
			titleAbs3.Children.Add(descriptionTitle3_G, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
			titleAbs3.Children.Add(descriptionTitle3_R, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
			titleAbs3.Children.Add(descriptionTitle3_A, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
			titleAbs3.Children.Add(descriptionTitle3_U, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
			grid.Children.Add(titleAbs3, 0, 0);

			scrollDescription3.Content = description3;
			stackDescriptionPage3.Children.Add(scrollDescription3);
			stackDescriptionPage3.Margin = new Thickness(0, 0, 0, 0);
			stackDescriptionPage3.Spacing = 0;
			stackDescriptionPage3.WidthRequest = App.DeviceScreenSize;
			grid.Children.Add(stackDescriptionPage3, 0, 1);


			frameLayout.Children.Add(grid);


			scrollView.Content = frameLayout;

			var framecolors = new CustomBoxView()
			{
				Color = Color.Blue.WithLuminosity(0.2),
				BackgroundColor = Color.Blue.WithLuminosity(0.2),
				CurrentBoxColor = Color.Blue.WithLuminosity(0.2),
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				BoxBorderColor = Color.Blue.WithLuminosity(0.2),
				Opacity = 0.6
			};

			AbsoluteLayout mainPagerLayout = new AbsoluteLayout()
			{
				VerticalOptions = LayoutOptions.CenterAndExpand,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				IsVisible = false
			};

			var frame = new CustomBoxView()
			{
				Color = Color.FromRgb(23, 112, 176),
				BackgroundColor = Color.FromRgb(23, 112, 176),
				CurrentBoxColor = Color.FromRgb(23, 112, 176),
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Margin = new Thickness(0, 0, 0, 0)
			};

			frame.Opacity = 0.8;

			var pagerLayout = new StackLayout() { Orientation = StackOrientation.Horizontal };
			mainPagerLayout.Children.Add(pagerLayout, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);

			// The first dot starts switched on, matching the scroll position of zero.
			dots = new DotImage[numberofPages];
			for (int index = 0; index < numberofPages; index++)
			{
				dots[index] = new DotImage(ImagesUtility.GetImageFullPath("doton.png"), ImagesUtility.GetImageFullPath("dotoff.png"));
				dots[index].StatusOn = (index == 0) ? true : false;
				dots[index].id = index;
				pagerLayout.Children.Add(dots[index]);
			}

			MainGrid.RowSpacing = 0;

			MainGrid.Children.Add(framecolors, 0, 1);
			// The blue frame spans rows 2 and 3 behind the pager and the dots, while the paler box
			// fills row 1.
			MainGrid.Children.Add(frame, 0, 1, 2, 4);
			MainGrid.Children.Add(scrollView, 0, 2);
			MainGrid.Children.Add(mainPagerLayout, 0, 3);

			scrollView.Scrolled += (arg1, arg2) =>
			{
				// Dots update only when the offset is within 5% of a page boundary, so they do not
				// flicker mid-swipe. Example with width 400: X=790 gives 790 % 400 = 390 > 380, so
				// page Round(1.975) = 2 is marked.
				if (arg2.X % App.DeviceScreenWidth < App.DeviceScreenWidth * 0.05 ||
				    arg2.X % App.DeviceScreenWidth > App.DeviceScreenWidth * 0.95)
				{
					int currentPage = (int)Math.Round(arg2.X / App.DeviceScreenWidth);
					int index = 0;
					foreach (var dot in dots)
					{
						dot.StatusOn = index++ == currentPage ? true : false;
					}
				}
			};

			statusList = new Dictionary<string, forSecurityAuditMainList>();
			forSecurityAuditMainList firstElement = null;
			// Each line is tab-separated with surrounding quotes trimmed, and needs at least eight
			// columns: key, title, description, vulnerability, then the red, amber, green and grey
			// texts. A short line throws IndexOutOfRangeException, and a repeated key makes
			// Dictionary.Add throw ArgumentException.
			foreach (var aLine in securityAuditCSV_Lines)
			{
				string[] columns = aLine.Split('\t');
				columns = columns.Select(elem => elem.TrimStart('"').TrimEnd('"')).ToArray();

				// Every row starts as Unknown and gray; only GetNVRInformation changes the rows it
				// checks.
				string status = "Unknown";
				Color color = Color.Gray.WithLuminosity(0.3);

				// For this one model string, "8000" inside the key is replaced, so keys differ
				// from the ones used for other models.
				if (NVRModel == "Ridesafe Series")
					columns[0] = columns[0].Replace("8000", "Ridesafe");

				forSecurityAuditMainList aListElement = new forSecurityAuditMainList()
				{
					status = status,
					color = color,
					title = columns[1],
					description = columns[2],
					vulnerability = columns[3],
					red = columns[4],
					yellow = columns[5],
					green = columns[6],
					grey = columns[7]
				};

				if (firstElement == null)
					firstElement = aListElement;

				statusList.Add(columns[0], aListElement);
			}

			MainList.SeparatorHeight = 0;
			// Setting SelectedItem to null below raises ItemSelected again with no item, and the
			// null check ends that second call. Clearing the selection lets the same row be tapped
			// again.
			MainList.ItemSelected += (sender, e) => {
				if (MainList.SelectedItem == null) return;

				MainList.SelectedItem = null;

				var listDesctriptionInfo = (forSecurityAuditMainList)e.SelectedItem;
				string listDesctriptionInfoStatus = "";
				// The status labels are compared exactly, padding included, so they must match the
				// texts set by SetStatusElement.
				if (listDesctriptionInfo.status == " Caution ")
				{
					listDesctriptionInfoStatus = listDesctriptionInfo.yellow;
					descriptionTitle3.IsVisible = false;
					descriptionTitle3_G.IsVisible = false;
					descriptionTitle3_A.IsVisible = true;
					descriptionTitle3_R.IsVisible = false;
					descriptionTitle3_U.IsVisible = false;
				}
				else if (listDesctriptionInfo.status == " Bad ")
				{
					listDesctriptionInfoStatus = listDesctriptionInfo.red;
					descriptionTitle3.IsVisible = false;
					descriptionTitle3_G.IsVisible = false;
					descriptionTitle3_A.IsVisible = false;
					descriptionTitle3_R.IsVisible = true;
					descriptionTitle3_U.IsVisible = false;
				}
				else if (listDesctriptionInfo.status == " Good ")
				{
					listDesctriptionInfoStatus = listDesctriptionInfo.green;
					descriptionTitle3.IsVisible = false;
					descriptionTitle3_G.IsVisible = true;
					descriptionTitle3_A.IsVisible = false;
					descriptionTitle3_R.IsVisible = false;
					descriptionTitle3_U.IsVisible = false;
				}
				else
				{
					listDesctriptionInfoStatus = listDesctriptionInfo.grey;
					descriptionTitle3.IsVisible = false;
					descriptionTitle3_G.IsVisible = false;
					descriptionTitle3_A.IsVisible = false;
					descriptionTitle3_R.IsVisible = false;
					descriptionTitle3_U.IsVisible = true;
				}

				// New labels are created on each selection instead of updating the old ones, so
				// the platform font-size scaling is applied afresh: 0.8 of the default on Apple, a
				// fixed 14.5 elsewhere.
				description1 = null;
				description1 = new CustomLabel() { TextColor = Color.White, Text = listDesctriptionInfo.description, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand, HorizontalTextAlignment = TextAlignment.Start, MaxLines = 100 };
				scrollDescription1.Content = description1;

				description2 = null;
				description2 = new CustomLabel() { TextColor = Color.White, Text = listDesctriptionInfo.vulnerability, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand, HorizontalTextAlignment = TextAlignment.Start, MaxLines = 100 };
				scrollDescription2.Content = description2;

				description3 = null;
				description3 = new CustomLabel() { TextColor = Color.White, Text = listDesctriptionInfoStatus, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand, HorizontalTextAlignment = TextAlignment.Start, MaxLines = 100 };
				scrollDescription3.Content = description3;

				if (DeviceUtility.DeviceFamily == DeviceFamily.Apple)
				{
					description1.Margin = new Thickness(0, 5, 0, 0);
					description2.Margin = new Thickness(0, 5, 0, 0);
					description3.Margin = new Thickness(0, 5, 0, 0);
					description1.FontSize *= 0.8;
					description2.FontSize *= 0.8;
					description3.FontSize *= 0.8;
				}
				else
				{
					description1.Margin = new Thickness(0, 10, 0, 0);
					description2.Margin = new Thickness(0, 10, 0, 0);
					description3.Margin = new Thickness(0, 10, 0, 0);
					description1.FontSize = 14.5;
					description2.FontSize = 14.5;
					description3.FontSize = 14.5;
				}

				// change the color of the selected item
				listDesctriptionInfo.opacityVal = 0.9;
				// The selected row gets opacity 0.9 and every other row is capped at 0.5; rows
				// already below 0.5 keep their lower value.
				foreach (forSecurityAuditMainList aReport in MainList.ItemsSource)
				{
					if (aReport != listDesctriptionInfo)
					{
						if (aReport.opacityVal > 0.5)
							aReport.opacityVal = 0.5;
					}
				}

				// Once something is selected, swiping between the three pages is allowed and the
				// pager dots are shown.
				scrollView.IsEnabled = true;
				descriptionTitle1.IsVisible = false;
				alternateTitle1.IsVisible = true;
				mainPagerLayout.IsVisible = true;
			};

			// The list stays hidden until GetNVRInformation fills it and makes it visible.
			MainList.SelectedItem = null;
			MainList.IsVisible = false;
		}
		/// <summary>
		/// On leaving the page, an open device session is closed with a Logout request. A session
		/// string containing "sessionId" is the only sign of an open session, and it is cleared so
		/// the request is not repeated.
		/// </summary>
		protected override void OnDisappearing()
		{

			base.OnDisappearing();

			Console.WriteLine("SecurityAuditMainPage disappearing");
			if (AuditUtilities.MainDeviceSession != "" && AuditUtilities.MainDeviceSession.Contains("sessionId"))
			{
				DependencyService.Get<IStreamService>().HttpGet("https://" + SecurityAuditUtilities.NVRMainAddress +
					":" + App.provisioningHttpsPort + "/Logout",
					AuditUtilities.MainDeviceSession, "", "", "", 15000, false, "", "", false);
				AuditUtilities.MainDeviceSession = "";
			}
		}

		/// <summary>
		/// Set from the stored credentials in OnAppearing and printed in the PDF header.
		/// </summary>
		string user = "";

		/// <summary>
		/// Controls the one-time disclaimer and popup sizing. It is also why a failed Wi-Fi check
		/// goes straight to the wizard the first time but asks the user on later visits.
		/// </summary>
		bool firstTimeAppearing = true;
		/// <summary>
		/// Runs every time the page becomes visible, including when returning from the login page
		/// or the connection wizard, so each step checks whether it still needs to run.
		/// </summary>
		protected override async void OnAppearing()
		{
			base.OnAppearing();
			MainList.VerticalIndicator = ScrollBarVisibility.Always;

			user = "";
			string pass = "";
			string email = "";
			DatabaseHandler.PartnersPortalCredentialsHandler.GetUserCredentials(out user, out pass, out email);
			// All three stored values must be non-empty; otherwise the user either logs in or
			// leaves the page, and nothing else runs on this appearance.
			if(user == "" || pass == "" || email == "")
			{
				if (!await this.DisplayAlert("Missing Credentials", "Please log into the Partner Portal to continue", "Login", "Cancel"))
				{
					// CheckIfAlreadyTapped guards against running the navigation twice when the
					// page appears again quickly.
					if (CheckIfAlreadyTapped())
						return;
					await Navigation.PopAsync();

				}
				else
				{
					if (CheckIfAlreadyTapped())
						return;
					await Navigation.PushAsync(new PartnersPortalLoginPage(""));
				}
			}
			else
			{
				if (firstTimeAppearing)
				{
					// Declining the disclaimer leaves the page before any device access.
					if (!await this.DisplayAlert("Note", disclaimer, "OK", "Cancel"))
					{
						await Navigation.PopAsync();
						return;
					}
					else
					{
						if (DependencyService.Get<IDeviceInfoService>().IsTablet() &&
							DeviceUtility.DeviceFamily == DeviceFamily.Apple)
						{
							// Button and entry sizes are derived from the font size; for example,
							// a 20 pt font gives buttons 180 wide and an entry 360 wide and 60
							// high.
							var buttonwidth = PasswordCancelButton.FontSize * 9;
							PasswordOKButton.WidthRequest = buttonwidth;
							PasswordCancelButton.WidthRequest = buttonwidth;
							PasswordEntry.WidthRequest = buttonwidth * 2;
							PasswordEntry.HeightRequest = PasswordCancelButton.FontSize * 3;
							PasswordEntry.FontSize = PasswordCancelButton.FontSize * 2;
						}
						else
						{
							PasswordOKButton.HeightRequest = PasswordOKButton.FontSize * 1.3;
							PasswordCancelButton.HeightRequest = PasswordCancelButton.FontSize * 1.3;
						}
					}
				}

				// Skipped once data is loaded, so returning to this page does not re-run the
				// Wi-Fi, password or gathering steps.
				if (!ToolbarItems.Contains(emailButton))
				{
					if (!await ProvisioningUtilities.CheckWiFiConnectivity(activityIndicator, NVRModel))
					{
						if (!firstTimeAppearing)
						{
							if (await this.DisplayAlert("NVR Connection Required", "You are not connected to the NVR. You will be now redirected to the connection wizard", "OK", "Cancel"))
								await Navigation.PushAsync(new ConnectionWizardMainPage(true, NVRModel, UseWifiDongle));
							else
								await Navigation.PopAsync();
						}
						else
						{
							await Navigation.PushAsync(new ConnectionWizardMainPage(true, NVRModel, UseWifiDongle));
						}
					}
					else
					{
						// With no stored password the popup fades in from 0 to 1 over 500 ms and
						// waits for OK; otherwise the stored password is used at once for the data
						// check.
						if (App.provisioningPass == "")
						{
							PopupLayout.Opacity = 0;
							PopupLayout.IsVisible = true;
							PasswordEntry.Text = "";

							this.Animate(
								"animation",
								(d) => { PopupLayout.Opacity = d; },          //callback
								0,                                            //start
								1.0,                                          //end
								1,                                            //rate
								500,                                          //lenght
								Easing.Linear,                                //easing
								(a, b) =>
								{
								}, //finish
								() => { return false; });                     //canceled
						}
						else
						{
							App.provisioningUser = "admin";

							await ProvisioningUtilities.CheckNVRForData(GetNVRInformation, activityIndicator, true, this,
								PasswordLabel, PopupLayout, true, NVRModel, firstCheckNVRData);

							firstCheckNVRData = false;
						}
					}
				}

				// Only cleared on the path where credentials were present, so the disclaimer still
				// shows on the first appearance that gets past the login check.
				firstTimeAppearing = false;
			}
		}
	}
}
