/*
 * Runs the recorder provisioning page: it fills a menu from an embedded CSV, drops entries the
 * recorder series does not support, and calls the public method named in the chosen entry through
 * reflection. Each action first awaits ProvisioningUtilities.CheckNVRForData with UpdateLabels as
 * its callback, and UpdateLabels caches and parses the recorder's info page into fields that later
 * actions read. RMP recorders take an HTTP path using those fields; others are queried and changed
 * over SSH, and the SSH client and error strings are shared between background tasks and the UI
 * thread. keepSession is held true while an action runs, so OnDisappearing only logs out of the
 * device session when the page is left for good.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

using Xamarin.Forms;
using Plugin.Messaging;
using Xamarin.Forms.Xaml;
using Acr.UserDialogs;
using Renci.SshNet;
using PritaRo.SourceCode.AuditReport;

namespace PritaRo
{
    public partial class ProvisioningMain : CustomContentPage
    {
        #region MainStuff
        /// <summary>
        /// True unless the constructor's string argument is exactly "false", null included; when
        /// true the menu list is hidden and the page is retitled.
        /// </summary>
        bool fromTroubleshooting;
        /// <summary>
        /// Written inside Task.Run blocks and read after the await on the UI thread; an empty
        /// sshError means no error was recorded for the current action.
        /// </summary>
        string sshTitleError = "";
        string sshError = "";

        /// <summary>
        /// Shared by SetSecureEnable and ShowNVRInformation; set to null when Connect throws, and
        /// reused by ShowNVRInformation only while still connected.
        /// </summary>
        SshClient sshClient = null;

        /// <summary>
        /// Created hidden in the constructor, then re-titled and shown or hidden by each action
        /// rather than recreated.
        /// </summary>
        IProgressDialog activityIndicator;    
        /// <summary>
        /// True while an action is in progress, including across PushAsync, so that OnDisappearing,
        /// which also fires when a child page covers this one, does not log out.
        /// </summary>
        bool keepSession;

        /// <summary>
        /// Host and port given to every SSH client and child page opened from here; the host also
        /// forms the logout URL.
        /// </summary>
        public static readonly string mainUrl = SecurityAuditUtilities.NVRMainAddress;
        public static readonly int mainPort = 23;
        /// <summary>
        /// Passed to each CheckNVRForData call and cleared after it, so only the first call in this
        /// page's life sees true.
        /// </summary>
        bool firstCheckNVRData = true;
        /// <summary>
        /// Chooses which menu entries are removed and whether ShowNVRInformation and CESManagement
        /// take the RMP or the SSH path.
        /// </summary>
        string recorderSeries = "";

        /// <summary>
        /// Turns the model value parsed by UpdateLabels into a unit model name in
        /// ShowNVRInformation, used only when no session id is held; for example deviceModel "4"
        /// gives "X1224R", and an unknown value keeps the series default.
        /// </summary>
        Dictionary<string, string> RMPModelFamilyMap = new Dictionary<string, string>
        {
            {"2", "X1216R"},
            {"3","X1216S"},
            {"4","X1224R"},
            {"5","X1224S"},
            {"6","X1232R"},
            {"7","X1232S"},
            {"8","X1616R"},
            {"9","X1616R"},
            {"10","X1624R"},
            {"11","X1624S"},
            {"12","X1632R"},
            {"13","X1632S"},
            {"14","X1248R"},
            {"15","X1248S"},
            {"16","X1264R"},
            {"17","X1264S"},
            {"18","X1648R"},
            {"19","X1648S"},
            {"20","X1664R"},
            {"21","X1664S"},
        };

        public ProvisioningMain(string fromTroubleshooting, string _recorderSeries)
        {
            InitializeComponent();

            recorderSeries = _recorderSeries;
            // With no series passed and a non-empty selected model, the product family is used;
            // the generic "RideSafe Series" family is made specific, so model "RideSafe GT"
            // becomes "RideSafe GT Series", which the menu filter below matches.
            if (recorderSeries == "" || recorderSeries == null)
            {
                if (App.SelectedProductType.model != "")
                {
                    recorderSeries = App.SelectedProductType.family;
                    if (recorderSeries == "RideSafe Series")
                    {
                        recorderSeries = App.SelectedProductType.model + " Series";
                    }
                }
            }

            // On Apple tablets the XAML password entry is swapped for a new CustomEntry centred in
            // a ContentView; because the PasswordEntry field is reassigned, the button handlers
            // and OnAppearing all use the new entry, and OnAppearing clears its starting text
            // before the popup is shown.
            if (DependencyService.Get<IDeviceInfoService>().IsTablet() && DeviceUtility.DeviceFamily == DeviceFamily.Apple)
            {
                PasswordButtonsLayout.Spacing = 30;
                NotesLayout.Padding = new Thickness(10, 20, 10, 20);
                NotesLayout.Children.Remove(PasswordEntry);

                ContentView entryContainer = new ContentView();
                entryContainer.HorizontalOptions = LayoutOptions.FillAndExpand;
                entryContainer.VerticalOptions = LayoutOptions.FillAndExpand;

                PasswordEntry = new CustomEntry
                {
                    IsPassword = true,
                    Text = "Insert NVR Password",
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center
                };
                entryContainer.Content = PasswordEntry;
                // Index 1 puts the container directly after NotesLayout's first child.
                NotesLayout.Children.Insert(1, entryContainer);

                PasswordButtonsLayout.HorizontalOptions = LayoutOptions.Center;
                PasswordButtonsLayout.VerticalOptions = LayoutOptions.Center;
                PasswordLabel.HorizontalOptions = LayoutOptions.Fill;
                PasswordLabel.VerticalOptions = LayoutOptions.Start;
                PasswordOKButton.HorizontalOptions = LayoutOptions.End;
                PasswordOKButton.VerticalOptions = LayoutOptions.End;
                PasswordCancelButton.HorizontalOptions = LayoutOptions.Start;
                PasswordCancelButton.VerticalOptions = LayoutOptions.End;
            }

            // The final false creates the dialog without showing it; the actions call Show and
            // Hide on it later.
            activityIndicator = UserDialogs.Instance.Loading("Getting Wi-Fi information...", null, null, false);

            // Fades the popup from opacity 1 to 0 over 500 ms, then hides it and leaves the page;
            // the final callback returning false stops the animation from repeating.
            PasswordCancelButton.Clicked += (sender, e) =>
            {
                PopupLayout.Opacity = 1;
                PasswordEntry.Text = "";
                this.Animate("animation", (d) =>
                {
                    PopupLayout.Opacity = d;
                }, 1d, 0d, 1, 500, Easing.Linear, (a, b) =>
                {
                    PopupLayout.IsVisible = false;
                    Navigation.PopAsync();
                }, () => { return false; });
            };

            // Stores the password, with null read as "", and the fixed user "admin", fades the
            // popup out, and only in the finished callback shows the indicator and starts the data
            // check.
            PasswordOKButton.Clicked += (sender, e) =>
            {
                // Cleared before the check is started, so the check started from this button is
                // never passed true as a first check.
                firstCheckNVRData = false;
                PopupLayout.Opacity = 1;
                App.provisioningPass = PasswordEntry.Text == null ? "" : PasswordEntry.Text;
                App.provisioningUser = "admin";
                this.Animate("animation", (d) =>
                {
                    PopupLayout.Opacity = d;
                }, 1d, 0d, 1, 500, Easing.Linear, async (a, b) =>
                {
                    activityIndicator.Title = "Gathering information from NVR...";
                    activityIndicator.Show();
                    App.provisioningUser = "admin";
                    App.provisioningPass = PasswordEntry.Text == null ? "" : PasswordEntry.Text;
                    PopupLayout.IsVisible = false;

                    await ProvisioningUtilities.CheckNVRForData(UpdateLabels, activityIndicator, true, this, PasswordLabel, PopupLayout, true, recorderSeries, firstCheckNVRData);
                    firstCheckNVRData = false;
                }, () =>
                {
                    activityIndicator.Hide();
                    return false;
                });
            };

            // Entry names here must match the first CSV column exactly; RMP recorders lose three
            // entries and decide UseWifiDongle, while GT and MT RideSafe series lose only ESM
            // Management.
            List<string> notSupported = new List<string>();
            if (DeviceUtility.IsRMPRecorder(recorderSeries))
            {
                UseWifiDongle = ProvisioningUtilities.UseWifiDongle(recorderSeries);
                notSupported.Add("ESM Management");
                notSupported.Add("Enable Setsecure");
                notSupported.Add("SSH Terminal");
            }
            else if (recorderSeries == "RideSafe GT Series" || recorderSeries == "RideSafe MT Series")
            {
                notSupported.Add("ESM Management");
            }

            this.fromTroubleshooting = fromTroubleshooting != "false";
            if (this.fromTroubleshooting)
            {
                ListBox.IsVisible = false;
                Title = "Set Wi-Fi";
            }

            // 40 units of padding on tablets, 20 otherwise.
            ScrollFrame.Padding = new Thickness(DependencyService.Get<IDeviceInfoService>().IsTablet() ? 40 : 20);

            // The menu CSV is read as an embedded resource from the assembly that holds
            // MainProductPage.
            Assembly assembly = typeof(MainProductPage).GetTypeInfo().Assembly;
            string menuText = "";
            using (StreamReader reader = new StreamReader(assembly.GetManifestResourceStream("PritaRo.DataFiles.ProvisioningPage.Menu.csv")))
            {
                menuText = reader.ReadToEnd();
            }

            // The first line is a header and Skip(1) drops it; every later line must have at least
            // two comma-separated columns, because columns[1] is read unconditionally as the name
            // of the method to call.
            string[] menuLines = menuText.Split(new string[] { Environment.NewLine }, StringSplitOptions.None);
            SourceListObject[] menuItems = null;

            if (notSupported.Count > 0)
            {
                // For example, on an RMP recorder a line starting "SSH Terminal," is filtered out
                // before a SourceListObject is built for it.
                menuItems = menuLines.Skip(1)
                    .Select(line => line.Split(','))
                    .Where(columns => !notSupported.Contains(columns[0]))
                    .Select(columns => new SourceListObject { text = columns[0], action = columns[1] })
                    .ToArray();
            }
            else
            {
                menuItems = menuLines.Skip(1)
                    .Select(line => line.Split(','))
                    .Select(columns => new SourceListObject { text = columns[0], action = columns[1] })
                    .ToArray();
            }

            SelectionListView.ItemsSource = menuItems;
            // Tapping an entry calls the method it names on this page; async void actions return
            // at their first await, so the handler does not wait for them.
            SelectionListView.ItemSelected += (sender, e) =>
            {
                // Setting SelectedItem to null below raises ItemSelected again with a null item,
                // which ends here.
                if (e.SelectedItem == null)
                {
                    return;
                }

                string action = ((SourceListObject)e.SelectedItem).action;
                ((OptionList)sender).SelectedItem = null;

                // GetRuntimeMethod finds only public methods, and the empty Type array requires no
                // parameters, so an action must name a method such as SetSecureEnable or
                // ShowNVRInformation; any other name is ignored without a message.
                MethodInfo method = typeof(ProvisioningMain).GetRuntimeMethod(action, new Type[0]);
                if (method != null)
                {
                    method.Invoke(this, new object[0]);
                }
            };
        }
        #endregion

        #region setsecure
        /// <summary>
        /// Runs ./showsecure and reads the text: true when "Active: Yes" appears and either no
        /// "Active: No" appears or the Yes comes first. For output "Active: No ... Active: Yes" the
        /// Yes index is higher, so the result is false; output with no "Active: Yes" is false. The
        /// call blocks, so callers run it inside Task.Run.
        /// </summary>
        bool GetSetSecureStatus(SshClient sshClient)
        {
            string command;

            command = "./showsecure";
            string showSecureResult = sshClient.RunCommand(command).Result;

            int IndexYesActive = showSecureResult.IndexOf("Active: Yes");
            int IndexNoActive = showSecureResult.IndexOf("Active: No");

            if (IndexYesActive != -1)
            {
                if (IndexNoActive != -1)
                {
                    if (IndexYesActive > IndexNoActive)
                    {
                        return false;
                    }
                }
            }
            else
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Checks the status over SSH, and if Setsecure is not active asks to enable it, writes the
        /// enable input, and reads the status again to decide which alert to show.
        /// </summary>
        public async void SetSecureEnable()
        {
            await ProvisioningUtilities.CheckNVRForData(UpdateLabels, activityIndicator, true, this, PasswordLabel, PopupLayout, true, recorderSeries, firstCheckNVRData);
            firstCheckNVRData = false;
            sshTitleError = "";
            sshError = "";

            if (activityIndicator == null)
            {
                activityIndicator = UserDialogs.Instance.Loading("Please wait...", null, null, true);
            }
            else
            {
                activityIndicator.Title = "Please wait...";
                activityIndicator.Show();
            }

            bool setSecureDisabled = false;

            // First pass, off the UI thread: connect, read the status, disconnect.
            await Task.Run(() =>
            {
                sshClient = SSHClientUtility.GetSSHClient(mainUrl, mainPort, "admin", App.provisioningPass);

                try
                {
                    sshClient.Connect();
                }
                catch (Exception e)
                {
                    sshClient = null;
                    Console.WriteLine("ssh connection exception:" + e.Message);

                    // Only CredentialError and UnknownError set a message here; any other type
                    // leaves both strings empty.
                    SSHClientUtility.SshErrorType interpretedException = SSHClientUtility.GetSSHClientError(e.Message);

                    if (interpretedException == SSHClientUtility.SshErrorType.CredentialError)
                    {
                        sshError = "Invalid username/password";
                        sshTitleError = "Credentials Error!";
                    }
                    else if (interpretedException == SSHClientUtility.SshErrorType.UnknownError)
                    {
                        sshError = "Problems while connecting to the NVR, please verify the connection status";

                        sshTitleError = "Connection Error!";
                    }
                }

                // Covers a Connect that returned without throwing but left the client unconnected.
                if (sshClient != null)
                {
                    if (!sshClient.IsConnected)
                    {
                        sshError = "Problems while connecting to the NVR, please verify the connection status";
                        sshTitleError = "Connection Error!";
                        return;
                    }
                }

                if (sshClient != null && sshClient.IsConnected)
                {
                    if (!GetSetSecureStatus(sshClient))
                    {
                        setSecureDisabled = true;
                    }

                    sshClient.Disconnect();
                }

            });

            activityIndicator.Hide();

            // Three outcomes: an error was recorded, Setsecure was found inactive and may be
            // enabled, or it was found active.
            if (sshError != "")
            {
                await DisplayAlert(sshTitleError, sshError, "OK");
            }
            else if(setSecureDisabled)
            {
                if(await DisplayAlert("Enabling Setsecure", "GURU will now enable Setsecure for 1 hour. Do you want to proceed?", "OK", "Cancel"))
                {
                    if (activityIndicator == null)
                    {
                        activityIndicator = UserDialogs.Instance.Loading("Please wait...", null, null, true);
                    }
                    else
                    {
                        activityIndicator.Title = "Please wait...";
                        activityIndicator.Show();
                    }

                    // setSecureDisabled is still true entering this pass; it becomes false only
                    // when the status read after the writes reports active, so a failed Connect or
                    // an exception leads to the connection error alert below.
                    await Task.Run(() =>
                    {
                        sshClient = SSHClientUtility.GetSSHClient(mainUrl, mainPort, "admin", App.provisioningPass);

                        try
                        {
                            sshClient.Connect();
                            if(sshClient.IsConnected)
                            {
                                // The setsecure input is written into the recorder's input FIFO
                                // and its reply is read back from the output FIFO. DEACTIVATEIN=1
                                // is what the one-hour wording in the prompt and the alert refers
                                // to. The admin and viewer passwords are set to the recorder's admin password.
                                string input = AuditUtilities.SetSecureInput(App.provisioningPass);
                                // Each command writes to the input FIFO and then reads the output
                                // FIFO; the outputs of both commands are not kept.
                                sshClient.RunCommand("echo -e \"" + input + "\" > /admin/bin/infifo; cat /admin/bin/outfifo;");
                                // Same input again, prefixed with auditProv.
                                sshClient.RunCommand("echo -e \"auditProv " + input + "\" > /admin/bin/infifo; cat /admin/bin/outfifo;");
                                setSecureDisabled = !GetSetSecureStatus(sshClient);
                                sshClient.Disconnect();
                            }
                        }
                        catch (Exception e)
                        {
                            sshClient = null;
                            Console.WriteLine("ssh connection exception:" + e.Message);
                        }

                    });

                    activityIndicator.Hide();

                    // Enabled only when the recorder reads it back as active after the command.
                    if (setSecureDisabled)
                        await DisplayAlert("Connection Error!", "Problems while connecting to the NVR, please verify the connection status", "OK");
                    else
                        await DisplayAlert("Setsecure Enabled", "Setsecure is now enabled for 1 hour", "OK");
                }
            }
            else
            {
                await DisplayAlert("Setsecure Enabled", "Setsecure is already enabled on the selected NVR", "OK");
            }
        }
        #endregion

        #region NVR Info

        /// <summary>
        /// RMP recorders are shown values already parsed by UpdateLabels; other recorders are
        /// queried over SSH with ./showvers and ./showports, using an existing connected client
        /// when there is one.
        /// </summary>
        public async void ShowNVRInformation()
        {
            string deviceInfoString = "";
            string devicePorts = "";
            keepSession = true;

            await ProvisioningUtilities.CheckNVRForData(UpdateLabels, activityIndicator, true, this, PasswordLabel, PopupLayout, true, recorderSeries, firstCheckNVRData);
            firstCheckNVRData = false;

            if (activityIndicator == null)
            {
                activityIndicator = UserDialogs.Instance.Loading("Please wait...", null, null, true);
            }
            else
            {
                activityIndicator.Title = "Please wait...";
                activityIndicator.Show();
            }

            if (DeviceUtility.IsRMPRecorder(recorderSeries))
            {
                if (agentVersion != "")
                {
                    // Default name by series, replaced by the device details name when a session
                    // id is held, or else by the RMPModelFamilyMap entry for the parsed model.
                    string modelName = "X-Series";
                    if (recorderSeries.ToLower().Contains("el series"))
                    {
                        modelName = "EL Series";
                    }
                    else if (recorderSeries.ToLower().Contains("ridesafe xt"))
                    {
                        modelName = "RideSafe XT Series";
                    }
                    // A session containing "sessionId" lets the model name come from the device
                    // details request instead of the parsed model code.
                    if (AuditUtilities.MainDeviceSession.Contains("sessionId"))
                    {
                        AuditUtilities.ForDeviceInfo deviceDetail = AuditUtilities.GetDeviceDetailsInformation(mainUrl);
                        if(deviceDetail != null)
                        {
                            modelName = deviceDetail.modelName;
                        }
                    }
                    else if (RMPModelFamilyMap.ContainsKey(deviceModel))
                    {
                        modelName = RMPModelFamilyMap[deviceModel];
                    }

                    // The two layouts differ only in the tabs and spaces used to align the values.
                    if (DeviceUtility.DeviceFamily == DeviceFamily.Apple)
                    {
                        deviceInfoString = String.Format("\r\nCommand Agent \t{0}" +
                                "\r\nUnit Software \t\t{1}" +
                                "\r\nUnit Model \t\t{2}" +
                                "\r\nFPGA \t\t{3}", agentVersion, deviceVersion, modelName, fpgaVersion);

                        devicePorts = String.Format("\r\nCommand HttpPort:     {0}" +
                        "\r\nCommand HttpsPort: {1}", agentHttpPort, agentHttpsPort);
                    }
                    else
                    {
                        deviceInfoString = String.Format("\r\n  Command Agent \t{0}" +
                                "\r\n Unit Software       \t{1}" +
                                "\r\nUnit Model         \t{2}\t" +
                                "\r\nFPGA                 \t{3}\t\t", agentVersion, deviceVersion, modelName, fpgaVersion);

                        devicePorts = String.Format("\r\nCommand HttpPort:     {0}" +
                        "\r\nCommand HttpsPort: {1}", agentHttpPort, agentHttpsPort);
                    }

                }

                activityIndicator.Hide();

                // deviceInfoString stays empty when agentVersion was empty, so that case shows the
                // connection error.
                if (deviceInfoString != "")
                {
                    await DisplayAlert("NVR Information", deviceInfoString + "\r\n" + devicePorts, "OK");
                }
                else
                {
                    await DisplayAlert("Connection Error", "problems while connecting to the NVR, please verify the connection status", "OK");
                }
            }
            else
            {
                sshError = "";
                sshTitleError = "";
                // A client left connected is reused; otherwise a new one is made, and a failed
                // Connect sets it to null and fills the error strings.
                if (sshClient == null || !sshClient.IsConnected)
                {
                    sshClient = SSHClientUtility.GetSSHClient(mainUrl, mainPort, "admin", App.provisioningPass);

                    try
                    {
                        sshClient.Connect();
                    }
                    catch (Exception e)
                    {
                        sshClient = null;
                        Console.WriteLine("ssh connection exception:" + e.Message);

                        SSHClientUtility.SshErrorType interpretedException = SSHClientUtility.GetSSHClientError(e.Message);

                        if (interpretedException == SSHClientUtility.SshErrorType.CredentialError)
                        {
                            sshError = "Invalid username/password";
                            sshTitleError = "Credentials Error!";
                        }
                        else if (interpretedException == SSHClientUtility.SshErrorType.UnknownError)
                        {
                            sshError = "Problems while connecting to the NVR, please verify the connection status";

                            sshTitleError = "Connection Error!";
                        }
                    }
                }
                
                await Task.Run(() =>
                {
                    try
                    {
                        string command = "./showvers";
                        deviceInfoString = sshClient.RunCommand(command).Result;
                        Console.WriteLine(" is device info string contains tab:" + deviceInfoString.Contains("\t").ToString());

                        // Any run of two or more whitespace characters, line breaks included,
                        // becomes ": "; for example "Build   42\r\nModel   X" becomes "Build: 42:
                        // Model: X".
                        deviceInfoString = System.Text.RegularExpressions.Regex.Replace(deviceInfoString, @"\s\s+", ": ");

                        command = "./showports";
                        devicePorts = sshClient.RunCommand(command).Result;

                        // The HTTP and HTTPS ports come from the fields UpdateLabels fills, not
                        // from ./showports.
                        devicePorts += "\r\nCommand HttpPort: " + agentHttpPort;
                        devicePorts += "\r\nCommand HttpsPort: " + agentHttpsPort;
                    }
                    catch (Exception e)
                    {
                        sshTitleError = "Connection Error!";
                        sshError = "Problems while connecting to the NVR, please verify the connection status";
                    }
                });

                activityIndicator.Hide();

                // The information is shown only with non-empty text and a client still connected;
                // otherwise the recorded error strings are shown.
                if (deviceInfoString != "" && sshClient != null && sshClient.IsConnected)
                {
                    await DisplayAlert("NVR Information", deviceInfoString + "\r\n" + devicePorts, "OK");
                }
                else
                {
                    await DisplayAlert(sshTitleError, sshError, "OK");
                }

                // Disconnected after the alert, so the next call makes a new connection.
                if (sshClient != null)
                {
                    if (sshClient.IsConnected)
                    {
                        sshClient.Disconnect();
                    }
                }

            }
            keepSession = false;
        }
        #endregion

        #region tapestring

        /// <summary>
        /// Opens the IP configuration page with the stored credentials. keepSession stays true
        /// through PushAsync because pushing makes this page disappear and OnDisappearing would
        /// otherwise log out.
        /// </summary>
        public async void SetIPConfiguration()
        {
            keepSession = true;
            await ProvisioningUtilities.CheckNVRForData(UpdateLabels, activityIndicator, true, this, PasswordLabel, PopupLayout, true, recorderSeries, firstCheckNVRData);
            firstCheckNVRData = false;
            // CheckIfAlreadyTapped is the same guard every navigation action uses before pushing a
            // page.
            if (CheckIfAlreadyTapped())
            {
                return;
            }

            await Navigation.PushAsync(new IPConfigurationPage(mainUrl, mainPort, "admin", App.provisioningPass, recorderSeries));
            keepSession = false;
        }
        /// <summary>
        /// Same pattern as SetIPConfiguration, opening the ESM page without the recorder series.
        /// </summary>
        public async void ESMManagement()
        {
            keepSession = true;
            await ProvisioningUtilities.CheckNVRForData(UpdateLabels, activityIndicator, true, this, PasswordLabel, PopupLayout, true, recorderSeries, firstCheckNVRData);
            firstCheckNVRData = false;
            if (CheckIfAlreadyTapped())
            {
                return;
            }

            await Navigation.PushAsync(new ESMConfigurationPage(mainUrl, mainPort, "admin", App.provisioningPass));
            keepSession = false;
        }

        /// <summary>
        /// forceInfoPageUpdate makes the next UpdateLabels reload the info page, so
        /// registerCESAddress reflects the recorder's current registration before the CES page gets
        /// it.
        /// </summary>
        public async void CESManagement()
        {
            keepSession = true;
            forceInfoPageUpdate = true;
            if (DeviceUtility.IsRMPRecorder(recorderSeries))
            {
                await ProvisioningUtilities.CheckNVRForData(UpdateLabels, activityIndicator, true, this, PasswordLabel, PopupLayout, true, recorderSeries, firstCheckNVRData);
                firstCheckNVRData = false;
                if (CheckIfAlreadyTapped())
                {
                    return;
                }

                // registerCESAddress is empty when the info page does not report registration as
                // enabled.
                await Navigation.PushAsync(new CESConfigurationPage(mainUrl, mainPort, "admin", App.provisioningPass, recorderSeries, registerCESAddress));
            }
            else
            {
                // Non-RMP recorders are directed to the setces command in the SSH terminal.
                await DisplayAlert("Please use SSH Terminal", "Please use command 'setces' in the SSH Terminal to manage CES registration", "OK");
            }

            keepSession = false;
        }

        /// <summary>
        /// Same pattern as SetIPConfiguration, opening the terminal page with the stored
        /// credentials.
        /// </summary>
        public async void OpenSSHTerminal()
        {
            keepSession = true;
            await ProvisioningUtilities.CheckNVRForData(UpdateLabels, activityIndicator, true, this, PasswordLabel, PopupLayout, true, recorderSeries, firstCheckNVRData);
            firstCheckNVRData = false;

            if (CheckIfAlreadyTapped())
            {
                return;
            }

            await Navigation.PushAsync(new TerminalEmulatorIPhone(mainUrl, mainPort, "admin", App.provisioningPass));
            keepSession = false;
        }

        /// <summary>
        /// True until the first OnAppearing finishes; it chooses the one-time popup sizing and
        /// whether a missing Wi-Fi connection redirects without asking.
        /// </summary>
        bool firstTimeAppearing = true;
        #endregion

        /// <summary>
        /// When a device session is held and no action is in progress, logs out over HTTPS and
        /// clears the stored session.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            if(AuditUtilities.MainDeviceSession != "")
            {
                if(!keepSession)
                {
                    // It runs off the main thread, so a recorder that doesn't answer doesn't hold up the screen.
                    string session = AuditUtilities.MainDeviceSession;
                    // The session is copied into a local before the shared value is cleared on the
                    // next line, so the background request still sends it.
                    Task.Run(() => DependencyService.Get<IStreamService>().HttpGet("https://" + mainUrl + ":" + App.provisioningHttpsPort + "/Logout", session, "", "", "", 15000));
                    AuditUtilities.MainDeviceSession = "";
                }
            }
        }

        #region general
        /// <summary>
        /// Each time the page appears it shows the Wi-Fi name, checks the connection to the
        /// recorder, and then either asks for the password or goes straight to the data check.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            if (firstTimeAppearing)
            {
                if (DependencyService.Get<IDeviceInfoService>().IsTablet() && DeviceUtility.DeviceFamily == DeviceFamily.Apple)
                {
                    // Sizes follow the Cancel button's font size; with a font size of 20 the
                    // buttons are 180 wide and the entry is 360 wide, 60 high with font size 40.
                    PasswordOKButton.WidthRequest = PasswordCancelButton.FontSize * 9;
                    PasswordCancelButton.WidthRequest = PasswordOKButton.WidthRequest;
                    PasswordEntry.WidthRequest = PasswordOKButton.WidthRequest * 2;
                    PasswordEntry.HeightRequest = PasswordCancelButton.FontSize * 3;
                    PasswordEntry.FontSize = PasswordCancelButton.FontSize * 2;
                }
                else
                {
                    // Button height is 1.3 times its font size, so a font size of 20 gives 26.
                    PasswordOKButton.HeightRequest = PasswordOKButton.FontSize * 1.3;
                    PasswordCancelButton.HeightRequest = PasswordCancelButton.FontSize * 1.3;
                }
            }

            string connectionName = await DependencyService.Get<IWifiSettingsService>().GetCurrentWifiName();

            if (!String.IsNullOrEmpty(connectionName))
            {
                WiFiLabel.Text = "Connected to Wi-Fi: " + connectionName;
            }
            #region Wifi Connection and Password inserting
            // Without a connection to the recorder the page cannot go on, so it moves to the
            // connection wizard.
            bool wifiConnected = await ProvisioningUtilities.CheckWiFiConnectivity(activityIndicator, recorderSeries);

            if (!wifiConnected)
            {
                // On the first appearance the wizard opens without asking; on later appearances
                // the user may decline, which leaves this page.
                if (!firstTimeAppearing)
                {
                    if (await DisplayAlert("NVR Connection Required", "You are not connected to the NVR. You will be now redirected to the connection wizard", "OK", "Cancel"))
                    {
                        await Navigation.PushAsync(new ConnectionWizardMainPage(true, recorderSeries, UseWifiDongle));
                    }
                    else
                    {
                        await Navigation.PopAsync();
                    }
                }
                else
                {
                    await Navigation.PushAsync(new ConnectionWizardMainPage(true, recorderSeries, UseWifiDongle));
                }
            }
            else
            {
                // An empty stored password opens the popup, faded from 0 to 1 over 500 ms; the
                // data check then starts from the OK button handler.
                if (App.provisioningPass == "")
                {
                    PopupLayout.Opacity = 0;
                    PopupLayout.IsVisible = true;
                    PasswordEntry.Text = "";
                    this.Animate("animation", (d) =>
                    {
                        PopupLayout.Opacity = d;
                    }, 0d, 1d, 1, 500, Easing.Linear, (a, b) =>
                    {
                    }, () => { return false; });
                }
                else
                {

                    App.provisioningUser = "admin";

                    await ProvisioningUtilities.CheckNVRForData(UpdateLabels, activityIndicator, true, this, PasswordLabel, PopupLayout, true, recorderSeries, firstCheckNVRData);
                    firstCheckNVRData = false;
                }
            }
            #endregion
            // Cleared only after the awaits above, so the value stays true throughout the first
            // OnAppearing.
            firstTimeAppearing = false;
        }

        /// <summary>
        /// Forces the given layout to lay out again whenever the view's Width or Height changes;
        /// the handler is attached each time this is called and never removed.
        /// </summary>
        public static void UpdateConstraintsBasedOnWidth(RelativeLayout layout, View view)
        {
            view.PropertyChanged += (sender, e) => {
                if (e.PropertyName == "Width")
                {
                    layout.ForceLayout();
                }
                if (e.PropertyName == "Height")
                {
                    layout.ForceLayout();
                }
            };
        }

        protected override bool OnBackButtonPressed()
        {
            return base.OnBackButtonPressed();
        }

        /// <summary>
        /// Defaults until UpdateLabels replaces them with the values parsed from the info page.
        /// </summary>
        string agentHttpsPort = "443";
        string agentHttpPort = "8080";

        /// <summary>
        /// Filled by UpdateLabels from the info page; an empty agentVersion makes
        /// ShowNVRInformation report a connection error on RMP recorders.
        /// </summary>
        string agentVersion = "";
        string deviceVersion = "";
        string deviceModel = "";
        string fpgaVersion = "";
        string registerEnabled = "";
        string registerCESAddress = "";
        #endregion

        /// <summary>
        /// Cached raw info page text; it is downloaded again only while it is empty or
        /// forceInfoPageUpdate is true, and the flag starts true so the first call always loads it.
        /// </summary>
        string infoPage = "";
        bool forceInfoPageUpdate = true;
        #region Load data
        /// <summary>
        /// Passed as a callback to CheckNVRForData, which supplies the HTTP port. It downloads the
        /// info page and reads each field off the UI thread, then sets the two labels; with a
        /// cached page and no forced update it changes nothing.
        /// </summary>
        public async Task UpdateLabels(string httpPort)
        {
            string serial = "";
            string connectionName = "";

            if (infoPage == "" || forceInfoPageUpdate)
            {
                await Task.Run(() =>
                {
                    // GetInfoPage's task is awaited with .Result inside Task.Run, so the wait does
                    // not block the UI thread; the page text is Item2 of its result.
                    infoPage = AuditUtilities.GetInfoPage(mainUrl, httpPort).Result.Item2;
                    int startIndex = 0;
                    // Each field is read with FindBetween using its key prefix and \r\n as the end
                    // marker; for example "system.details.serial: 1234\r\n" gives "1234". The
                    // startIndex output is not used.
                    serial = TextUtilities.FindBetween(infoPage, "system.details.serial: ", "\r\n", out startIndex);
                    agentHttpPort = TextUtilities.FindBetween(infoPage, "system.interface.httpPort: ", "\r\n", out startIndex);
                    agentHttpsPort = TextUtilities.FindBetween(infoPage, "system.interface.httpsPort: ", "\r\n", out startIndex);
                    agentVersion = TextUtilities.FindBetween(infoPage, "system.interface.build: ", "\r\n", out startIndex);
                    deviceVersion = TextUtilities.FindBetween(infoPage, "system.details.version: ", "\r\n", out startIndex);
                    deviceModel = TextUtilities.FindBetween(infoPage, "system.details.model: ", "\r\n", out startIndex);
                    fpgaVersion = TextUtilities.FindBetween(infoPage, "system.details.fpgaVersion: ", "\r\n", out startIndex);
                    
                    registerEnabled = TextUtilities.FindBetween(infoPage, "system.registration.enabled: ", "\r\n", out startIndex);
                    // The endpoint is read only when registration reports true; otherwise it is
                    // cleared so that an earlier address does not remain.
                    if(registerEnabled != "" && registerEnabled.Contains("true"))
                    {
                        registerCESAddress = TextUtilities.FindBetween(infoPage, "system.registration.currentEndpoint: ", "\r\n", out startIndex);
                    }
                    else
                    {
                        registerCESAddress = "";
                    }

                    // The Wi-Fi name is fetched with .Result here, inside the background task.
                    connectionName = DependencyService.Get<IWifiSettingsService>().GetCurrentWifiName().Result;
                    // Cleared so later calls reuse the cached page until CESManagement forces a
                    // reload.
                    forceInfoPageUpdate = false;
                });

                // Runs after the await, so the labels are set outside the background task.
                WiFiLabel.Text = "Connected to Wi-Fi: " + connectionName;
                NVRSerialLabel.Text = "NVR Serial: " + serial;
            }
        }

        #endregion
    }
}
