/*
 * Looks up warranty data for a serial number, typed or scanned from a code, and then either
 * continues an RMA flow into troubleshooting or a description page, or files a support ticket. The
 * constructors pick the mode: a product_group of "true" or "false" gives a plain warranty check,
 * and any other value gives express mode, where a chooser switches between an RMA pane and a
 * ticket pane through DisableTicketLayout and DisableRMALayout. In express mode, logs can be
 * pulled from an NVR over a session cookie kept in NVRDeviceSession and saved to the file at
 * LogPath, which NextPage attaches to an email once a ticket exists. SetWarrantyOutput fills
 * productLine, forDescription and paramsForExpressRMA, and NextPage relies on them to choose the
 * next page. The static fields issueFromTroubleshooting and doNotOpenDescriptionPage carry state
 * to and from the troubleshooting pages. OnAppearing sizes controls and subscribes NextPage only
 * on the first appearance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Newtonsoft.Json;

using System.Net.Mail;

using System.IO;

using Acr.UserDialogs;
using System.Reflection;
using System.IO.Compression;

namespace PritaRo
{
    public partial class WarrantyCheckPage : CustomContentPage
    {
		/// <summary>
		/// Set to true on every appearance unless the previous page was a TroubleshootingStepsPage,
		/// and cleared by NextPage; while false, OnAppearing may jump straight to the description
		/// page.
		/// </summary>
		public static bool doNotOpenDescriptionPage = false;

		/// <summary>
		/// Symptom text set from outside this page; it goes into slot 0 of paramsForExpressRMA, the
		/// description text and the ticket description prefix. Being static, it outlives this page
		/// instance until NextPage clears it.
		/// </summary>
		public static string issueFromTroubleshooting = "";
        public static string issueCodeFromTroubleshooting = "";

        ToolbarItem homeButton;

        /// <summary>
        /// Product line string from the warranty response, filled only in express mode; NextPage
        /// matches substrings of it to decide the device group.
        /// </summary>
        string productLine = "";

        /// <summary>
        /// When true and the product matches the selected group, NextPage goes straight to the
        /// description page instead of troubleshooting.
        /// </summary>
        public bool fromTroubleshooting = false;

		string forDescription = "";

        string productDescription = "";

        /// <summary>
        /// Filled in from the shared NVR address; the log requests below read that address directly
        /// rather than this copy.
        /// </summary>
        string NVRAddress = SecurityAuditUtilities.NVRMainAddress;
        string NVRHttpPort = "80";

        /// <summary>
        /// Serial parsed from the NVR info page by GetLogs; it is shown in GatheredLogsFrom and
        /// used in the support email body.
        /// </summary>
        string NVRSerial = "";
        string WifiConnectionName = "";
        /// <summary>
        /// Session cookie value reused across GetLogs calls; only a value containing "sessionId" is
        /// stored, and OnDisappearing logs out and resets it to empty.
        /// </summary>
        string NVRDeviceSession = "";

        /// <summary>
        /// File path written by the stream service when logs are saved; an empty value means no
        /// logs are available to attach.
        /// </summary>
        string LogPath = "";

        /// <summary>
        /// Nine values handed to RMAExpressDescriptionPage: symptom, description, part number,
        /// status, expiry, serial, product line, symptom code and product group, in that order.
        /// </summary>
        string[] paramsForExpressRMA = null;

        /// <summary>
        /// Raw text of the NVR info page; the serial and, later, the software version are cut out
        /// of it between a key prefix and CRLF.
        /// </summary>
        string infoPage = "";

        /// <summary>
        /// Copy of the Init flag; true means express RMA/ticket mode, with credentials sent to the
        /// warranty service and the Next button enabled after a lookup.
        /// </summary>
        bool forRmaExpress = false;

        IProgressDialog activityIndicator;

        /// <summary>
        /// Passed to CheckNVRForData and cleared after the first call, so later calls know they are
        /// not the first check.
        /// </summary>
        bool firstCheckNVRData = true;

        public bool OnlyTicket = false;

        string product_group = "";

        /// <summary>
        /// True until the end of the first OnAppearing; it gates one-time sizing and the NextPage
        /// subscription, and while true the log button goes straight to the connection wizard
        /// without asking.
        /// </summary>
        bool firstTimeAppearing = true;

        /// <summary>
        /// Kept as fields so that both mode switches can dim the tile that is not selected to
        /// opacity 0.6.
        /// </summary>
        StackLayout EnableExpressRMALayout;
        StackLayout EnableExpressTicketLayout;
        CustomBoxView EnableExpressTicket;

        public WarrantyCheckPage()
        {
            Init(false);
        }

        /// <summary>
        /// Express constructor: product_group names the product family, or is empty to fall back to
        /// the selected product type.
        /// </summary>
        public WarrantyCheckPage(string product_group)
        {
            OnlyTicket = false;

            this.product_group = product_group;

            // These two placeholder values come from callers that only want a warranty check; the
            // dongle is assumed and express mode is off.
            if (product_group == "true" || product_group == "false")
            {
				UseWifiDongle = true;
				Init(false);
            }
            else
            {
                
                // Both the field and the parameter are replaced, so the dongle check and the
                // handlers below see the fallback family.
                if (product_group == "" && App.SelectedProductType.family != "")
                {
                    this.product_group = App.SelectedProductType.family;
                    product_group = App.SelectedProductType.family;
                }

				// A model whose lowercased name contains this series string uses the model name
				// plus " Series" as its group, which overrides the family fallback.
				if (App.SelectedProductType.model.ToLower().Contains("ridesafe xt"))
				{
					this.product_group = App.SelectedProductType.model + " Series";
					product_group = App.SelectedProductType.model + " Series";
				}

                // Init must follow this line because it reads product_group while building the
                // layout.
                UseWifiDongle = ProvisioningUtilities.UseWifiDongle(product_group);

                Init(true);

            }

            // Cancel clears the typed password and fades the popup from opacity 1 to 0 over 500
            // ms, hiding it only when the fade finishes; the repeat callback returns false, so the
            // animation runs once.
            PasswordCancelButton.Clicked += (sender, e) =>
            {
                PopupLayout.Opacity = 1;
                PasswordEntry.Text = "";

                this.Animate("animation", d => PopupLayout.Opacity = d, 1, 0, 1, 500, Easing.Linear, (a, b) =>
                {
                    PopupLayout.IsVisible = false;
                }, () => false);
            };

            // OK stores the typed password (null becomes empty) with the fixed user "admin", fades
            // the popup out, then asks CheckNVRForData to query the NVR, passing GetLogs as the
            // callback that downloads the logs.
            PasswordOKButton.Clicked += (sender, e) =>
            {
                firstCheckNVRData = false;
                PopupLayout.Opacity = 1;

                App.provisioningPass = PasswordEntry.Text == null ? "" : PasswordEntry.Text;
                App.provisioningUser = "admin";

                this.Animate("animation", d => PopupLayout.Opacity = d, 1, 0, 1, 500, Easing.Linear, async (a, b) =>
                {
                    activityIndicator.Title = "Gathering information from NVR...";
                    activityIndicator.Show();

                    App.provisioningUser = "admin";
                    App.provisioningPass = PasswordEntry.Text;

                    PopupLayout.IsVisible = false;

                    // The popup controls and the label are passed along so that CheckNVRForData
                    // can act on them, for example on a wrong password.
                    await ProvisioningUtilities.CheckNVRForData(GetLogs, activityIndicator, true, this, PasswordLabel, PopupLayout, true, product_group, firstCheckNVRData);
                    firstCheckNVRData = false;
                }, () =>
                {
                    activityIndicator.Hide();
                    return false;
                });
            };

            // Log button: with Wi-Fi to the NVR and a stored password, it queries the NVR
            // directly; without a password it fades the popup in; without a connection it sends
            // the user to the connection wizard.
            GetLogsButton.Clicked += async (sender, e) =>
            {
                bool wifiConnected = await ProvisioningUtilities.CheckWiFiConnectivity(activityIndicator, product_group);

                if (wifiConnected)
                {
                    // An empty stored password means the user has not entered one yet, so the
                    // popup is faded in from opacity 0 instead of calling the NVR.
                    if (App.provisioningPass == "")
                    {
                        PopupLayout.Opacity = 0;
                        PopupLayout.IsVisible = true;
                        PasswordEntry.Text = "";

                        this.Animate("animation", d => PopupLayout.Opacity = d, 0, 1, 1, 500, Easing.Linear, (a, b) => { }, () => false);
                    }
                    else
                    {
                        App.provisioningUser = "admin";

                        await ProvisioningUtilities.CheckNVRForData(GetLogs, activityIndicator, true, this, PasswordLabel, PopupLayout, true, product_group, firstCheckNVRData);
                        firstCheckNVRData = false;
                    }
                }
                else if (firstTimeAppearing)
                {
                    // On the first appearance, the wizard is pushed without asking.
                    await Navigation.PushAsync(new ConnectionWizardMainPage(true, product_group, UseWifiDongle));
                }
                else
                {
                    // Later, the user chooses between the wizard (OK) and leaving this page
                    // (Cancel pops it).
                    if (await DisplayAlert("NVR Connection Required", "You are not connected to the NVR. You will be now redirected to the connection wizard", "OK", "Cancel"))
                    {
                        await Navigation.PushAsync(new ConnectionWizardMainPage(true, product_group, UseWifiDongle));
                    }
                    else
                    {
                        await Navigation.PopAsync();
                    }
                }
            };
		}

		/// <summary>
		/// Constructor used when the caller states whether only the ticket path is allowed;
		/// onlyTicket must be exactly "true" to hide the RMA chooser, and any other value keeps
		/// both panes.
		/// </summary>
		public WarrantyCheckPage(string product_group, string onlyTicket)
		{
			// OnlyTicket has to be set before Init, because Init hides the chooser and sets the
			// title from it.
			if (onlyTicket == "true")
			{
				OnlyTicket = true;
			}
			else
			{
				OnlyTicket = false;
			}

			this.product_group = product_group;

			// Same placeholder handling as the other constructor: "true" or "false" means a plain
			// warranty check with the dongle.
			if (this.product_group == "true" || this.product_group == "false")
			{
				UseWifiDongle = true;
				Init(false);
			}
			else
			{

				if (product_group == "" && App.SelectedProductType.family != "")
				{
					this.product_group = App.SelectedProductType.family;
					product_group = App.SelectedProductType.family;
				}

                if (App.SelectedProductType.model.ToLower().Contains("ridesafe xt"))
                {
                    this.product_group = App.SelectedProductType.model + " Series";
                }

                // The dongle decision uses the parameter, which holds the family fallback but not
                // the model-based group set just above.
                UseWifiDongle = ProvisioningUtilities.UseWifiDongle(product_group);

				Init(true);

			}
		}
        
          

        /// <summary>
        /// Downloads NVR logs on a worker thread and saves them to a file. It reuses or obtains a
        /// session cookie over HTTPS, reads the info page for the serial, then fetches the log
        /// archive; httpPort is stored and used for the plain-HTTP archive URL.
        /// </summary>
        async Task GetLogs(string httpPort)
        {
            NVRHttpPort = httpPort;

            byte[] logs = null;

            string deviceHttpsPort = "";
            deviceHttpsPort = App.provisioningHttpsPort;

			string cookieVal = "";

			// All network calls run inside Task.Run, so every UI update here is sent back with
			// BeginInvokeOnMainThread.
			await Task.Run(() =>
			{

				// A session is requested only once per visit; OnDisappearing resets the field, so
				// the next visit logs in again.
				if (NVRDeviceSession == "")
				{
					cookieVal = HttpUtility.GetDeviceSession(SecurityAuditUtilities.NVRMainAddress, deviceHttpsPort, App.provisioningUser, App.provisioningPass, false);

					// A reply without "sessionId" is treated as a failed login and is not stored.
					if (cookieVal.Contains("sessionId"))
					{
						NVRDeviceSession = cookieVal;
					}

				}

                // With no session, the download cannot proceed, so the user is told to retry and
                // the method returns without touching LogPath.
                if (NVRDeviceSession == "" || NVRDeviceSession == null)
                {
                    Console.WriteLine("GetLogs : Did not get a sesison cookie");

                    Device.BeginInvokeOnMainThread(() => {
                        DisplayAlert("Error", "Cannot download logs from the NVR. Please retry.", "OK");
                    });

                    return;
                }
                else
                {
					Console.WriteLine("GetLogs: Got the sesison cookie");

					// A null reply leaves infoPage at its previous content, so the serial below
					// may come from an earlier read or be empty.
					object infoPageContent = DependencyService.Get<IStreamService>().HttpGet("https://" + SecurityAuditUtilities.NVRMainAddress + ":" + deviceHttpsPort + "/info", NVRDeviceSession, "", "", "", 15000, false, "", "text/html", false);

					if (infoPageContent != null)
                    {
                        infoPage = (String)infoPageContent;
                    }

                    int infoPageSerialPos = 0;
                    // Extracts the text after "system.details.serial: " up to the next CRLF; the
                    // position output is not used.
                    NVRSerial = TextUtilities.FindBetween(infoPage, "system.details.serial: ", "\r\n", out infoPageSerialPos);

                    try
                    {
                        // Recorders recognised by IsRMPRecorder expose logs on an HTTPS endpoint;
                        // the others serve an encrypted archive over plain HTTP on the NVR port,
                        // with the HTTPS port passed along separately.
                        if (DeviceUtility.IsRMPRecorder(product_group))
                        {
                            logs = (byte[])DependencyService.Get<IStreamService>().HttpGet("https://" + SecurityAuditUtilities.NVRMainAddress + ":" + deviceHttpsPort + "/device/logs", NVRDeviceSession, "", "", "", 100000, true, "", "text/html", false);
                        }
                        else
                        {
                            // The byte-array cast relies on the true flag asking the stream
                            // service for a binary result; a failure or a wrong type lands in the
                            // catch below.
                            logs = (byte[])DependencyService.Get<IStreamService>().HttpGet("http://" + SecurityAuditUtilities.NVRMainAddress + ":" + httpPort + "/scripts/logfiles.tar.gz.enc", NVRDeviceSession, "", "", deviceHttpsPort, 100000, true, "", "text/html", false);
                        }

                        Device.BeginInvokeOnMainThread(() =>
                        {
                            GatheredLogsFrom.Text = "Gathered logs from NVR: " + NVRSerial;
                        });

                        string fileName = "";
                        // Recorder logs are named with the UTC year, a two-digit month and a
                        // two-digit day plus the .mne extension; other logs keep the fixed archive
                        // name.
                        if (DeviceUtility.IsRMPRecorder(product_group))
                        {
                            DateTime todayDate = DateTime.Now.ToUniversalTime();
                            fileName = "failsafe_device_log_" + todayDate.Year + "-" + todayDate.ToString("MM") + "-" + todayDate.ToString("dd") + ".mne";
                        }
                        else
                        {
                            fileName = "logfiles.tar.gz.enc";
                        }

                        // The stream service creates the file and reports its path through
                        // LogPath, which NextPage later checks before attaching the logs.
                        Stream newStream = DependencyService.Get<IStreamService>().GetStream(fileName, out LogPath);
                        newStream.Write(logs, 0, logs.Length);
                        newStream.Close();

                    }
                    catch (Exception e)
                    {
                        // Any failure during download or writing is reported as the same retry
                        // message; LogPath keeps whatever value it had before.
                        Console.WriteLine("Exception during log gathering:" + e.Message);
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            DisplayAlert("Error", "Cannot download logs from the NVR. Please retry.", "OK");
                        });
                    }
                }


            }
			);
        }

        /// <summary>
        /// Queries the warranty web service for the serial in SerialNumberEntry and shows the
        /// result in Description. In express mode it also enables Next and builds the description
        /// text and paramsForExpressRMA that NextPage passes on; the sender argument is not used.
        /// </summary>
        async Task SetWarrantyOutput(object sender)
        {
            SerialNumberEntry.Unfocus();

            bool errorFound = false;
            string partNumber = "";
            string warrantyStatus = "";
            string warrantyExpire = "";
            bool serialNotFound = false;

            Description.IsVisible = false;

            UserDialogs.Instance.ShowLoading("Please wait...", null);

            await Task.Run(() =>
            {
                string warrantyUrl = "";
                string warrantyResponse = "";

                // Express mode sends the stored partner portal credentials as a JSON body with the
                // request, and also reads the product line from the reply.
                if (forRmaExpress)
                {
                    string username = "";
                    string password = "";
                    string email = "";

                    DatabaseHandler.PartnersPortalCredentialsHandler.GetUserCredentials(out username, out password, out email);

                    warrantyUrl = "https://webservices.vendor.example/api/v1/warranty/" + SerialNumberEntry.Text;

                    JsonClasses.Auth auth = new JsonClasses.Auth { username = username, password = password, email = email };
                    string authJson = JsonConvert.SerializeObject(new JsonClasses.AuthContainer { auth = auth });

                    try
                    {
                        // A network failure here leaves the response empty without setting
                        // errorFound; the parse below then throws and sets the flag.
                        object responseObject = DependencyService.Get<IStreamService>().HttpGet(warrantyUrl, "", "", "", authJson, 15000, false, "", "application/json", false);
                        if (responseObject != null)
                        {
                            warrantyResponse = (String)responseObject;
                        }
                    }
                    catch (Exception)
                    {
                        warrantyResponse = "";
                    }
                }
                else
                {
                    // The plain lookup sends no credentials and no content type.
                    warrantyUrl = "https://webservices.vendor.example/api/v1/warranty/" + SerialNumberEntry.Text;

                    try
                    {
                        object responseObject = DependencyService.Get<IStreamService>().HttpGet(warrantyUrl, "", "", "", "", 15000, false, "", "", false);
                        if (responseObject != null)
                        {
                            warrantyResponse = (String)responseObject;
                        }
                    }
                    catch (Exception)
                    {
                        errorFound = true;
                        warrantyResponse = "";
                    }
                }

                // An empty or malformed response makes the parse or the member access throw, which
                // is caught as an error, so every failed path ends with errorFound set.
                if (!errorFound)
                {
                    try
                    {
                        JsonClasses.WarrantyInfo warrantyInfo = JsonConvert.DeserializeObject<JsonClasses.WarrantyInfo>(warrantyResponse);

                        // The service marks an unknown serial in its status description rather
                        // than with an error, so that text is checked before the info block is
                        // read.
                        if (warrantyInfo.status.description.Contains("not found"))
                        {
                            serialNotFound = true;
                        }
                        else
                        {
                            productDescription = warrantyInfo.info.productDesc;
                            partNumber = warrantyInfo.info.product;
                            warrantyStatus = warrantyInfo.info.warrantyStatus;
                            warrantyExpire = warrantyInfo.info.warrantyExpire.ToString();

                            if (forRmaExpress)
                            {
                                productLine = warrantyInfo.info.productLine;
                            }
                        }
                    }
                    catch (Exception)
                    {
                        errorFound = true;
                    }
                }
            });

            UserDialogs.Instance.HideLoading();

            // Errors are shown as an Internet connection alert; the placeholder groups "true",
            // "false" and "none" are passed as an empty group.
            if (errorFound)
            {
                string alertProductGroup = product_group;
                if (product_group == "true" || product_group == "false" || product_group == "none")
                {
                    alertProductGroup = "";
                }

                await AlertsClass.AlertInternetConnection(this, alertProductGroup, "");
                return;
            }

            if (serialNotFound)
            {
                await DisplayAlert("Error", "Serial number not found", "OK");
                return;
            }

            // A reply without a product description is treated as an unknown product even when the
            // status did not say "not found".
            if (productDescription == null || productDescription == "")
            {
                await DisplayAlert("Error", "Product not found", "OK");
                return;
            }

            // Missing fields are replaced through ReturnNAifNullOrEmpty before being shown and
            // stored.
            partNumber = VerifyDataUtility.ReturnNAifNullOrEmpty(partNumber);
            warrantyStatus = VerifyDataUtility.ReturnNAifNullOrEmpty(warrantyStatus);
            warrantyExpire = VerifyDataUtility.ReturnNAifNullOrEmpty(warrantyExpire);

            Description.Text = "PRODUCT DESCRIPTION:\n" + productDescription + "\n\nPART NUMBER:\n" + partNumber + "\n\nWARRANTY STATUS:\n" + warrantyStatus + "\n\nWARRANTY EXPIRE:\n" + warrantyExpire;
            Description.IsVisible = true;

            if (forRmaExpress)
            {
                NextButton.Opacity = 1;
                NextButton.IsEnabled = true;

                // forDescription is the text shown on the description page: the serial, the
                // warranty block built above and the current symptom.
                forDescription = "SERIAL NUMBER:\n" + SerialNumberEntry.Text + "\n\n" + Description.Text + "\n\nSYMPTOM:\n" + issueFromTroubleshooting;

                // Index 0 (symptom) is later updated by OnAppearing and index 8 (group) by
                // NextPage when the user accepts a different product.
                paramsForExpressRMA = new string[] { issueFromTroubleshooting, productDescription, partNumber, warrantyStatus, warrantyExpire, SerialNumberEntry.Text, productLine, issueCodeFromTroubleshooting, product_group };
            }
        }

        /// <summary>
        /// Switches the express pane to ticket mode: it clears the ticket fields, resets the
        /// priority placeholder, turns Next into an enabled "Submit" button and dims the RMA tile.
        /// It does nothing when the RMA pane is already hidden.
        /// </summary>
        void DisableRMALayout()
        {
            if (RMALayout.IsVisible)
            {
                RMALayout.IsVisible = false;
                NextButton.IsEnabled = true;
                NextButton.Opacity = 1;

                TicketDescriptionEditor.Text = "";
                TicketTitleEntry.Text = "";
                TicketReferenceEntry.Text = "";
                PrioritySelector.Text = "Select Priority";

                // NextPage branches on RMALayout visibility, so hiding it here is what makes Next
                // submit a ticket.
                NextButton.Text = "Submit";
                NextButton.IsEnabled = true;
                TicketLayout.IsVisible = true;

                Description.IsVisible = false;

                if (EnableExpressTicketLayout != null)
                {
                    EnableExpressTicketLayout.Opacity = 1;
                }

                // The tiles may not exist yet when this runs during Init, hence the null checks.
                if (EnableExpressRMALayout != null)
                {
                    EnableExpressRMALayout.Opacity = 0.6;
                }
            }
        }

        /// <summary>
        /// Switches to RMA mode: it clears the serial, shows the RMA pane and disables Next,
        /// labelled "Next", until a warranty lookup succeeds in express mode. It does nothing when
        /// the ticket pane is already hidden.
        /// </summary>
        void DisableTicketLayout()
        {
            if (TicketLayout.IsVisible)
            {
                TicketLayout.IsVisible = false;
                // Clearing the serial forces a fresh lookup, so paramsForExpressRMA matches what
                // the user sees.
                SerialNumberEntry.Text = "";
                RMALayout.IsVisible = true;

                NextButton.Text = "Next";
                NextButton.IsEnabled = false;

                if (EnableExpressTicketLayout != null)
                {
                    EnableExpressTicketLayout.Opacity = 0.6;
                }

                if (EnableExpressRMALayout != null)
                {
                    EnableExpressRMALayout.Opacity = 1;
                }
            }
        }

        /// <summary>
        /// Builds the page for either mode. InitializeComponent must run first because every XAML
        /// control used here and in the constructors' handlers is created by it; the chooser tiles
        /// and the warranty and scan button handlers are then attached once.
        /// </summary>
        void Init(bool forRMAExpress)
        {
			InitializeComponent();

			// On Apple tablets the password entry from XAML is removed and a new centred entry is
			// inserted at index 1 of NotesLayout inside a filling ContentView; the PasswordEntry
			// field then points at the new control, which the password handlers read.
			if (DependencyService.Get<IDeviceInfoService>().IsTablet() && DeviceUtility.DeviceFamily == DeviceFamily.Apple)
			{
				PasswordButtonsLayout.Spacing = 30;
				NotesLayout.Padding = new Thickness(10, 20, 10, 20);
				NotesLayout.Children.Remove(PasswordEntry);

				ContentView temp = new ContentView();
				temp.HorizontalOptions = LayoutOptions.FillAndExpand;
				temp.VerticalOptions = LayoutOptions.FillAndExpand;

				PasswordEntry = new CustomEntry { IsPassword = true, Text = "Insert NVR Password", HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };

				temp.Content = PasswordEntry;

				NotesLayout.Children.Insert(1, temp);

				PasswordButtonsLayout.HorizontalOptions = LayoutOptions.Center;
				PasswordButtonsLayout.VerticalOptions = LayoutOptions.Center;
				PasswordLabel.HorizontalOptions = LayoutOptions.Fill;
				PasswordLabel.VerticalOptions = LayoutOptions.Start;

				PasswordOKButton.HorizontalOptions = LayoutOptions.End;
				PasswordOKButton.VerticalOptions = LayoutOptions.End;

				PasswordCancelButton.HorizontalOptions = LayoutOptions.Start;
				PasswordCancelButton.VerticalOptions = LayoutOptions.End;
			}

            // The page starts in RMA mode whenever the ticket pane is visible at this point.
            DisableTicketLayout();

            if (forRMAExpress)
            {
                PrioritySelector.TextColor = Color.Black;
                PrioritySelector.SetCustomPopup(PriorityPopup);
                PrioritySelector.SetPopupTitle("Select Priority");
                PrioritySelector.Text = "Select Priority";

                // These three labels map to ticket priorities 1, 2 and 3 in NextPage; the
                // placeholder text "Select Priority" counts as no choice.
                PrioritySelector.SetPopupListSource(new string [] { "Critical Impact", "Major Impact", "Minor Impact"});

                // Log gathering is offered only for groups whose name contains one of these
                // substrings; the first test is case-sensitive, but it only looks for digits.
                if (!product_group.Contains("8000") && !product_group.ToLower().Contains("ridesafe") && !product_group.ToLower().Contains("9000") && !product_group.ToLower().Contains("x-series") && !product_group.ToLower().Contains("el series"))
                {
                    GetLogsButton.IsVisible = false;
                    WifiConnectionLabel.IsVisible = false;
                    GatheredLogsFrom.IsVisible = false;
                }
           
            }
            else
            {
                // The plain warranty check has no chooser and no ticket pane.
                ChooseLayout.IsVisible = false;
                TicketLayout.IsVisible = false;
                SeparatorLine.IsVisible = false;
            }


            if (DeviceUtility.DeviceFamily == DeviceFamily.Android)
            {
                BottomLayoutParent.BackgroundColor = Color.Black;
            }

			// forRmaExpress is set only here, after the layout setup, and SetWarrantyOutput and
			// OnAppearing read it later.
			forRmaExpress = forRMAExpress;

			if (forRMAExpress)
            {
                Title = "Express RMA/Ticket";
                if (OnlyTicket)
                {
					Title = "Express Ticket";
					TicketTitle.IsVisible = false;
                }
                BottomLayoutParent.IsVisible = true;
            }
            else
            {
                RMATitle.IsVisible = false;
            }

			// Scanning is offered only for these exact group strings, including the placeholders
			// "true" and "none"; the empty group and "false" hide the button.
			if (product_group != "EL Series"
				&& product_group != "X-Series"
				&& product_group != "X12 Series"
				&& product_group != "8000 Series"
				&& product_group != "RideSafe GT Series"
				&& product_group != "RideSafe MT Series"
				&& product_group != "RideSafe XT Series"
				&& product_group != "9000 Series"
				&& product_group != "6000 Series"
				&& product_group != "All IP Cameras"
				&& product_group != "true"
				&& product_group != "none")
			{
				ScanCodeButton.IsVisible = false;
			}

            //RMA EXPRESS

            Grid RMAGrid = new Grid { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand };

			// Each tile is a bordered box with a centred label in the same grid cell, so the label
			// sits on top of the box. The selected tile has a width-4 border in the darker colour,
			// and the other tile has a width-2 border in the lighter one.
			CustomBoxView EnableExpressRMA = new CustomBoxView { CurrentBoxColor = Color.White };
			EnableExpressRMA.Color = Color.White;
			EnableExpressRMA.BoxBorderColor = Color.FromRgb(0, 71, 222);
			EnableExpressRMA.BorderRadius = 0;
			EnableExpressRMA.BorderWidth = 4;

			EnableExpressRMALayout = new StackLayout { Padding = new Thickness(10), HorizontalOptions = LayoutOptions.CenterAndExpand, VerticalOptions = LayoutOptions.CenterAndExpand };

			CustomLabel RMAClick = new CustomLabel { CenterGravity = true, TextColor = Color.Black, Text = "Express RMA", MaxLines = 5, HorizontalOptions = LayoutOptions.CenterAndExpand, VerticalOptions = LayoutOptions.CenterAndExpand, FontAttributes = FontAttributes.Bold};
            RMAClick.FontSize = RMAClick.FontSize * 0.70;

            

			// The tap is attached to both the label and its layout so that either one selects RMA
			// mode.
			TapGestureRecognizer RMATap = new TapGestureRecognizer();
            RMATap.Tapped += (sender, e) =>
            {
                EnableExpressRMA.BoxBorderColor = Color.FromRgb(0, 71, 222);
                EnableExpressRMA.BorderWidth = 4;

				// The ticket tile field is assigned further down; the handler reads it only at tap
				// time, after Init has finished.
				EnableExpressTicket.BoxBorderColor = Color.FromRgb(64, 122, 155);
				EnableExpressTicket.BorderWidth = 2;

                DisableTicketLayout();
            };

            RMAClick.GestureRecognizers.Add(RMATap);
            EnableExpressRMALayout.GestureRecognizers.Add(RMATap);

            EnableExpressRMALayout.Children.Add(RMAClick);

            RMAGrid.Children.Add(EnableExpressRMA, 0, 0);
            RMAGrid.Children.Add(EnableExpressRMALayout, 0, 0);

			//TICKET EXPRESS

			Grid TicketGrid = new Grid { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand };

			// Kept in a field because the RMA tap handler above must restyle it.
			EnableExpressTicket = new CustomBoxView { CurrentBoxColor = Color.White };
			EnableExpressTicket.Color = Color.White;
			EnableExpressTicket.BoxBorderColor = Color.FromRgb(64, 122, 155);
			EnableExpressTicket.BorderRadius = 0;
			EnableExpressTicket.BorderWidth = 2;

            // Starts at opacity 0.6 because RMA mode is the default selection.
            EnableExpressTicketLayout = new StackLayout { Padding = new Thickness(10), HorizontalOptions = LayoutOptions.CenterAndExpand, VerticalOptions = LayoutOptions.CenterAndExpand, Opacity = 0.6 };

			CustomLabel TicketClick = new CustomLabel { CenterGravity = true, TextColor = Color.Black, Text = "Express Ticket", MaxLines = 5, HorizontalOptions = LayoutOptions.CenterAndExpand, VerticalOptions = LayoutOptions.CenterAndExpand, FontAttributes = FontAttributes.Bold };
            TicketClick.FontSize = TicketClick.FontSize * 0.70;

			TapGestureRecognizer TicketTap = new TapGestureRecognizer();
			// Mirror of the RMA tap: it restyles the borders and switches to ticket mode.
			TicketTap.Tapped += (sender, e) =>
			{
				EnableExpressRMA.BoxBorderColor = Color.FromRgb(64, 122, 155);
				EnableExpressRMA.BorderWidth = 2;

				EnableExpressTicket.BoxBorderColor = Color.FromRgb(0, 71, 222);
				EnableExpressTicket.BorderWidth = 4;

				DisableRMALayout();
			};

			TicketClick.GestureRecognizers.Add(TicketTap);
			EnableExpressTicketLayout.GestureRecognizers.Add(TicketTap);

			EnableExpressTicketLayout.Children.Add(TicketClick);

			TicketGrid.Children.Add(EnableExpressTicket, 0, 0);
			TicketGrid.Children.Add(EnableExpressTicketLayout, 0, 0);

            ChooseLayout.Children.Add(RMAGrid);
            ChooseLayout.Children.Add(TicketGrid);

            // Ticket-only pages hide the chooser; OnAppearing then switches the pane to ticket
            // mode on first appearance.
            if (OnlyTicket)
            {
                ChooseLayout.IsVisible = false;
                SeparatorLine.IsVisible = false;
            }

			// Next is disabled and the old result hidden before each lookup, so a failed lookup
			// cannot leave stale data ready to submit.
			GetWarrantyButton.Clicked += async (sender, e) =>
            {
				NextButton.IsEnabled = false;
				Description.IsVisible = false;
				// An empty serial gets an alert whose wording depends on whether scanning is
				// offered.
				if (SerialNumberEntry.Text == "")
                {
					if (ScanCodeButton.IsVisible)
					{
						await DisplayAlert("Error", "Please scan QR code or enter a correct serial number", "OK");
					}
					else
					{
						await DisplayAlert("Error", "Please enter a correct serial number", "OK");
					}
                    
                }
                else
                {
                    await SetWarrantyOutput(sender);
                }
			};

			// Asks for camera permission, scans a code into the serial field and looks it up; a
			// cancelled or failed scan gives an empty result and stops before the lookup.
			ScanCodeButton.Clicked += async (sender, e) =>
			{
                bool requestPermission = await RequestPermissionClass.RequestPermission(new PermissionType[] { PermissionType.camera }, this);

                if (!requestPermission)
                {
                    return;
                }

                Description.IsVisible = false;
                string result = "";
				try
				{
					result = await DependencyService.Get<IQRCodeScanService>().ScanAsync();
				}
				catch (Exception e1)
				{
					result = "";
				}
				SerialNumberEntry.Text = result;

                if (result == "")
                {
                    return;
                }

                await SetWarrantyOutput(sender);
			};
		}

        /// <summary>
        /// Leaving the page logs out of the NVR session on the UI thread with a 15-second timeout
        /// and clears the cookie, so the next GetLogs call logs in again.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            
            Console.WriteLine("WarrantyCheckPage disappearing");

            if (NVRDeviceSession != "")
            {
                DependencyService.Get<IStreamService>().HttpGet("https://" + SecurityAuditUtilities.NVRMainAddress + ":" + App.provisioningHttpsPort + "/Logout", NVRDeviceSession, "", "", "", 15000, false, "", "", false);
                NVRDeviceSession = "";
            }
        }

        /// <summary>
        /// Runs on every appearance. It recreates the hidden progress dialog, may jump straight to
        /// the description page when coming back from troubleshooting, does one-time sizing on the
        /// first visit, refreshes the Wi-Fi label and, in express mode, makes sure partner portal
        /// credentials exist.
        /// </summary>
        protected override async void OnAppearing()
        {
            // The false argument creates the dialog hidden; handlers call Show and Hide on it
            // later.
            activityIndicator = UserDialogs.Instance.Loading("Please wait...", null, null, false, null);

            // Only a return from the troubleshooting steps allows the automatic jump to the
            // description page below.
            doNotOpenDescriptionPage = true;
            if (lastPage is TroubleshootingStepsPage)
            {
                doNotOpenDescriptionPage = false;
            }

            base.OnAppearing();

            // Entries are matched to the label's rendered width; the priority layout is 5 units
            // narrower.
            SerialNumberEntry.WidthRequest = SerialNumberLabel.Width;
            TicketTitleEntry.WidthRequest = SerialNumberLabel.Width;
            TicketReferenceEntry.WidthRequest = SerialNumberLabel.Width;
            TicketEditorLayout.WidthRequest = SerialNumberLabel.Width;
            PriorityLayout.WidthRequest = (SerialNumberLabel.Width - 5);

			string email = "";
			string username = "";
			string password = "";

			// A symptom chosen in troubleshooting after a successful lookup is written into slot 0
			// and the description text, and the description page is opened without going through
			// Next.
			if (!doNotOpenDescriptionPage && issueFromTroubleshooting != "" && paramsForExpressRMA != null)
			{
                paramsForExpressRMA[0] = issueFromTroubleshooting;
                forDescription = "SERIAL NUMBER:\n" + SerialNumberEntry.Text + "\n\n" + Description.Text + "\n\nSYMPTOM:\n" + issueFromTroubleshooting;

                if (CheckIfAlreadyTapped())
                {
                    return;
                }
                
				await Navigation.PushAsync(new RMAExpressDescriptionPage(forDescription, paramsForExpressRMA));
				return;
			}

            // Sizes below come from rendered widths and font sizes, so they are set once the page
            // has appeared. Doing it only the first time stops the doubling factors from
            // compounding and NextPage from being subscribed more than once.
            if (firstTimeAppearing)
            {
                if (DependencyService.Get<IDeviceInfoService>().IsTablet() && DeviceUtility.DeviceFamily == DeviceFamily.Apple)
				{
					// Tablet password controls scale from the Cancel font size: with size 14, the
					// buttons are 126 wide, the entry 252 wide and 42 high, with font size 28.
					PasswordOKButton.WidthRequest = PasswordCancelButton.FontSize * 9;
					PasswordCancelButton.WidthRequest = PasswordOKButton.WidthRequest;
					PasswordEntry.WidthRequest = PasswordOKButton.WidthRequest * 2;
					PasswordEntry.HeightRequest = PasswordCancelButton.FontSize * 3;
					PasswordEntry.FontSize = PasswordCancelButton.FontSize * 2;
				}
				else
				{
					// On other devices the buttons are 1.3 times the font size high, for example
					// 18.2 for size 14.
					PasswordOKButton.HeightRequest = PasswordOKButton.FontSize * 1.3;
					PasswordCancelButton.HeightRequest = PasswordCancelButton.FontSize * 1.3;
				}

				NextButton.IsEnabled = false;

                // Both action buttons get the wider of the two widths, and 20% more on tablets:
                // widths 100 and 120 give 120, then 144 on a tablet.
                double selectBtnWidth = GetWarrantyButton.Width;
				if (ScanCodeButton.IsVisible)
				{
					selectBtnWidth = Math.Max(GetWarrantyButton.Width, ScanCodeButton.Width);
				}
			    else
				{
					SerialNumberLabel.Text = "Please enter product serial number";
				}

				if (DependencyService.Get<IDeviceInfoService>().IsTablet())
				{
					selectBtnWidth = selectBtnWidth * 1.2;
				}

				TicketEditorLayout.HeightRequest = SerialNumberEntry.Height * 4;

				ScanCodeButton.WidthRequest = selectBtnWidth;
				GetWarrantyButton.WidthRequest = selectBtnWidth;

				double nextBtnWidth = NextButton.Width;

				// Next gets twice its first rendered width, and the log button below three times
				// that same width: 80 gives 160 and 240.
				NextButton.WidthRequest = nextBtnWidth * 2;

				if (DeviceUtility.DeviceFamily != DeviceFamily.Android)
				{
					NextButton.HeightRequest = SerialNumberEntry.Height;
				}

				// Subscribed only here, inside the first-appearance block, so one tap runs
				// NextPage once.
				NextButton.Clicked += NextPage;

				double spaceLabelHeight = SpaceLabel.Height;
				// Shrinks the spacer to 40% of its rendered height.
				SpaceLabel.HeightRequest = spaceLabelHeight * 0.4;

                if (OnlyTicket)
                {
                    DisableRMALayout();
                }

                if (DeviceUtility.DeviceFamily == DeviceFamily.Apple)
                {
                    WifiConnectionLabel.FontSize = WifiConnectionLabel.FontSize * 0.7;
                    GatheredLogsFrom.FontSize = GatheredLogsFrom.FontSize * 0.7;

                    GetLogsButton.HeightRequest = SerialNumberEntry.Height;
                }

				GetLogsButton.WidthRequest = nextBtnWidth * 3;

                if (DependencyService.Get<IDeviceInfoService>().IsIphoneX())
                {
                    BottomLayoutParent.Padding = new Thickness(0, 0, 0, 20);
                }

            }


            // The Wi-Fi name is read on every appearance, so the label reflects a connection made
            // in the wizard.
            WifiConnectionName = await DependencyService.Get<IWifiSettingsService>().GetCurrentWifiName();

            if (string.IsNullOrEmpty(WifiConnectionName))
            {
                WifiConnectionLabel.Text = "Not connected to Wi-Fi";
            }
            else
            {
                WifiConnectionLabel.Text = "Connected to Wi-Fi: " + WifiConnectionName;
            }


            // Cleared after the first pass, so later log-button taps without a connection ask
            // before redirecting.
            firstTimeAppearing = false;

            // Express mode needs all three stored credentials for the warranty and ticket calls;
            // if any is empty, the user either logs in or leaves the page.
            if (forRmaExpress)
            {
                DatabaseHandler.PartnersPortalCredentialsHandler.GetUserCredentials(out username, out password, out email);

                if (username == "" || password == "" || email == "")
                {
                    bool login = await DisplayAlert("Missing Credentials", "Please log into the Partner Portal to continue", "Login", "Cancel");

                    if (!login)
                    {
                        if (CheckIfAlreadyTapped())
                        {
                            return;
                        }

                        await Navigation.PopAsync();
                        return;
                    }

                    if (CheckIfAlreadyTapped())
                    {
                        return;
                    }

                    // After login returns to this page, OnAppearing runs again and checks the
                    // credentials once more.
                    await Navigation.PushAsync(new PartnersPortalLoginPage(""));
                }
            }

		}

        /// <summary>
        /// Handler for Next. It first needs Internet access, then either submits a ticket (when the
        /// RMA pane is hidden) or, in RMA mode, compares the looked-up product with the selected
        /// group and navigates to troubleshooting or the RMA description page.
        /// </summary>
        async void NextPage(object sender, EventArgs e)
        {
            activityIndicator.Title = "Checking Internet connection...";
            activityIndicator.Show();
            // The indicator only covers the connection check; without Internet the user is sent to
            // the connection wizard in non-NVR mode.
            bool internet = await DependencyService.Get<IWifiSettingsService>().CheckInternetConnectionAsync();
            activityIndicator.Hide();

            if (!internet)
            {
                await DisplayAlert(AppResources.SwitchConnection, AppResources.SwitchConnectionMessageTicket, AppResources.AlertOK);
                await Navigation.PushAsync(new ConnectionWizardMainPage(false, product_group, UseWifiDongle));
                return;
            }

			// A hidden RMA pane means ticket mode; this branch always returns at its end.
			if (!RMALayout.IsVisible)
			{
				// The priority counts as missing while the selector still shows its placeholder.
				if (TicketTitleEntry.Text == "" || TicketDescriptionEditor.Text == "" || PrioritySelector.Text == "Select Priority")
				{
					await DisplayAlert("Missing Information", "Ticket Title, Description and Priority are mandatory fields", "OK");
				}
				else
				{
					string response = "";

					string email = "";
					string username = "";
					string password = "";

					DatabaseHandler.PartnersPortalCredentialsHandler.GetUserCredentials(out username, out password, out email);

					// Critical is the default value 1; Major maps to 2 and Minor to 3.
					int priorityValue = 1;

					if (PrioritySelector.Text == "Major Impact")
					{
						priorityValue = 2;
					}
					else if (PrioritySelector.Text == "Minor Impact")
					{
						priorityValue = 3;
					}

					// A new, visible dialog replaces the one from OnAppearing, so later Show and
					// Hide calls act on this one.
					activityIndicator = UserDialogs.Instance.Loading("Please wait...", null, null, true, null);

					string addPartnerTicket = TicketDescriptionEditor.Text;

					// The group and symptom are prefixed to the description. Group "G", symptom
					// "S" and text "T" give "G - S - T"; without a symptom, "G - T"; group "none"
					// or empty leaves "T".
					if (product_group != "none" && product_group != "")
					{
						
						if (issueFromTroubleshooting != null && issueFromTroubleshooting != "")
						{
                            addPartnerTicket = product_group + " - " + issueFromTroubleshooting + " - " + addPartnerTicket;
						}
						else
						{
							addPartnerTicket = product_group + " - " + addPartnerTicket;
						}
					}

					// The credentials travel inside the ticket JSON, which is sent as the body of
					// the request below.
					JsonClasses.TicketContainer tickForJson = new JsonClasses.TicketContainer();
					tickForJson.auth = new JsonClasses.Auth { email = email, username = username, password = password };
					tickForJson.ticket = new JsonClasses.Ticket();
					tickForJson.ticket.title = TicketTitleEntry.Text;
					tickForJson.ticket.description = addPartnerTicket;
					tickForJson.ticket.priority = priorityValue;
					tickForJson.ticket.source = "GURU";
					tickForJson.ticket.referenceNum = TicketReferenceEntry.Text;

					string jsonString = JsonConvert.SerializeObject(tickForJson);

					JsonClasses.TicketResponse responseMessage = null;
					bool resultCreateTicket = false;

                    // When log gathering is offered but no file exists, the user may cancel; the
                    // dialog is hidden while the question is shown.
                    if (GatheredLogsFrom.Text == "No logs gathered" || LogPath == "")
                    {
                        if (GetLogsButton.IsVisible)
                        {
                            activityIndicator.Hide();
                            bool continueTicket = await DisplayAlert("Missing logs", "No NVR logs gathered. Do you want to continue?", "OK", "Cancel");
                            if (!continueTicket)
                            {
                                return;
                            }
							activityIndicator.Show();
						}
                    }

					// Submission and parsing run off the UI thread; resultCreateTicket is true
					// only after a non-null reply that parses.
					await Task.Run(() =>
					{
						try
						{
							object responseJson = DependencyService.Get<IStreamService>().HttpGet("https://webservices.vendor.example/api/v1/ticket", "", "", "", jsonString, 15000, false, "", "application/json", false);

							if (responseJson != null)
							{
								response = (String)responseJson;
								resultCreateTicket = true;
							}
						}
						catch (Exception e1)
						{
							resultCreateTicket = false;
						}

                        // A missing or unparseable reply still yields an empty response object, so
                        // the checks after Task.Run never see a null responseMessage.
                        if (response != null && response != "")
                        {
                            try
                            {
                                responseMessage = JsonConvert.DeserializeObject<JsonClasses.TicketResponse>(response);
                            }
                            catch (Exception e1)
                            {
                                responseMessage = new JsonClasses.TicketResponse();
                                resultCreateTicket = false;
                            }
                        }
                        else
                        {
                            responseMessage = new JsonClasses.TicketResponse();
                            resultCreateTicket = false;
                        }

                        // Null fields become empty strings so the comparisons below need no null
                        // checks.
                        if (responseMessage.message == null)
						{
							responseMessage.message = "";
						}

						if (responseMessage.ticketNumber == null)
						{
							responseMessage.ticketNumber = "";
						}

					});


					activityIndicator.Hide();

					// Order matters: a failure or an empty reply shows the generic alert, then a
					// server message is shown as an error, and only a ticket number with no
					// message counts as success.
					if (!resultCreateTicket || (responseMessage.message == "" && responseMessage.ticketNumber == ""))
					{
						await DisplayAlert("Error - Ticket not submitted", "Please check your Internet connection and if necessary call ZensaLix Tech Support", "OK");
					}
					else if (responseMessage.message != "")
					{
						await DisplayAlert("Error - Ticket not submitted", responseMessage.message, "OK");
					}
					else if (responseMessage.ticketNumber != "")
					{
						await DisplayAlert("Success", "Created ticket #: " + responseMessage.ticketNumber, "OK");

						// The new ticket number is copied to the clipboard through the platform
						// service.
						DependencyService.Get<IAppleService>().SetClipboard(responseMessage.ticketNumber);

						// The email body holds the NVR serial and the software version cut from
						// infoPage; both are empty if logs were never gathered.
						await Task.Run(() =>
						{
							string textForBody = "Serial Number: " + NVRSerial;


							int infoPageSoftwarePos = 0;

							string NVRSoftware = TextUtilities.FindBetween(infoPage, "system.details.version: ", "\r\n", out infoPageSoftwarePos);

							textForBody += "\nUnit Software: " + NVRSoftware;
							textForBody += "\n";


							Device.BeginInvokeOnMainThread(() =>
							{
								// Logs are emailed only when their controls are shown and a log
								// file was saved; the subject is the ticket number plus " - NVR
								// Logs".
								if (GatheredLogsFrom.IsVisible)
								{
									if (GatheredLogsFrom.Text != "No logs gathered" && LogPath != "")
									{
										string address = "techsupport@vendor.example";
										string ticketSubject = responseMessage.ticketNumber + " - NVR Logs";

										// On Android, the stream service opens the email with the
										// log file and returns an object that is stored with a
										// plain-text type in the App fields.
										if (DeviceUtility.DeviceFamily == DeviceFamily.Android)
										{
											if (LogPath!="")
                                            {
												object emailOpenResponse = DependencyService.Get<IStreamService>().OpenEmail(LogPath, address, ticketSubject, "");
                                                if (emailOpenResponse != null)
												{
													App.targetUri = emailOpenResponse;
													App.targetType = "plain/text";
												}
                                            }

										}
										else
										{


											try
											{
												// Elsewhere, the messaging plugin builds an email
												// with the log file attached as gzip; a device that
												// cannot send email skips it, and errors are
												// ignored.
												var emailTask = Plugin.Messaging.CrossMessaging.Current.EmailMessenger;

												if (emailTask.CanSendEmail)
												{
													Plugin.Messaging.IEmailMessage emailAttach = new Plugin.Messaging.EmailMessageBuilder()
														.To(address)
														.Subject(ticketSubject)
														.Body(textForBody)
														.WithAttachment(LogPath, "application/x-gzip")
														.Build();


													emailTask.SendEmail(emailAttach);
												}
											}
											catch (Exception e1)
											{

											}

										}
									}
								}

							});


						});


						// The page is closed only after a successful ticket; failures leave the
						// form filled for another try.
						await Navigation.PopAsync();
					}
				}

				return;

			}

            // RMA mode needs a serial; Next is enabled only after a lookup in express mode.
            if (SerialNumberEntry.Text == "")
			{
				await DisplayAlert("Missing Information", "The device serial numnber is a mandatory field", "OK");
				return;
			}

            // Cleared so that returning to this page from the pages pushed below does not jump to
            // the description page again.
            doNotOpenDescriptionPage = false;

            string deviceGroup = "";
            string hasProvisioning = "no";

            // Maps the looked-up product line to a device group and whether it supports
            // provisioning. The first match wins, so "x-series ip" is tested before "x-series",
            // which it contains; a line containing "6000" or "4000" gets its group but keeps "no";
            // an unmatched line leaves the group empty.
            if (productLine.ToLower().Contains("x-series ip"))
            {
                deviceGroup = "X-Series IPX";
                hasProvisioning = "yes";
            }
			else if (productLine.ToLower().Contains("x-series"))
			{
				deviceGroup = "X-Series";
				hasProvisioning = "yes";
			}
            else if (productLine.ToLower().Contains("el series"))
            {
                deviceGroup = "EL Series";
                hasProvisioning = "yes";
			}
			else if (productLine.Contains("9000"))
            {
				deviceGroup = "9000 Series";
				hasProvisioning = "yes";
			}
			else if (productLine.Contains("8000"))
            {
                deviceGroup = "8000 Series";
                hasProvisioning = "yes";

            }
			else if (productLine.Contains("6000"))
            {
				deviceGroup = "6000 Series";

			}
			else if (productLine.Contains("4000"))
            {
				deviceGroup = "4000 Series";

			}

			else if (productLine.ToLower().Contains("xt"))
			{
				deviceGroup = "RideSafe XT Series";
				hasProvisioning = "yes";

			}
			else if (productLine.ToLower().Contains("ridesafe"))
            {
				deviceGroup = "RideSafe GT Series";
				hasProvisioning = "yes";
            }
			else if (productLine.ToLower().Contains("mtxx"))
			{
				deviceGroup = "RideSafe MT Series";
				hasProvisioning = "yes";
			}

            string compareText = "";

            MainXMLHandler.Product troubleshootingForDevice = null;

            try //Check if product chosen in Express RMA has at least one troubleshooting group
            {
                // The catch covers a missing troubleshooting handler or product list; a null
                // result means no troubleshooting is offered for the group.
                troubleshootingForDevice = App.troubleshootingHandler.products.Where(p => p.product_type == deviceGroup).FirstOrDefault();
            }
            catch (Exception e1)
            {
                string error = e1.Message;
                troubleshootingForDevice = null;
            }

            // compareText completes the mismatch alert below. If the looked-up group has
            // troubleshooting groups, the text says the app will continue with that group;
            // otherwise it only says the product differs. "All IP Cameras" is shown as "IP
            // Camera".
            if (product_group != "none")
            {

                string productFromHome = product_group;
                if (productFromHome.ToLower() == "all ip cameras")
                {
                    productFromHome = "IP Camera";
                }

                if (deviceGroup != "" && troubleshootingForDevice != null && troubleshootingForDevice.groups.Count() > 0)
                {
                    compareText = "is \"" + deviceGroup + "\" and not \"" + productFromHome + "\". GURU will continue on the \"" + deviceGroup + "\" troubleshooting";

                }
                else
                {
                    compareText = "is not \"" + productFromHome + "\"";
                }

            }


            // Checks whether the selected group agrees with the looked-up product line; a match
            // can also set hasProvisioning for groups the mapping above does not cover.
            bool isDifferentProduct = false;

            switch (product_group)
            {
                case "X-Series":

                    if (!productLine.ToLower().Contains("x-series"))
                    {
                        isDifferentProduct = true;
                    }
                    else
                    {
                        hasProvisioning = "yes";
                    }

                    break;

                case "X-Series IPX":

                    if (!productLine.ToLower().Contains("x-series ip"))
                    {
                        isDifferentProduct = true;
                    }
                    else
                    {
                        hasProvisioning = "yes";
                    }

                    break;

                case "EL Series":

                    if (!productLine.ToLower().Contains("el series"))
                    {
                        isDifferentProduct = true;
                    }
                    else
                    {
                        hasProvisioning = "yes";
                    }

                    break;

                case "X12 Series":

                    if (!productLine.ToLower().Contains("x12"))
                    {
                        isDifferentProduct = true;
                    }
                    else
                    {
                        hasProvisioning = "yes";
                    }

                    break;

                case "9000 Series":

                    if (!productLine.Contains("9000"))
                    {
                        isDifferentProduct = true;
                    }
                    else
                    {
                        hasProvisioning = "yes";
                    }
                    break;


                case "8000 Series":

                    if (!productLine.Contains("8000"))
                    {
                        isDifferentProduct = true;
                    }
                    else
                    {
                        hasProvisioning = "yes";
                    }
                    break;

                case "4000 Series":

                    if (!productLine.Contains("4000"))
                    {
                        isDifferentProduct = true;
                    }
                    else
                    {
                        // These groups are known not to use provisioning, so a match sets "no".
                        hasProvisioning = "no";
                    }
                    break;

                case "RideSafe XT Series":

                    if (!productLine.ToLower().Contains("xt-series"))
                    {
                        isDifferentProduct = true;
                    }
                    else
                    {
                        hasProvisioning = "yes";
                    }
                    break;

				case "RideSafe MT Series":

					if (!productLine.ToLower().Contains("mtxx"))
					{
						isDifferentProduct = true;
					}
					else
					{
						hasProvisioning = "yes";
					}
					break;


                case "RideSafe Series":

                    if (!productLine.ToLower().Contains("ridesafe") && !productLine.ToLower().Contains("mtxx"))
                    {
                        isDifferentProduct = true;
                    }
                    else
                    {
                        hasProvisioning = "yes";
                    }
                    break;

                case "6000 Series":

                    if (!productLine.Contains("6000"))
                    {
                        isDifferentProduct = true;
                    }
                    else
                    {
                        hasProvisioning = "no";
                    }
                    break;

                case "All IP Cameras":

                    // Cameras match either on the product line or on "CAM" in the product
                    // description.
                    if (!productLine.ToLower().Contains("all ip") && !productDescription.Contains("CAM"))
                    {
                        isDifferentProduct = true;
                    }
                    else
                    {
                        hasProvisioning = "no";
                    }
                    break;

                default:

                    // For any other group, including empty or placeholder values, a product line
                    // of a known series counts as a different product.
                    if (productLine.Contains("8000") || productLine.Contains("4000") || productLine.ToLower().Contains("ridesafe") || productLine.ToLower().Contains("xt") || productLine.Contains("6000") || productLine.Contains("9000") || productLine.ToLower().Contains("x-series"))
                    {
                        isDifferentProduct = true;
                    }
                    break;

            }
			
			// A mismatch asks the user. Accepting continues with the looked-up product, and
			// declining clears the serial so a new one must be looked up. Group "none" skips the
			// check.
			if (isDifferentProduct && product_group!="none")
			{
                if (await DisplayAlert("Alert", "The selected product " + compareText + "\n\nDo you want to continue?", "OK", "Cancel"))
				{

					string deviceGroup2 = "";

					if (deviceGroup != null && deviceGroup != "")
                    {
                        deviceGroup2 = deviceGroup;
                    }

                    // The group passed to the description page becomes the looked-up group, or
                    // empty when the line matched no known series.
                    paramsForExpressRMA[8] = deviceGroup2;



					// The earlier symptom belonged to the other product, so it is dropped, and the
					// pages of that troubleshooting path are removed from the stack below.
					fromTroubleshooting = false;
					issueFromTroubleshooting = "";

					// Pages are collected first and removed afterwards so the navigation stack is
					// not changed while it is being enumerated.
					List<Page> pagesToDelete = new List<Page>();

					foreach (Page p in Navigation.NavigationStack)
					{
						if (p != this)
						{
							if (p is MainTroubleshootingPage || p is Leds4000FilterPage || p is FourLedsFilterPage || p is AgentAlertsFilterPage || p is TroubleshootingStepsPage)
							{
								pagesToDelete.Add(p);
							}
						}
					}

					foreach (Page p in pagesToDelete)
					{
						Navigation.RemovePage(p);
					}


					// A known group with troubleshooting groups restarts troubleshooting for it;
					// otherwise, or when the group is unknown, the description page opens.
					if (deviceGroup != "")
					{
						troubleshootingForDevice = App.troubleshootingHandler?.products?.Where(p => p.product_type == deviceGroup).FirstOrDefault();
						if (troubleshootingForDevice != null && troubleshootingForDevice.groups.Count() > 0)
						{
							if (CheckIfAlreadyTapped())
                            {
                                return;
                            }
                            
                            await Navigation.PushAsync(new MainTroubleshootingPage(deviceGroup, hasProvisioning) { fromRMA = true });
						}
						else
						{
							if (CheckIfAlreadyTapped())
                            {
                                return;
                            }
                            
                            await Navigation.PushAsync(new RMAExpressDescriptionPage(forDescription, paramsForExpressRMA));
						}

						return;
					}


                    if (CheckIfAlreadyTapped())
                    {
                        return;
                    }
                    
					await Navigation.PushAsync(new RMAExpressDescriptionPage(forDescription, paramsForExpressRMA));
				}
				else
				{
					// Declining keeps the user on this page with an empty serial, so Next cannot
					// proceed until another lookup.
					SerialNumberEntry.Text = "";
					Description.IsVisible = false;
				}
				return;
			}

            // Coming from troubleshooting with a matching product, the symptom is already known,
            // so the description page opens directly.
            if (fromTroubleshooting)
            {
                if (CheckIfAlreadyTapped())
                {
                    return;
                }
                
				await Navigation.PushAsync(new RMAExpressDescriptionPage(forDescription, paramsForExpressRMA));
			}
            else
            {
                // A fresh RMA without a troubleshooting origin starts with no symptom;
                // troubleshooting sets one later and OnAppearing picks it up.
                issueFromTroubleshooting = "";

				// A camera serial that mapped to no group still gets camera troubleshooting,
				// without provisioning.
				if (product_group == "All IP Cameras" && deviceGroup == "")
				{
                    if (CheckIfAlreadyTapped())
                    {
                        return;
                    }
                    
					await Navigation.PushAsync(new MainTroubleshootingPage(product_group, "no") { fromRMA = true });
					return;
				}

                // Same choice as in the mismatch path: troubleshooting for a group that has
                // troubleshooting groups, the description page otherwise.
                if (deviceGroup != "")
                {
                    troubleshootingForDevice = App.troubleshootingHandler?.products?.Where(p => p.product_type == deviceGroup).FirstOrDefault();
                    if (troubleshootingForDevice != null && troubleshootingForDevice.groups.Count() > 0)
                    {
                        if (CheckIfAlreadyTapped())
                        {
                            return;
                        }
                        
                        await Navigation.PushAsync(new MainTroubleshootingPage(deviceGroup, hasProvisioning) { fromRMA = true });
                    }
                    else
                    {
                        if (CheckIfAlreadyTapped())
                        {
                            return;
                        }
                        
						await Navigation.PushAsync(new RMAExpressDescriptionPage(forDescription, paramsForExpressRMA));
                    }
                    return;
                }

                // With no known group, there is no troubleshooting to offer, so the description
                // page opens.
                if (CheckIfAlreadyTapped())
                {
                    return;
                }
                
				await Navigation.PushAsync(new RMAExpressDescriptionPage(forDescription, paramsForExpressRMA));
			}
        }

	}
}
