/*
 * Shows and changes an NVR's ESM registration over one SSH connection opened in the constructor.
 * OnAppearing runs ./showmgr, parses the lowercased output into the status label and entries, and
 * sets the button text so its click handler picks RegisterToESM or UnregisterFromESM. Both actions
 * write setmgr requests through the device's infifo/outfifo pair, then show an alert and pop the
 * page. The sshError and sshTitleError fields carry failure text from the constructor and
 * background tasks to the alerts, and an empty sshError is what counts as success. The connection
 * is closed when the page disappears or is finalized.
 */
using Acr.UserDialogs;
using Xamarin.Forms;
using System;
using System.Threading.Tasks;
using Renci.SshNet;

namespace PritaRo
{
    public partial class ESMConfigurationPage : CustomContentPage
    {
        /// <summary>
        /// The button text doubles as page state: the click handler compares it against
        /// registerToESMString to choose the action, so these strings must match what OnAppearing
        /// assigns.
        /// </summary>
        static readonly string registerToESMString = "Register to ESM";
        static readonly string unregisterFromESMString = "Unregister from ESM";

        /// <summary>
        /// Created on first use by Loading, which also shows it; later uses reset the title and
        /// call Show on the same instance.
        /// </summary>
        IProgressDialog activityIndicator;
        SshClient sshClient;
        /// <summary>
        /// Empty means no error so far; every success check tests sshError == "" and the alerts
        /// show this pair as message and title.
        /// </summary>
        string sshError = "";
        string sshTitleError = "";

        public ESMConfigurationPage(string mainUrl, int mainPort, string user, string password)
        {
            InitializeComponent();

            sshClient = SSHClientUtility.GetSSHClient(mainUrl, mainPort, user, password);

            try
            {
                sshClient.Connect();
            }
            catch (Exception e)
            {
                // On failure the client is dropped and the message is classified; error types
                // other than the two handled here leave both texts empty.
                sshClient = null;
                System.Console.WriteLine("ssh connection exception:" + e.Message);

                SSHClientUtility.SshErrorType sshErrorType = SSHClientUtility.GetSSHClientError(e.Message);

                if (sshErrorType == SSHClientUtility.SshErrorType.CredentialError)
                {
                    sshError = "Invalid username/password";
                    sshTitleError = "Credentials Error!";
                }
                else if(sshErrorType == SSHClientUtility.SshErrorType.UnknownError)
                {
                    sshError = "Problems while connecting to the NVR, please verify the connection status";
                    sshTitleError = "Connection Error!";
                }
            }

            // Chooses the action from the current button text, which OnAppearing sets from the
            // parsed registration status.
            RegisterEMSButton.Clicked += async (object sender, EventArgs e) =>
            {
                if (RegisterEMSButton.Text == registerToESMString)
                {
                    await RegisterToESM();
                }
                else
                {
                    await UnregisterFromESM();
                }
            };
        }

        ~ESMConfigurationPage()
        {
            if (sshClient != null && sshClient.IsConnected)
            {
                sshClient.Disconnect();
            }
        }

        /// <summary>
        /// Prepares a value for use between double quotes in a shell command. Backslash is doubled
        /// first so the escapes added after it are not escaped again, then quote, dollar and
        /// backtick each get a backslash, and CR/LF are removed so a value cannot add lines to the
        /// request. For example the input a"b$c becomes a\"b\$c; null is returned unchanged.
        /// </summary>
        static string EscapeShellValue(string value)
        {
            if (value == null)
            {
                return value;
            }

            return value.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("$", "\\$").Replace("`", "\\`").Replace("\r", "").Replace("\n", "");
        }

