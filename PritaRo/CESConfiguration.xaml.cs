/*
 * Runs a page that shows whether a recorder is registered with a CES server and registers or
 * unregisters it. Recorders for which DeviceUtility.IsRMPRecorder is true are handled by posting
 * SOAP requests over HTTPS with the session in AuditUtilities.MainDeviceSession. All others use an
 * SSH client opened in the constructor: command text is echoed into /admin/bin/infifo and the
 * reply is read back from /admin/bin/outfifo. OnAppearing must run before the button is used,
 * because it reads the recorder state, sets the button caption that picks register or unregister,
 * and fills dvrID and requiresStationID for the SSH paths. Every action method ends with an alert
 * and usually pops the page.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.Geolocator;
using System.Collections.Generic;
using Acr.UserDialogs;
using Renci.SshNet;
using Plugin.Media;
using Plugin.Media.Abstractions;
using System.Threading;
using System.Security;
using PritaRo.SourceCode.AuditReport;

namespace PritaRo
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class CESConfigurationPage : CustomContentPage
	{
        /// <summary>
        /// One loading dialog is created on first use and then reused by every method through Title
        /// and Show, and hidden after each background task.
        /// </summary>
        IProgressDialog activityIndicator;
        /// <summary>
        /// Connected only once, in the constructor, and left null when the recorder uses the HTTPS
        /// path or when Connect throws; every SSH path checks both null and IsConnected first.
        /// </summary>
        SshClient sshClient;
        /// <summary>
        /// Set by the constructor when Connect fails, and by the SSH catch blocks; OnAppearing and
        /// UnregisterR5FromCES fall back to these texts when they have no error of their own.
        /// </summary>
        string sshError = "";
        string sshTitleError = "";

        string dvrIP = "";
        string dvrID = "";
        string recorderSeries = "";
        /// <summary>
        /// A non-empty value makes OnAppearing treat the recorder as registered, whatever the SSH
        /// status output says.
        /// </summary>
        string registerCESAddress = "";
        string mainUrl = "";
        bool requiresStationID = false;
        /// <summary>
        /// The button caption doubles as the mode flag: the Clicked handler compares against this
        /// text to choose between register and unregister.
        /// </summary>
        static readonly string registerToCESString = "Register to CES";
        static readonly string unregisterFromCESString = "Unregister from CES";

        /// <summary>
        /// mainPort is only used for the SSH connection; the HTTPS requests use
        /// App.provisioningHttpsPort with mainUrl instead.
        /// </summary>
        public CESConfigurationPage (string mainUrl, int mainPort, string user, string password, string recorderSeries, string registerCESAddress)
		{
			InitializeComponent();
            this.recorderSeries = recorderSeries;
            this.registerCESAddress = registerCESAddress;
            this.mainUrl = mainUrl;

            // Connect runs synchronously here, so building the page waits for the SSH handshake.
            if (!DeviceUtility.IsRMPRecorder(recorderSeries))
            {
                sshClient = SSHClientUtility.GetSSHClient(mainUrl, mainPort, user, password);

                try
                {
                    sshClient.Connect();

                    Console.WriteLine("ssh client isConnected:" + sshClient.IsConnected.ToString());
                }
                catch (Exception exSSH)
                {
                    sshClient = null;
                    Console.WriteLine("ssh connection exception:" + exSSH.Message);
                    // Only the credential and unknown cases fill the message fields; any other
                    // result leaves them empty, so later alerts built from them show empty text.
                    SSHClientUtility.SshErrorType result = SSHClientUtility.GetSSHClientError(exSSH.Message);
                    if (result == SSHClientUtility.SshErrorType.CredentialError)
                    {
                        sshError = "Invalid username/password";
                        sshTitleError = "Credentials Error!";
                    }
                    else if (result == SSHClientUtility.SshErrorType.UnknownError)
                    {
                        sshError = "Problems while connecting to the NVR, please verify the connection status";
                        sshTitleError = "Connection Error!";
                    }
                }
            }


            // Recreate the password entry inside a ContentView
            int passwordEntryIdx = MainLayout.Children.IndexOf(CESPasswordEntry);
            // The replacement entry goes in at the old index, so the layout order stays the same,
            // and the CESPasswordEntry field now points at the new control that every later read
            // uses.
            MainLayout.Children.Remove(CESPasswordEntry);

            ContentView cvCES = new ContentView();
            // Only Text and IsPassword are set, so no other property or handler assigned to the
            // XAML entry is carried over to this one.
            CESPasswordEntry = new CustomEntry()
            {
                Text = "",
                IsPassword = true
            };
            cvCES.Content = CESPasswordEntry;
            MainLayout.Children.Insert(passwordEntryIdx, cvCES);


            // One handler serves both actions: the caption set by OnAppearing picks register or
            // unregister, and the recorder series picks the HTTPS or SSH variant.
            RegisterCESButton.Clicked += async (sender, e) =>
            {
                // Any caption other than registerToCESString, including the one from XAML if
                // OnAppearing has not set it yet, leads to the unregister path.
                if(RegisterCESButton.Text == registerToCESString)
                {
                    if (DeviceUtility.IsRMPRecorder(recorderSeries))
                    {
                        await RegisterRMPToCES();
                    }
                    else
                    {
                        await RegisterR5ToCES();
                    }
                }
                else
                {
                    if (DeviceUtility.IsRMPRecorder(recorderSeries))
                    {
                        await UnregisterRMPFromCES();
                    }
                    else
                    {
                        await UnregisterR5FromCES();
                    }
                }
            };
        }

        /// <summary>
        /// Disconnects an SSH session that is still open when the page is collected; OnDisappearing
        /// normally does this earlier.
        /// </summary>
        ~CESConfigurationPage()
        {
            if(sshClient != null && sshClient.IsConnected)
            {
                sshClient.Disconnect();
            }
        }

        /// <summary>
        /// Escapes the characters that still have meaning inside a double-quoted shell string,
        /// because each value is placed inside the quoted argument of echo -e. Null or empty input
        /// gives an empty string.
        /// </summary>
        static string EscapeForShell(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return "";
            }
            // Backslashes are doubled first so that the backslashes added for the other characters
            // are not doubled again; for example a"b$c becomes a\"b\$c.
            return value.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("$", "\\$").Replace("`", "\\`");
        }

        /// <summary>
        /// Registers a recorder on the HTTPS path by posting a RegisterToServer SOAP envelope built
        /// from the form fields and App's provisioning credentials.
        /// </summary>
        async Task RegisterRMPToCES()
        {
            // These checks compare only with the empty string, so a field whose Text is null
            // passes them.
            if (NVRIPEntry.Text == "")
            {
                await DisplayAlert("Error", "Please insert the NVR address" , "OK");
                return;
            }
            if (CESServerAddressEntry.Text == "")
            {
                await DisplayAlert("Error", "Please insert the server address", "OK");
                return;
            }

            if (CESUseridEntry.Text == "" || CESPasswordEntry.Text == "")
            {
                await DisplayAlert("Credential Error", "Please insert valid Username and Password", "OK");
                return;
            }

            // The same create-or-reuse pattern for the loading dialog appears in every async
            // method of the page.
            if (activityIndicator == null)
            {
                activityIndicator = UserDialogs.Instance.Loading("Please wait...", null, null, true, null);
            }
            else
            {
                activityIndicator.Title = "Please wait...";
                activityIndicator.Show();
            }

            string returnText = "";
            string errorTitle = "";
            string errorMsg = "";
            string responseString = "";

            // The request runs off the UI thread, and its outcome is passed back only through the
            // four local strings.
            await Task.Run(() =>
            {
                try
                {
                    // A session string without "sessionId" counts as not logged in, and no request
                    // is sent.
                    if (AuditUtilities.MainDeviceSession.Contains("sessionId"))
                    {
                        // SecurityElement.Escape XML-escapes each value so characters such as < or
                        // & cannot break the envelope; stationId is always sent empty on this
                        // path.
                        string postString = "<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><soap:Body><RegisterToServer xmlns=\"http://marchnetworks.com/device_ws/\"><serverAddress>" + SecurityElement.Escape(CESServerAddressEntry.Text) + "</serverAddress><serverUsername>" + SecurityElement.Escape(CESUseridEntry.Text) + "</serverUsername><serverPassword>" + SecurityElement.Escape(CESPasswordEntry.Text) + "</serverPassword><dvrAddress>" + SecurityElement.Escape(NVRIPEntry.Text) + "</dvrAddress><dvrUsername>" + SecurityElement.Escape(App.provisioningUser) + "</dvrUsername><dvrPassword>" + SecurityElement.Escape(App.provisioningPass) + "</dvrPassword><stationId></stationId></RegisterToServer></soap:Body></soap:Envelope>";

                        // A null result leaves responseString and errorMsg both empty, which sends
                        // control to the error alert with empty title and text.
                        object output = DependencyService.Get<IStreamService>().HttpGet("https://" + mainUrl + ":" + App.provisioningHttpsPort + "/device_ws", AuditUtilities.MainDeviceSession, "", "", postString, 15000, false, "", "text/xml", false);
                        if (output != null)
                        {
                            responseString = (string)output;
                            // The reply is checked only for the response element name, not for a
                            // result value inside it.
                            if (!responseString.Contains("RegisterToServerResponse"))
                            {
                                errorTitle = "Error!";
                                errorMsg = "Problem while registering NVR to CES";
                                returnText = "DVR not registered";
                            }
                            else
                            {
                                Console.WriteLine("RegisterToServer response:" + responseString);
                                returnText = "Command to register DVR was sent";
                            }
                        }
                    }
                    else
                    {
                        errorTitle = "Error!";
                        errorMsg = "Problem while connecting to NVR";
                        returnText = "login failed";
                    }
                }
                catch (Exception)
                {
                    errorTitle = "Error!";
                    errorMsg = "Problems while registering NVR to CES";
                }

            });
            activityIndicator.Hide();

            bool stayInPage = false;

            // Success needs both no error and a non-empty reply; the texts compared below are the
            // ones set inside the task.
            if(errorMsg == "" && responseString != "")
            {
                if (returnText.Contains("Command to register DVR was sent"))
                {
                    await DisplayAlert("Verify Status", "The NVR registration process may take a few moments to complete. To verify the registration status, please reopen the CES Management page.", "OK");
                }
                else if (returnText.Contains("login failed"))
                {
                    stayInPage = true;
                }
                else
                {
                    await DisplayAlert("Operation Timeout", "Please check CES registration status to confirm settings", "OK");
                }
            }
            else
            {
                await DisplayAlert(errorTitle, errorMsg, "OK");
            }
            // The page stays open only when stayInPage was set; otherwise it pops unless
            // CheckIfAlreadyTapped returns true.
            if (!stayInPage)
            {
                if (CheckIfAlreadyTapped())
                {
                    return;
                }
                await Navigation.PopAsync();
            }
        }

        /// <summary>
        /// Registers a recorder over SSH in two steps: it first asks the recorder for a device
        /// password, then sends the register command built from the form fields and that password.
        /// </summary>
        async Task RegisterR5ToCES()
        {
            if (NVRIPEntry.Text == "")
            {
                await DisplayAlert("Error", "Please insert the NVR address", "OK");
                return;
            }
            if (CESServerAddressEntry.Text == "")
            {
                await DisplayAlert("Error", "Please insert the server address", "OK");
                return;
            }

            if (CESUseridEntry.Text == "" || CESPasswordEntry.Text == "")
            {
                await DisplayAlert("Credential Error", "Please insert valid Username and Password", "OK");
                return;
            }

            if (activityIndicator == null)
            {
                activityIndicator = UserDialogs.Instance.Loading("Please wait...", null, null, true, null);
            }
            else
            {
                activityIndicator.Title = "Please wait...";
                activityIndicator.Show();
            }

            string returnText = "";
            // This local hides the field of the same name, so the catch below and the result check
            // read only this attempt's error, while the title still goes to the field.
            string sshError = "";

            // When there is no live connection nothing is sent, no alert is shown, and the page
            // simply pops.
            if (sshClient != null && sshClient.IsConnected)
            {
                await Task.Run(() =>
                {
                    try
                    {
                        // The command ends with its own closing quote, so prefixing echo -e and a
                        // quote yields one quoted string that is redirected into the FIFO, and its
                        // reply is read from the output FIFO.
                        string command = string.Format("./showorsetces oneTimeUsrPwd _prov_one_time_\" > /admin/bin/infifo; cat /admin/bin/outfifo;");

                        string returnString = sshClient.RunCommand("echo -e \"" + command).Result;

                        // Takes the text after the first "CES_devicePassword=" marker; if the
                        // marker is missing, index 1 throws and the catch reports a data error.
                        string infoPassword = returnString.Split(new string[] { "CES_devicePassword=" }, StringSplitOptions.None)[1];

                        // Line breaks are removed so the password stays a single argument in the
                        // next command.
                        infoPassword = infoPassword.Replace("\n", "");
                        infoPassword = infoPassword.Replace("\r", "");

                        Task.Delay(1000);

                        if (requiresStationID)
                        {
                            // An empty Station ID field is sent as "0".
                            string stationIdForCES = "0";
                            if (StationIDEntry.Text != "")
                            {
                                stationIdForCES = StationIDEntry.Text;
                            }
                            // All user text and the device password pass through EscapeForShell,
                            // because they sit inside the double-quoted echo argument.
                            command = string.Format("./showorsetces register {0} {1} {2} {3} {4} _prov_one_time_ {5}\" > /admin/bin/infifo; cat /admin/bin/outfifo;", EscapeForShell(CESServerAddressEntry.Text), EscapeForShell(CESUseridEntry.Text), EscapeForShell(CESPasswordEntry.Text), EscapeForShell(NVRIPEntry.Text), EscapeForShell(stationIdForCES), EscapeForShell(infoPassword));
                        }
                        else
                        {
                            command = string.Format("./showorsetces register {0} {1} {2} {3} _prov_one_time_ {4}\" > /admin/bin/infifo; cat /admin/bin/outfifo;", EscapeForShell(CESServerAddressEntry.Text), EscapeForShell(CESUseridEntry.Text), EscapeForShell(CESPasswordEntry.Text), EscapeForShell(NVRIPEntry.Text), EscapeForShell(infoPassword));
                        }

                        returnText = sshClient.RunCommand("echo -e \"" + command).Result;

                        // The same register text is sent again, prefixed with auditProv; its
                        // output is not read and does not affect the result.
                        sshClient.RunCommand("echo -e \"auditProv " + command);
                   }
                    catch (Exception)
                    {
                        sshTitleError = "Error!";
                        sshError = "Problems while setting data on NVR";
                    }
                });
            }
            activityIndicator.Hide();

            bool stayInPage = false;

            // Matches are on fixed phrases in the recorder's reply: "DVR was registered." means
            // success, "login failed" keeps the page open, and anything else is reported as a
            // timeout.
            if (sshClient != null && sshClient.IsConnected && sshError == "")
            {
                if (returnText.Contains("DVR was registered."))
                {
                    await DisplayAlert("Success", "NVR registered with CES", "OK");
                }
                else if (returnText.Contains("login failed"))
                {
                    stayInPage = true;
                }
                else
                {
                    await DisplayAlert("Operation Timeout", "Please check CES registration status to confirm settings", "OK");
                }
            }
            else if(sshError != "")
            {
                await DisplayAlert(sshTitleError, sshError, "OK");
            }
            // Not staying means popping, even after an error alert, unless CheckIfAlreadyTapped
            // returns true.
            if (!stayInPage)
            {
                if (CheckIfAlreadyTapped())
                {
                    return;
                }
                await Navigation.PopAsync();
            }
        }
        
        /// <summary>
        /// Unregisters a recorder on the HTTPS path after the user confirms; Cancel returns before
        /// any dialog or request.
        /// </summary>
        async Task UnregisterRMPFromCES()
        {
            var cfmRMPUnregFromCES = await DisplayAlert("Warning", "This operation removes CES registration information. To completely unregister, you must remove the recorder from the CES Command Client.", "OK", "Cancel");
            if (cfmRMPUnregFromCES == false)return;

            if (activityIndicator == null)
            {
                activityIndicator = UserDialogs.Instance.Loading("Please wait...", null, null, true, null);
            }
            else
            {
                activityIndicator.Title = "Please wait...";
                activityIndicator.Show();
            }
            string returnText = "";
            string errorTitle = "";
            string errorMsg = "";
            string responseString = "";

            await Task.Run(() =>
            {
                try
                {
                    if (AuditUtilities.MainDeviceSession.Contains("sessionId"))
                    {
                        // The Unregister envelope has no parameters, so the form fields are not
                        // sent on this path.
                        string postString = "<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><soap:Body><Unregister xmlns=\"http://marchnetworks.com/device_ws/\" /></soap:Body></soap:Envelope>";

                        object output = DependencyService.Get<IStreamService>().HttpGet("https://" + mainUrl + ":" + App.provisioningHttpsPort + "/device_ws", AuditUtilities.MainDeviceSession, "", "", postString, 15000, false, "", "text/xml", false);
                        // Any non-null reply counts as sent; the body is only logged, not checked.
                        if (output != null)
                        {
                            responseString = (string)output;
                            Console.WriteLine("UnregisterFromServer response:" + responseString);

                            returnText = "Command to unregister DVR was sent";
                        }
                    }
                    else
                    {
                        errorTitle = "Error!";
                        errorMsg = "Problems while connecting to NVR";
                        returnText = "login failed";
                    }
                }
                catch (Exception)
                {
                    errorTitle = "Error!";
                    errorMsg = "Problems while unregistering NVR from CES";
                }

            });
            activityIndicator.Hide();

            bool stayInPage = false;

            // Only the "sent" text can reach this branch with an empty errorMsg, because the login
            // failure also sets errorMsg.
            if (errorMsg == "" && responseString != "")
            {
                if (returnText.Contains("Command to unregister DVR was sent"))
                {
                    await DisplayAlert("Verify Status", "The NVR un-registration process may take a few moments to complete. To verify the status, please reopen the CES Management page.", "OK");
                }
                else
                {
                    if (returnText.Contains("login failed"))
                    {
                        stayInPage = true;
                    }
                    // The timeout phrase is matched case-insensitively; other text is shown as is,
                    // with "DVR " replaced by "NVR ".
                    if (returnText.ToLower().Contains("operation timeout"))
                    {
                        await DisplayAlert("Operation Timeout", "Please check CES registration status", "OK");
                    }
                    else
                    {
                        await DisplayAlert("Error", returnText.Replace("DVR ", "NVR "), "OK");
                    }
                }
            }
            else
            {
                await DisplayAlert(errorTitle, errorMsg, "OK");
            }
            if (!stayInPage)
            {
                if (CheckIfAlreadyTapped())
                {
                    return;
                }
                await Navigation.PopAsync();
            }
        }
        /// <summary>
        /// Unregisters over SSH using the server address shown on the form, the entered
        /// credentials, and the dvrID that OnAppearing read from the recorder config.
        /// </summary>
        async Task UnregisterR5FromCES()
        {
            if (CESUseridEntry.Text == "" || CESPasswordEntry.Text == "")
            {
                await DisplayAlert("Credential Error", "Please insert valid Username and Password", "OK");
                return;
            }

            if (activityIndicator == null)
            {
                activityIndicator = UserDialogs.Instance.Loading("Please wait...", null, null, true, null);
            }
            else
            {
                activityIndicator.Title = "Please wait...";
                activityIndicator.Show();
            }
            string returnText = "";

            // Without a live connection nothing is sent, and the else branch below shows the field
            // messages, which may be empty.
            if (sshClient != null && sshClient.IsConnected)
            {
                await Task.Run(() =>
                {
                    try
                    {

                        // dvrID stays empty if OnAppearing did not reach the config read, and is
                        // then sent as an empty argument.
                        string command = string.Format("./showorsetces unregister {0} {1} {2} {3}\" > /admin/bin/infifo; cat /admin/bin/outfifo;", EscapeForShell(CESServerAddressEntry.Text), EscapeForShell(CESUseridEntry.Text), EscapeForShell(CESPasswordEntry.Text), EscapeForShell(dvrID));

                        returnText = sshClient.RunCommand("echo -e \"" + command).Result;
                    }
                    catch (Exception)
                    {
                        sshTitleError = "Error!";
                        sshError = "Problems while setting data on NVR";
                    }
                });
            }
            activityIndicator.Hide();

            bool stayInPage = false;
            // Unlike RegisterR5ToCES, this reads the sshError field, so a message left by an
            // earlier failure also sends control to the error alert.
            if (sshClient != null && sshClient.IsConnected && sshError == "")
            {
                if (returnText.Contains("DVR was unregistered."))
                {
                    await DisplayAlert("Success", "NVR unregistered from CES", "OK");
                }
                else
                {
                    // On "login failed" the page stays open, but the reply text is still shown in
                    // an alert.
                    if (returnText.Contains("login failed"))
                    {
                        stayInPage = true;
                    }
                    // Example: a reply containing "Operation Timeout" in any case gives the fixed
                    // timeout alert; any other failure text is shown with each "DVR " changed to
                    // "NVR ".
                    if(returnText.ToLower().Contains("operation timeout"))
                    {
                        await DisplayAlert("Operation Timeout", "Please check CES registration status", "OK");
                    }
                    else
                    {
                        await DisplayAlert("Error", returnText.Replace("DVR ", "NVR "), "OK");
                    }
                }
            }
            else
            {
                await DisplayAlert(sshTitleError, sshError, "OK");
            }
            if (!stayInPage)
            {
                if (CheckIfAlreadyTapped())
                {
                    return;
                }
                await Navigation.PopAsync();
            }

        }

        /// <summary>
        /// The SSH session is closed whenever the page disappears; since only the constructor
        /// connects, a page shown again afterwards finds no live client and goes to OnAppearing's
        /// error path.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            if(sshClient != null && sshClient.IsConnected)
            {
                sshClient.Disconnect();
            }
        }

        /// <summary>
        /// Reads the recorder's CES state, shows or hides the matching fields, and sets the button
        /// caption; unsupported software, missing sessions or parse failures end in an alert and a
        /// pop.
        /// </summary>
        protected async override void OnAppearing()
        {
            base.OnAppearing();

            // The CES fields stay disabled until the state is known, and the branches below enable
            // them again.
            CESServerAddressEntry.IsEnabled = false;
            CESUseridEntry.IsEnabled = false;
            CESPasswordEntry.IsEnabled = false;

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
            string showCESInformation = "";
            string sshShowCESInformation = "";

            bool validSession = false;
            string errorTitle = "";
            string errorMsg = "";
            AuditUtilities.ForDeviceInfo deviceInfo = null;

            // The HTTPS path checks the session and fetches device details; the SSH path reads the
            // version, the CES status and the CES config.
            if (DeviceUtility.IsRMPRecorder(recorderSeries))
            {
                await Task.Run(() =>
                {
                    notSupported = false;
                    requiresStationID = false;

                    validSession = false;
                    try
                    {
                        if (AuditUtilities.MainDeviceSession.Contains("sessionId"))
                        {
                            validSession = true;
                            // The details are used after the task only to build the NVR address
                            // shown on the form.
                            deviceInfo = AuditUtilities.GetDeviceDetailsInformation(mainUrl);
                        }
                        else
                        {
                            errorTitle = "Error!";
                            errorMsg = "Problems while connecting to NVR";
                        }
                    }
                    catch (Exception exX)
                    {
                        Console.WriteLine("Exception during CESManagement :" + exX.Message);
                        errorTitle = "Error!";
                        errorMsg = "Problems while getting registration information for NVR from CES";
                    }
                });
            }
            else if (sshClient != null && sshClient.IsConnected)
            {
                // All SSH reads run in one background task, and any exception in it reports a
                // connection error.
                await Task.Run(() =>
                {
                    try
                    {

                        string command = "./showvers";

                        string returnString = sshClient.RunCommand(command).Result;

                        // Split always returns at least one element, so the length check does not
                        // guard index 1; output without "Unit Software" throws and lands in the
                        // catch as a connection error.
                        string[] verString = returnString.Split(new string[] { "Unit Software" }, StringSplitOptions.None);

                        if (verString.Length > 0)
                        {
                            // Takes the text after the first marker, trims its start and splits it
                            // on dots into version parts.
                            verString = verString[1].TrimStart().Split('.');

                            if (verString.Length >= 4)
                            {
                                int majorVersion = 0;
                                int.TryParse(verString[0], out majorVersion);

                                int minorVersion = 0;
                                int.TryParse(verString[1], out minorVersion);

                                int buildVersion = 0;
                                int.TryParse(verString[2], out buildVersion);

                                int revisionVersion = 0;
                                int.TryParse(verString[3], out revisionVersion);

                                // Fewer than four parts skips this check and leaves both flags
                                // false, so the page is treated as supported without a station ID.
                                Version parsedVersion = new Version(majorVersion, minorVersion, buildVersion, revisionVersion);

                                if (parsedVersion < new Version(5, 7, 8, 0))
                                {
                                    notSupported = true;
                                }
                                else if (parsedVersion >= new Version(5, 7, 10, 0))
                                {
                                    requiresStationID = true;
                                }
                            }
                        }



                        if (!notSupported)
                        {
                            string commandShow = "./showces";

                            // The raw showces output is kept in sshShowCESInformation because
                            // showCESInformation is replaced later; only the Station ID is read
                            // from the raw copy.
                            showCESInformation = sshClient.RunCommand(commandShow).Result;
                            sshShowCESInformation = showCESInformation;
                            // This uses the same echo-into-FIFO form as the other commands; the
                            // reply is lowercased so the key names below match in lowercase.
                            commandShow = "showorsetces cfg get\" > /admin/bin/infifo; cat /admin/bin/outfifo;";

                            string returnString1 = sshClient.RunCommand("echo -e \"" + commandShow).Result.ToLower();

                            // Takes the value after "ces_dvrip=" up to the end of its line; a
                            // missing key throws and goes to the catch. The lowercasing also
                            // lowercases the value.
                            dvrIP = returnString1.Split(new string[] { "ces_dvrip=" }, StringSplitOptions.None)[1].Split('\n')[0];
                            // The entry is a UI control and this code runs in a background task,
                            // so the assignment is posted to the main thread.
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                NVRIPEntry.Text = dvrIP;

                            });
                            // dvrID is read the same way and is used later only by
                            // UnregisterR5FromCES.
                            dvrID = returnString1.Split(new string[] { "ces_deviceid=" }, StringSplitOptions.None)[1].Split('\n')[0];

                        }
                        // A valid session here means the client is still connected after the
                        // reads, including the unsupported case where nothing was read.
                        validSession = sshClient.IsConnected;

                    }
                    catch (Exception exX)
                    {
                        sshTitleError = "Connection Error!";
                        sshError = "Problems while connecting to the NVR, please verify the connection status";
                        errorTitle = sshTitleError;
                        errorMsg = sshError;
                    }
                });
            }
            activityIndicator.Hide();
            // For the HTTPS path notSupported is reset to false inside its task, so only the SSH
            // version check can reach the unsupported alert.
            if (!notSupported)
            {
                if (requiresStationID)
                {
                    StationIDLabel.IsVisible = true;
                    StationIDEntry.IsVisible = true;
                }
                else
                {
                    StationIDLabel.IsVisible = false;
                    StationIDEntry.IsVisible = false;
                }

                // Only the first address of the device details is used, shown as an https URL with
                // the provisioning port.
                if(deviceInfo != null && deviceInfo.serial != "" && deviceInfo.addresses != null && deviceInfo.addresses.Length > 0)
                {
                    string recorderIpAddress = deviceInfo.addresses[0];
                    NVRIPEntry.Text = "https://" + recorderIpAddress + ":" + App.provisioningHttpsPort;
                }

                // Registration status comes from registerCESAddress alone: the text built here
                // replaces any showces output, so the parsing below always sees one of these two
                // forms.
                if (registerCESAddress != "")
                {
                    // Example: with registerCESAddress "ces1" this gives "dvr is registered \r\n
                    // CES Address:   ces1", from which the parsing below recovers "ces1".
                    showCESInformation = "dvr is registered \r\n CES Address:   " + registerCESAddress;

                    CESUserLabel.IsVisible = false;
                    CESPasswordLabel.IsVisible = false;
                    CESUseridEntry.IsVisible = false;
                    CESPasswordEntry.IsVisible = false;

                    NVRIPEntry.IsEnabled = false;
                }
                else
                {
                    // When not registered the credential fields are shown so a new registration
                    // can be entered.
                    showCESInformation = "dvr is not registered";

                    CESUserLabel.IsVisible = true;
                    CESPasswordLabel.IsVisible = true;
                    CESUseridEntry.IsVisible = true;
                    CESPasswordEntry.IsVisible = true;

                    NVRIPEntry.IsEnabled = true;
                }


            }
            else
            {
                // The page shows this alert and then pops without running the status parsing
                // below.
                await DisplayAlert("Alert", "CES Management is supported only for NVR software 5.7.8 and greater", "OK");
                if (CheckIfAlreadyTapped())
                {
                    return;
                }
                await Navigation.PopAsync();
                return;
            }
            // An empty status text or an invalid session goes to the error alert; a valid session
            // with status text goes on to parsing.
            if (showCESInformation != "" && validSession)
            {
                try
                {
                    if (showCESInformation.ToLower().Contains("dvr is registered"))
                    {
                        RegisterCESButton.Text = unregisterFromCESString;

                        // Takes the text after the first "CES Address:", trims its leading spaces
                        // and keeps only its first line.
                        var cesAddress = showCESInformation.Split(new string[] { "CES Address:" }, StringSplitOptions.None)[1];
                        cesAddress = cesAddress.TrimStart();
                        cesAddress = cesAddress.Split('\n')[0];

                        CESServerAddressEntry.Text = cesAddress;

                        if (requiresStationID)
                        {
                            // If the raw showces output has no "Station ID:" marker, index 1
                            // throws and the catch shows the parse error and pops.
                            var stationID = sshShowCESInformation.Split(new string[] { "Station ID:" }, StringSplitOptions.None)[1];
                            stationID = stationID.TrimStart();
                            stationID = stationID.Split('\n')[0];

                            StationIDEntry.Text = stationID;
                        }

                        // When registered, the server address stays read-only because it names the
                        // server to unregister from; the credential entries are enabled but stay
                        // hidden when registerCESAddress is set.
                        CESServerAddressEntry.IsEnabled = false;
                        CESUseridEntry.IsEnabled = true;
                        CESPasswordEntry.IsEnabled = true;

                        CESStatusLabel.Text = "CES Status: Registered";
                    }
                    else
                    {
                        RegisterCESButton.Text = registerToCESString;

                        CESServerAddressEntry.IsEnabled = true;
                        CESUseridEntry.IsEnabled = true;
                        CESPasswordEntry.IsEnabled = true;

                        CESStatusLabel.Text = "CES Status: Not Registered";
                    }
                }
                catch (Exception exP)
                {
                    // Any failure while parsing the status ends with this alert and a pop.
                    await DisplayAlert("Error!", "Problems while parsing data from NVR", "OK");
                    if (CheckIfAlreadyTapped())
                    {
                        return;
                    }
                    await Navigation.PopAsync();
                }
            }
            else
            {
                // Errors from the task take priority; otherwise the messages stored by the
                // constructor's failed connect are shown, and they are empty if that connect
                // succeeded.
                if (errorMsg == "")
                {
                    errorTitle = sshTitleError;
                    errorMsg = sshError;
                }
                await DisplayAlert(errorTitle, errorMsg, "OK");
                if (CheckIfAlreadyTapped())
                {
                    return;
                }
                await Navigation.PopAsync();
            }
        }
    }
}
