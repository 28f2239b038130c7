using System;
using Renci.SshNet;
using Xamarin.Forms;
using PritaRo.SourceCode.AuditReport;

namespace PritaRo
{
    /// <summary>
    /// Each check is rated red, amber, green or none (not applicable). Checks that need a shell
    /// return red when the client is null or disconnected, so a lost connection never rates green.
    /// </summary>
    public static class SecurityAuditUtilities
    {
        public static string NVRMainAddress = Environment.GetEnvironmentVariable("PRITARO_NVR_ADDRESS") ?? "172.20.20.20";
        /// <summary>
        /// The SSH client is expected to connect on this port rather than 22.
        /// </summary>
        public static int NVRSSHPort = 23;

        public static Status VerifyPorts(SshClient sshClient, string password, string infoPage)
        {
            Status status = Status.red;
            if (sshClient != null && sshClient.IsConnected)
            {
                // Status is red, if First TCP port or Second TCP port is 80
                //                      Status is amber, if Second TCP port is setup with some value
                //                      Status is green, by default if First TCP port is set, no need of Second TCP port
                //                      Status is amber, if First TCP port, Second TCP port and Enable HTTPS access are default. Means http get port 8080 is always accessible
                string showPorts = sshClient.RunCommand(@"./showports").Result;
                // The index from FindBetween is not used; only the extracted text matters.
                int st = 0;
                // The first port keeps any surrounding whitespace, so it equals "80" only when the
                // output has nothing else before the newline.
                string firstTcpPort = TextUtilities.FindBetween(showPorts, "First TCP port: ", "\n", out st);
                string secondTcpPort = TextUtilities.FindBetween(showPorts, "Second TCP port: ", "\n", out st).Trim();
                // The HTTP port is read from the info page, whose lines end in "\r\n" rather than
                // the "\n" of the shell output.
                string enableHttpsAccess = TextUtilities.FindBetween(infoPage, "system.interface.httpPort: ", "\r\n", out st);
                // Port 80 on any interface outranks every other rule. For example, a first port of
                // 443 with a second port of 80 still rates red.
                if (firstTcpPort == "80" || secondTcpPort == "80" || enableHttpsAccess == "80")
                {
                    status = Status.red;
                }
                else if (secondTcpPort != "")
                {
                    status = Status.amber;
                }
                else if( secondTcpPort == "" && enableHttpsAccess == "8080")
                {
                    status = Status.amber;
                }
                else
                {
                    status = Status.green;
                }
            }
            return status;
        }

        /// <summary>
        /// Returns the firmware text and sets the model through the out parameter. Both are empty
        /// strings when there is no live connection.
        /// </summary>
        public static string GetVersionInfo(SshClient sshClient, string password, out string model)
        {
            if(sshClient != null && sshClient.IsConnected)
            {
                int startIndex = 0;                
                string unitSoftware = sshClient.RunCommand(@"./showvers").Result;
                // The labels carry no colon or space, so any separator after them stays in the
                // value apart from the whitespace that Trim removes.
                string unitFirmwareVersion = TextUtilities.FindBetween(unitSoftware, "Unit Software", "\n", out startIndex).Trim();
                model = TextUtilities.FindBetween(unitSoftware, "Unit Model", "\n", out startIndex).Trim();
                return unitFirmwareVersion;
            }

            model = "";
            return "";
        }

        public static Status SoftwareUpdates()
        {
            // Update SSO Audit to the correct “NA” Status
            return Status.none;
        }

        /// <summary>
        /// The comparison is exact and case-sensitive, so "Admin" or a password of spaces rates
        /// green. A null password also rates green.
        /// </summary>
        public static Status SSHPassword(string password)
        {
            // IF Password is 'admin' or Blank red, otherwise green
            if (password == "" || password == "admin")
            {
                return Status.red;
            }
            return Status.green;
        }

        public static Status SSHDisabled(SshClient sshClient, string password)
        {
            // If SSHDisabled, consider the delta status as green, otherwise red
            Status status = Status.red;
            if (sshClient != null && sshClient.IsConnected)
            {
                string cmdResult = sshClient.RunCommand(@"./showssh").Result;
                // The check is a prefix match, so any leading text in the output leaves the status
                // red.
                if (cmdResult.StartsWith("SSH access disabled", StringComparison.CurrentCulture))
                {
                    status = Status.green;
                }
            }
            return status;
        }

