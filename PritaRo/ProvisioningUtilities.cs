/*
 * Helpers for talking to an NVR over a Wi-Fi network whose name is "MN" plus two characters. They
 * pick the connection port and whether to use a dongle from the series name, and they check that
 * such a network is joined and that its port answers. CheckNVRForData first sets
 * App.provisioningHttpsPort, by zero-config discovery for RMP recorders or by SSH otherwise, with
 * 443 as the fallback. It then reads the NVR's HTTP port and hands it to a callback. Results go
 * into shared App and AuditUtilities state, and failures send the page to a password popup, the
 * connection wizard or back.
 */
using System;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Xamarin.Forms;
using PritaRo.SourceCode.AuditReport;

//Extended Methods
namespace PritaRo
{
    public static class ProvisioningUtilities
    {
        // SetWifi's results; callers read 2 as "the saved MNxx network could not be updated".
        public enum WifiWPSSetupPINResult { WIFI_WPSSETUP_PIN_SUCCESS, WIFI_WPSSETUP_PIN_ERROR_NOTFOUND }

        /// <summary>
        /// Returns false only for names containing "x-series" (ignoring case) other than the exact
        /// names listed. For example, "X-Series R4" gives false, "X-Series IPX" gives true and
        /// "Mobile" gives true. nvrSeries must not be null.
        /// </summary>
        public static bool UseWifiDongle(string nvrSeries)
        {
            bool retValue = true;
            if (nvrSeries.ToLower().Contains("x-series")
                && nvrSeries.ToLower() != "x-series ipx"
                && nvrSeries.ToLower() != "el series"
                && nvrSeries.ToLower() != "ridesafe xt")
            {
                retValue = false;
            }
            return retValue;
        }

        /// <summary>
        /// RMP recorders use port 1124; every other series, and a null one, uses 23.
        /// CheckWiFiConnectivity probes the NVR on this port.
        /// </summary>
        public static int GetWifiConnectionPort(string nvrSeries)
        {
            if (nvrSeries != null && DeviceUtility.IsRMPRecorder(nvrSeries) == true)
            {
                return 1124;
            }
            else
            {
                return 23;
            }
        }

        /// <summary>
        /// Only a four-character Wi-Fi name starting with "MN", such as "MN42", is stored in
        /// App.lastWifiConnectionName and leads to a probe of the NVR main address on the series
        /// port. Any other name leaves the result false. The name lookup and the probe run off the
        /// UI thread while the dialog shows.
        /// </summary>
        public static async Task<bool> CheckWiFiConnectivity(IProgressDialog activityIndicatorLocal, string nvrSeries)
        {
            bool OK = false;
            activityIndicatorLocal.Title = "Checking Wi-Fi connectivity...";
            activityIndicatorLocal.Show();
            await Task.Run(async () =>
            {
                string wifiName = await DependencyService.Get<IWifiSettingsService>().GetCurrentWifiName();

                if (wifiName != "" && wifiName.StartsWith("MN", StringComparison.CurrentCulture) && wifiName.Length == 4)
                {
                    App.lastWifiConnectionName = wifiName;
                    OK = await DependencyService.Get<IWifiSettingsService>().CheckConnectionPort(SecurityAuditUtilities.NVRMainAddress, GetWifiConnectionPort(nvrSeries), 6);
                }
            });
            // Runs after the background task finishes, so the dialog is hidden whether or not the
            // probe ran.
            activityIndicatorLocal.Hide();
            return OK;
        }