        async Task RegisterToESM()
        {
            if (activityIndicator == null)
            {
                activityIndicator = UserDialogs.Instance.Loading("Please wait...");
            }
            else
            {
                activityIndicator.Title = "Please wait...";
                activityIndicator.Show();
            }

            await Task.Run(() =>
            {
                try
                {
                    // The \n in the format string are real newline characters inside the quoted
                    // echo argument, so the request reaches infifo as separate lines (setmgr,
                    // UNREGISTER=n, ADDRESS, STATIONID). The closing quote and the redirect live
                    // here because the caller prepends the opening echo -e and quote. A station ID
                    // of n/a in any letter case is sent as empty.
                    string commandString = string.Format("setmgr\nUNREGISTER=n\nADDRESS={0}\nSTATIONID={1}\" > /admin/bin/infifo; cat /admin/bin/outfifo;", EscapeShellValue(ESMServerAddressEntry.Text), (StationIDEntry.Text.ToLower() == "n/a") ? "" : EscapeShellValue(StationIDEntry.Text));


                    sshClient.RunCommand("echo -e \"" + commandString);

                    // The same request is sent a second time with auditProv placed in front of
                    // setmgr on its first line.
                    sshClient.RunCommand("echo -e \"auditProv " + commandString);

                    // The port request is sent only for a value other than "", "none" and "n/a";
                    // this comparison is case-sensitive, unlike the station ID check.
                    if (AdvertisedPortEntry.Text != "" && AdvertisedPortEntry.Text != "none" && AdvertisedPortEntry.Text != "n/a")
                    {
                        commandString = string.Format("setmgrport\nADVERTISEDPORT={0}\" > /admin/bin/infifo; cat /admin/bin/outfifo;", EscapeShellValue(AdvertisedPortEntry.Text));
                        sshClient.RunCommand("echo -e \"" + commandString);
                        sshClient.RunCommand("echo -e \"auditProv " + commandString);
                    }
                }
                catch (Exception e)
                {
                    // Errors are recorded rather than thrown so the code after the task can report
                    // them in an alert.
                    sshTitleError = "Error!";
                    sshError = "Problems while setting data on NVR";
                }
            });

            string showInfo = "";
            bool registered = false;
            if (sshClient.IsConnected && sshError == "")
            {
                // Waits 3000 ms before reading status; if the status still lacks "registered
                // with", the user gets a verification prompt rather than an error.
                await Task.Delay(3000);

                await Task.Run(() =>
                {
                    try
                    {
                        string showCommandString = "./showmgr";
                        showInfo = sshClient.RunCommand(showCommandString).Result;
                    }
                    catch (Exception e)
                    {
                        sshTitleError = "Connection Error!";
                        sshError = "Problems while connecting to the NVR, please verify the connection status";
                    }
                });

                if (showInfo != "" && sshClient.IsConnected)
                {
                    try
                    {
                        // Takes the text after the first "registration status: " up to the line
                        // end; e.g. "Registration Status: Registered with esm1\n" gives
                        // "registered with esm1". A missing label makes index [1] throw, which is
                        // swallowed and leaves registered false.
                        string registrationStatus = showInfo.ToLower().Split(new string[] { "registration status: " }, StringSplitOptions.None)[1].Split('\n')[0];

                        if (registrationStatus.Contains("registered with"))
                        {
                            registered = true;
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            // The loader is hidden before any alert is shown.
            activityIndicator.Hide();

            if (sshClient.IsConnected && sshError == "")
            {
                if (registered)
                {
                    await DisplayAlert("Success", "NVR Registered with ESM", "OK");
                }
                else
                {
                    await DisplayAlert("Verification Required", "Cannot confirm registration. Please verify ESM registration status in a few seconds", "OK");
                }
            }
            else
            {
                await DisplayAlert(sshTitleError, sshError, "OK");
            }

            // When CheckIfAlreadyTapped returns true the page is left open; otherwise it is popped
            // after the alert.
            if (CheckIfAlreadyTapped())
            {
                return;
            }

            await Navigation.PopAsync();
        }

        async Task UnregisterFromESM()
        {
            if (activityIndicator == null)
            {
                activityIndicator = UserDialogs.Instance.Loading("Please wait...");
            }
            else
            {
                activityIndicator.Title = "Please wait...";
                activityIndicator.Show();
            }

            // With no connected client the commands are skipped and only the alert below reports
            // the stored error.
            if (sshClient != null && sshClient.IsConnected)
            {
                await Task.Run(() =>
                {
                    try
                    {
                        // Same request shape as registration but with UNREGISTER=y, and the
                        // station ID is sent as typed, without the n/a mapping.
                        string commandString = string.Format("setmgr\nUNREGISTER=y\nADDRESS={0}\nSTATIONID={1}\" > /admin/bin/infifo; cat /admin/bin/outfifo;", EscapeShellValue(ESMServerAddressEntry.Text), EscapeShellValue(StationIDEntry.Text));
                        sshClient.RunCommand("echo -e \"" + commandString);
                        sshClient.RunCommand("echo -e \"auditProv " + commandString);
                    }
                    catch(Exception e)
                    {
                        sshTitleError = "Error!";
                        sshError = "Problems while setting data on NVR";
                    }
                });
            }

            activityIndicator.Hide();

            if (sshClient.IsConnected && sshError == "")
            {
                await DisplayAlert("Success", "NVR Unregistered from ESM", "OK");
            }
            else
            {
                await DisplayAlert(sshTitleError, sshError, "OK");
            }

            if (CheckIfAlreadyTapped())
            {
                return;
            }

            await Navigation.PopAsync();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Closes the connection whenever the page leaves the screen; the finalizer does the
            // same for a page collected while still connected.
            if (sshClient != null && sshClient.IsConnected)
            {
                sshClient.Disconnect();
            }
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // The entries stay disabled until the status is parsed, and only the not-registered
            // branch re-enables them.
            StationIDEntry.IsEnabled = false;
            ESMServerAddressEntry.IsEnabled = false;
            AdvertisedPortEntry.IsEnabled = false;

            if (activityIndicator == null)
            {
                activityIndicator = UserDialogs.Instance.Loading("Please wait...");
            }
            else
            {
                activityIndicator.Title = "Please wait...";
                activityIndicator.Show();
            }

            string showESMInformation = "";

            await Task.Run(() =>
            {
                try
                {
                    string showCommandString = "./showmgr";
                    showESMInformation = sshClient.RunCommand(showCommandString).Result;
                }
                catch (Exception e)
                {
                    // Keeps a message already set by the constructor, such as the credentials
                    // error, instead of replacing it with the generic one.
                    if (sshError == "")
                    {
                        sshTitleError = "Connection Error!";
                        sshError = "Problems while connecting to the NVR, please verify the connection status";
                    }
                }
            });

            activityIndicator.Hide();

            if (showESMInformation != "" && sshClient.IsConnected)
            {
                try
                {
                    // All five fields are split out before any control is updated, so a missing
                    // label throws here and the page shows the parse error and pops without
                    // partial changes. The output is lowercased first, so the IDs and port shown
                    // are lowercase.
                    string registrationStatus = showESMInformation.ToLower().Split(new string[] { "registration status: " }, StringSplitOptions.None)[1].Split('\n')[0];
                    string connectionStatus = showESMInformation.ToLower().Split(new string[] { "connection status: " }, StringSplitOptions.None)[1].Split('\n')[0];
                    string stationID = showESMInformation.ToLower().Split(new string[] { "station id: " }, StringSplitOptions.None)[1].Split('\n')[0];
                    string hardwareID = showESMInformation.ToLower().Split(new string[] { "hardware id: " }, StringSplitOptions.None)[1].Split('\n')[0];
                    string advertisedPort = showESMInformation.ToLower().Split(new string[] { "advertised port: " }, StringSplitOptions.None)[1].Split('\n')[0];

                    if (registrationStatus.Contains("registered with"))
                    {
                        ESMStatusLabel.Text = "ESM Status: Registered with ESM";
                        StationIDEntry.IsEnabled = false;
                        ESMServerAddressEntry.IsEnabled = false;
                        AdvertisedPortEntry.IsEnabled = false;
                        RegisterEMSButton.Text = unregisterFromESMString;
                    }
                    else
                    {
                        ESMStatusLabel.Text = "ESM Status: Not Registered with ESM";
                        StationIDEntry.IsEnabled = true;
                        ESMServerAddressEntry.IsEnabled = true;
                        AdvertisedPortEntry.IsEnabled = true;
                        RegisterEMSButton.Text = registerToESMString;
                    }

                    // Uses the text after "connected to ", or else after "connect to "; e.g.
                    // "connected to esm1" splits into "" and "esm1", which fills the address with
                    // esm1. Without either phrase the split has one part and the address is
                    // cleared.
                    string separatorString = "connected to ";
                    if(!connectionStatus.Contains(separatorString))
                    {
                        separatorString = "connect to ";
                    }

                    string[] separatedString = connectionStatus.Split(new string[] { separatorString }, StringSplitOptions.None);
                    if(separatedString.Length > 1)
                    {
                        ESMServerAddressEntry.Text = separatedString[1];
                    }
                    else
                    {
                        ESMServerAddressEntry.Text = "";
                    }
                    HardwareIDLabel.Text = "Hardware ID: " + hardwareID;
                    StationIDEntry.Text = stationID;
                    AdvertisedPortEntry.Text = advertisedPort;
                }
                catch (Exception)
                {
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
				// Reached when showmgr gave no output or the connection dropped; shows the stored
				// error and leaves the page.
				await DisplayAlert(sshTitleError, sshError, "OK");
				if (CheckIfAlreadyTapped())
				{
					return;
				}

				await Navigation.PopAsync();
			}
        }
    }
}