        /// <summary>
        /// Local authentication counts as enabled whenever "Active: Yes" appears anywhere. If there
        /// is no connection, the output is empty and the result is red with the advice to enable
        /// it.
        /// </summary>
        public static Status SetSecureStatus(SshClient sshClient, string password, bool isManaged, ref string infoMessage)
        {
            Status status = Status.green;
            string secureStatus = "";
            if (sshClient != null && sshClient.IsConnected)
            {
                secureStatus = sshClient.RunCommand(@"./showsecure").Result;
            }
            // The message is cleared before any branch, so the caller never sees text left over
            // from an earlier call.
            infoMessage = "";
            int indexActive = secureStatus.IndexOf("Active: Yes", StringComparison.CurrentCulture);
            int inactiveIndex = secureStatus.IndexOf("Active: No", StringComparison.CurrentCulture);
            if (indexActive != -1)
            {
                if (!isManaged)
                {
                    // by default, on delta status will be red if isSecure set and password default/blank. Also Theory 1
                    if (password == "" || password == "admin")
                    {
                        infoMessage = "Local Authentication is enabled but using admin or blank password. Recommend to set strong password.";
                        status = Status.red;
                    }
                    else
                    {
                        status = Status.green;
                        infoMessage = "Local Authentication is enabled with non-default password.";
                    }
                }
                else if ((inactiveIndex == -1) || (indexActive < inactiveIndex))
                { // Theory 2, NVR can still be Registered to ESM and Local Login Authentication be also enabled. So make sure auth is disabled.
                    if (password == "" || password == "admin")
                    {
                        infoMessage = "Local Authentication is enabled while NVR is registered to ESM/CES. As well, password set is either admin or blank. Recommend to disable Local authentication or set strong password";
                        status = Status.red;
                    }
                    else
                    {
                        infoMessage = "Local Authentication is enabled with non-default password, but NVR is registered to ESM/CES. Recommend to disable Local authentication.";
                        status = Status.amber;
                    }
                }
                else
                {
                    // Present status is not used to calculate issue. As well, auth login status must be disabled by default, if device registered to ESM/CES                     
                    status = Status.green;
                    infoMessage = "Local authentication is disabled while NVR is registered to ESM/CES";
                }
            }
            else
            {
                status = Status.red;
                infoMessage = "Secure your Client access to NVR by enabling Local Authentication using strong password";
            }
            return status;
        }

        public static Status NVRTimeSyncNTP(string address, string httpPort)
        {
            // Awaiting synchronously with .Result surfaces any fetch failure as an exception,
            // which the catch turns into red.
            try
            {
                string statusHtm = AuditUtilities.GetStatusDetailPage(address, httpPort).Result;
                int indexOfStatusHtm = 0;
                // Only the text between the process list and the MD5 section is searched, so
                // "ntpd" appearing elsewhere on the page does not count.
                string processText = TextUtilities.FindBetween(statusHtm, "Processes =", "MD5 hashes =", out indexOfStatusHtm);
                return (processText.Contains("ntpd")) ? Status.green : Status.red;
            }
            catch (Exception)
            {
                return Status.red;
            }
        }

        public static Status USBPortsStatus()
        {
            // SSO exception - NA as current guidelines doesn't provide any instructions about how to disable USB ports on cameras.
            return Status.none;
        }

        /// <summary>
        /// Either source can mark the recorder as managed. The CES check is a case-insensitive
        /// substring match, so text containing "registered" counts unless it reads "not registered"
        /// or "unregistered".
        /// </summary>
        public static bool NVRisManaged(SshClient sshClient, string password)
        {
            if (sshClient != null && sshClient.IsConnected)
            {
                // First try to get manager status
                string mgrStatus = sshClient.RunCommand(@"./showmgr").Result;              
                // A registered manager short-circuits, so the CES command only runs when this
                // check fails.
                if (mgrStatus.Contains("Registration status: Registered"))
                {
                    return true;
                }

                // In case NVR doesn't manage manager code, it would useful to check CES settings too
                string cesStatus = sshClient.RunCommand(@"./showces").Result;
                string cesLower = cesStatus.ToLower();
                if(cesLower.Contains("registered") && !cesLower.Contains("not registered") && !cesLower.Contains("unregistered"))
                {
                    return true;
                }
            }
            return false;
        }

        public static Status SNMPDisabled(SshClient sshClient, string password)
        {
            // If SNMPDisabled, consider the delta status as green, otherwise red
            Status status = Status.red;
            if (sshClient != null && sshClient.IsConnected)
            {
                string cmdResult = sshClient.RunCommand(@"./showsnmp").Result;
                if (cmdResult.StartsWith("SNMP disabled", StringComparison.CurrentCulture))
                {
                    status = Status.green;
                }
            }
            return status;
        }

        public static string GetTime(string nvrAddress, string httpPort)
        {
            string time = "";
            try
            {
                // get status.htm's content
                string urlAddress = "http://" + nvrAddress + ":" + httpPort + "/public/status.htm";
                string response = "";
                // The request waits up to 20000 ms. A null result leaves the response empty, and
                // the catch below turns the resulting parse failure into an empty time.
                var dataStruct = DependencyService.Get<IStreamService>().HttpGet(urlAddress, "", App.provisioningUser, App.provisioningPass, App.provisioningHttpsPort, 20000, false, "", "", false);
                if (dataStruct != null)
                {
                    response = (string)dataStruct;
                }
                int index = 0;
                time = TextUtilities.FindBetween(response, "Time(UTC)", "</td>", out index);
                // If no "<td>" is found, the index is -1 and Substring(3) drops three characters
                // instead of failing.
                index = time.IndexOf("<td>", StringComparison.CurrentCulture);
                time = time.Substring(index + 4); // 4 = "<td>".Length
            }
            catch (Exception)
            {
                time = "";
            }

            return time;
        }

        public static Status MNEdgeAdminPassword()
        {
            // Set to “NA”  since requirement was discussed initially for NVRs only
            return Status.none;
        }

        /// <summary>
        /// none stands for not applicable in the audit rating.
        /// </summary>
        public enum Status { red, green, amber, none };
    }
}