        /// <summary>
        /// Works in two phases. First it settles App.provisioningHttpsPort. Then, only on an MNxx
        /// network, it reads the NVR HTTP port and passes it to toCallOnSuccess. firstTime only
        /// changes the password prompt text, and checkConnection only matters off an MNxx network.
        /// </summary>
        public static async Task CheckNVRForData(Func<string, Task> toCallOnSuccess, IProgressDialog activityIndicator,
            bool checkVersion, CustomContentPage customPage, CustomLabelTitle PasswordLabel, CustomPageScrollView PopupLayout, bool checkConnection, string product_group, bool firstTime = true)
        {
            string NVRHttpPort = "";
            // Shared by both phases: it is created and connected in the first, then used and
            // disposed by the second phase's background task.
            Renci.SshNet.SshClient sshClient = null;
            // Stays None unless Connect throws; a CredentialError later brings up the password
            // popup instead of the wizard prompt.
            var sshClientError = SSHClientUtility.SshErrorType.None;
            activityIndicator.Title = "Gathering information from the NVR...";
            activityIndicator.Show();
            string ssid = await DependencyService.Get<IWifiSettingsService>().GetCurrentWifiName();

            if (DeviceUtility.IsRMPRecorder(product_group))
            {
                // The port comes from the zero-config "X-Series R6" _https._tcp service. A null
                // service or a non-positive port falls back to 443.
                ServiceInfo service = await DependencyService.Get<IZeroConfigService>().StartDiscoverService("X-Series R6", "_https._tcp", "local");
                if (service != null && service.port > 0)
                {
                    App.provisioningHttpsPort = service.port.ToString();
                }
                else
                {
                    App.provisioningHttpsPort = "443"; //use default port because zero config failed to find the service
                    System.Console.WriteLine("Could not get the HTTPS with zero config");
                }
            }
            else
            {
                sshClient = SSHClientUtility.GetSSHClient(SecurityAuditUtilities.NVRMainAddress, SecurityAuditUtilities.NVRSSHPort, App.provisioningUser, App.provisioningPass);
                try
                {
                    sshClient.Connect();
                    System.Console.WriteLine("ssh client isConnected:" + sshClient.IsConnected);
                }
                catch (Exception ex)
                {
                    // Nulling the client on a failed Connect makes the check below fall back to
                    // 443 and keeps the second phase from using it. The message is classified so a
                    // credential failure can be told apart.
                    sshClient = null;
                    System.Console.WriteLine("ssh connection exception:" + ex.Message);
                    sshClientError = SSHClientUtility.GetSSHClientError(ex.Message);
                }

                if (sshClient == null || !sshClient.IsConnected)
                {
                    App.provisioningHttpsPort = "443"; //use default port because ssh connection failed
                    System.Console.WriteLine("Could not connect to SSH");
                }
                else
                {
                    await Task.Run(() =>
                    {
                        string resultHttpsPort;
                        try
                        {
                            resultHttpsPort = sshClient.RunCommand("./showagentports").Result;
                            System.Console.WriteLine("Provisioning resultHttpsPort :" + resultHttpsPort);
                            // Takes the text after "Agent HTTPS port: " up to the next newline, so
                            // "Agent HTTPS port: 8443\n..." gives "8443". If the marker is
                            // missing, index [1] throws and the catch sets 443.
                            App.provisioningHttpsPort = resultHttpsPort.Split(new[] { "Agent HTTPS port: " }, StringSplitOptions.None)[1].Split(new[] { "\n" }, StringSplitOptions.None)[0];
                        }
                        catch (Exception)
                        {
                            App.provisioningHttpsPort = "443";
                        }
                    }
                    );
                }
            }

            activityIndicator.Hide();

            // The second phase runs only when the current network name has four characters and
            // starts with "MN"; ssid must be non-null here.
            if (ssid.StartsWith("MN", StringComparison.CurrentCulture) && ssid.Length == 4)
            {
                bool notSupported = false, connError = false, isSessionValid = false, isUserNameError = false;

                activityIndicator.Title = "Gathering information from the NVR...";
                activityIndicator.Show();

                await Task.Run(() =>
                {
                    try
                    {
                        if (DeviceUtility.IsRMPRecorder(product_group))
                        {
                            //code For Checking Session is Valid or not 
                            bool checkSessionValid = false;
                            // Records whether a session existed before GetInfoPage, so a session
                            // found only afterwards can be told apart below.
                            if (AuditUtilities.MainDeviceSession != "" && AuditUtilities.MainDeviceSession.Contains("sessionId"))
                            {
                                checkSessionValid = true;
                            }
                            var infoResponse = AuditUtilities.GetInfoPage(SecurityAuditUtilities.NVRMainAddress, "8000");
                            // .Result blocks this background thread until the info page arrives;
                            // Item2 is the text searched for the httpPort line.
                            string resultNVRInfo = infoResponse.Result.Item2;
                            int pos2;
                            // For example, "system.interface.httpPort: 80\r\n" yields "80". No
                            // match yields "", which sets connError below.
                            string resultHTTPPort = TextUtilities.FindBetween(resultNVRInfo, "system.interface.httpPort: ", "\r\n", out pos2);
                            if (AuditUtilities.MainDeviceSession != "" && AuditUtilities.MainDeviceSession.Contains("sessionId"))
                            {
                                // isSessionValid becomes true only when a session string is
                                // present, so an RMP recorder without one ends in the
                                // connection-error path even with a port. A session present now
                                // but not before GetInfoPage is logged out over HTTPS on the
                                // provisioning port and cleared.
                                isSessionValid = true;
                                // If Session Is Valid Then Logged Out By Session All Sessions
                                // It Is Added So That It Will Not Impact App If Previous Activites Are Left Out 
                                if (!checkSessionValid)
                                {
                                    DependencyService.Get<IStreamService>().HttpGet("https://" + SecurityAuditUtilities.NVRMainAddress + ":" + App.provisioningHttpsPort + "/Logout", AuditUtilities.MainDeviceSession, "", "", "", 15000, false, "", "", false);
                                    AuditUtilities.MainDeviceSession = "";
                                }
                            }
                            if (resultHTTPPort != "")
                            {
                                NVRHttpPort = resultHTTPPort;
                            }
                            else
                            {
                                connError = true;
                                return;
                            }
                        }
                        else
                        {
                            if (sshClient != null && sshClient.IsConnected)
                            {
                                if (checkVersion)
                                {
                                    var commandString = "./showvers";
                                    var result = sshClient.RunCommand(commandString).Result;
                                    var splitResult = result.Split(new[] { "Unit Software" }, StringSplitOptions.None);
                                    if (splitResult.Length > 1)
                                    {
                                        var version = new Version(splitResult[1].TrimStart().Split('\n')[0]);
                                        if (version < new Version("5.7.8.0"))
                                        {
                                            notSupported = true;
                                            return;
                                        }
                                    }
                                    else
                                    {
                                        connError = true;
                                        return;
                                    }
                                }
                                string commandStringHTTPPort = "./showports";
                                var httpPortString = sshClient.RunCommand(commandStringHTTPPort).Result;
                                int pos1;
                                // For example, "First TCP port: 80\n" gives "80". An empty or
                                // non-numeric result makes int.Parse throw, which the catch turns
                                // into connError.
                                NVRHttpPort = TextUtilities.FindBetween(httpPortString, "First TCP port: ", "\n", out pos1);
                                if (int.Parse(NVRHttpPort) <= 0)
                                {
                                    connError = true;
                                    return;
                                }
                            }
                            else
                            {
                                connError = true;
                            }
                            isSessionValid = sshClient != null && sshClient.IsConnected;
                            if (connError || !isSessionValid)
                            {
                                System.Console.WriteLine("Provisioning Connection Error ");
                                // Only a credential-type connect failure shows the password popup;
                                // other failures go to the wizard prompt.
                                isUserNameError = sshClientError == SSHClientUtility.SshErrorType.CredentialError;
                            }
                            if (sshClient != null && sshClient.IsConnected)
                            {
                                sshClient.Disconnect();
                            }
                        }
                    }
                    catch (Exception)
                    {
                        connError = true;
                    }
                    finally
                    {
                        // In the RMP path sshClient is null, so this only acts for SSH recorders.
                        // Disconnect comes before Dispose.
                        if (sshClient != null)
                        {
                            if (sshClient.IsConnected)
                            {
                                sshClient.Disconnect();
                            }
                            sshClient.Dispose();
                        }
                    }
                });

                // Checked before connError, so an old NVR gets the version alert and leaves the
                // page.
                if (notSupported)
                {
                    // The hide is posted to the main thread because the dialog is UI; the task
                    // returns once the hide is queued, not once it is done.
                    await Task.Run(() =>
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            if (activityIndicator.IsShowing)
                                activityIndicator.Hide();
                        });
                    });
                    await customPage.DisplayAlert("Alert", "This functionality is supported only for NVR software 5.7.8 and greater", "OK");
                    await customPage.Navigation.PopAsync();
                    return;
                }
                if (connError || !isSessionValid)
                {
                    await Task.Run(() =>
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            if (activityIndicator.IsShowing)
                                activityIndicator.Hide();
                        });
                    });
                    if (isUserNameError)
                    {
                        if (firstTime)
                        {
                            PasswordLabel.Text = "Please type the admin password";
                        }
                        else
                        {
                            PasswordLabel.Text = "Password incorrect. Please retry.";
                        }
                        PopupLayout.Opacity = 0;
                        PopupLayout.IsVisible = true;
                        // Fades the popup from opacity 0 to 1 over 500 ms, once, since repeat
                        // returns false.
                        customPage.Animate("animation", d =>
                        {
                            PopupLayout.Opacity = d;
                        }, 0, 1, 1, 500, Easing.Linear, finished: (a, b) =>
                        {
                        }, repeat: () => { return false; });
                    }
                    else if (await customPage.DisplayAlert("NVR Connection Required", "You are not connected to the NVR. You will be now redirected to the connection wizard", "OK", "Cancel"))
                    {
                        await customPage.Navigation.PushAsync(new ConnectionWizardMainPage(true, product_group, customPage.UseWifiDongle));
                    }
                    else
                    {
                        await customPage.Navigation.PopAsync();
                    }
                    return;
                }
                // On success the callback gets the HTTP port string, for example "80", while the
                // dialog may still be showing; it is hidden afterwards.
                if (toCallOnSuccess != null)
                {
                    await toCallOnSuccess(NVRHttpPort);
                }
                await Task.Run(() =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        if (activityIndicator.IsShowing)
                            activityIndicator.Hide();
                    });
                });
            }
            else if (checkConnection)
            {
                // Reached only when the network is not an MNxx one and checkConnection is set;
                // otherwise the method returns after the first phase.
                if (await customPage.DisplayAlert("NVR Connection Required", "You are not connected to the NVR. You will be now redirected to the connection wizard", "OK", "Cancel"))
                {
                    await customPage.Navigation.PushAsync(new ConnectionWizardMainPage(true, product_group, customPage.UseWifiDongle));
                }
                else
                {
                    await customPage.Navigation.PopAsync();
                }
            }
        }
    }
}
