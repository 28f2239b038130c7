/*
 * Lets the user view and change an NVR's network settings (network name, DHCP, IP address,
 * netmask, gateway, DNS, domain), using one of two transports chosen by recorder series. For RMP
 * recorders it reads and writes an XML NETWORKSETTINGS object over HTTPS with the shared
 * AuditUtilities.MainDeviceSession. For other recorders the constructor opens an SSH session;
 * settings are read with showip and written by echoing a setip block into a device fifo.
 * OnAppearing fills the fields once and pops the page if loading or parsing fails, while the
 * SetIPButton handler validates and sends the values off the UI thread, then reports the result.
 * The SSH client, the loading dialog and the stored SSH error texts are fields shared by these
 * steps.
 */
using Acr.UserDialogs;
using System;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Renci.SshNet;
using PritaRo.SourceCode.AuditReport;

namespace PritaRo
{
    public partial class IPConfigurationPage : CustomContentPage
    {
        /// <summary>
        /// Connected in the constructor only for non-RMP recorders and reset to null if Connect
        /// throws, so every later use checks for null and for IsConnected first.
        /// </summary>
        SshClient sshClient = null;
        /// <summary>
        /// Created by whichever of OnAppearing or the click handler needs it first, then reused by
        /// setting Title and calling Show, and closed with Hide.
        /// </summary>
        IProgressDialog activityIndicator = null;

        /// <summary>
        /// Alert text and title that OnAppearing shows when the SSH read produced nothing. They are
        /// filled by the constructor's connect failure or by a showip exception, and stay empty
        /// when the error type is neither of the two handled ones.
        /// </summary>
        String sshError = "";
        String sshTitleError = "";

        /// <summary>
        /// Passed to DeviceUtility.IsRMPRecorder everywhere to choose between the HTTPS/XML path
        /// and the SSH path.
        /// </summary>
        String recorderSeries = "";
        String mainUrl = "";
        /// <summary>
        /// Makes OnAppearing load settings and resize the button only once, because the page
        /// appears again when returning from other pages.
        /// </summary>
        bool firstTimeAppearing = true;

        /// <summary>
        /// mainPort, user and password are used only to build the SSH client, and RMP recorders
        /// ignore them.
        /// </summary>
        public IPConfigurationPage(String mainUrl, int mainPort, String user, String password, String recorderSeries)
        {
            InitializeComponent();
            
            this.recorderSeries = recorderSeries;
            this.mainUrl = mainUrl;

            // RMP recorders are reached over HTTPS with the existing session, so no SSH client is
            // created and sshClient stays null.
            if (!DeviceUtility.IsRMPRecorder(recorderSeries))
            {
                sshClient = SSHClientUtility.GetSSHClient(mainUrl, mainPort, user, password);

                try
                {
                    // Connect runs synchronously in the constructor, so creating the page waits
                    // until the connection succeeds or throws.
                    sshClient.Connect();
                }
                catch (Exception e)
                {
                    sshClient = null;
                    Console.WriteLine("ssh connection exception:" + e.Message);
                    // The failure is classified from the exception message text, and only
                    // credential and unknown errors get a message here.
                    SSHClientUtility.SshErrorType sshErrorType = SSHClientUtility.GetSSHClientError(e.Message);
                    if (sshErrorType == SSHClientUtility.SshErrorType.CredentialError)
                    {
                        sshError = "Invalid username/password";
                        sshTitleError = "Credentials Error!";
                    }
                    else if (sshErrorType == SSHClientUtility.SshErrorType.UnknownError)
                    {
                        sshError = "Problems while connecting to the NVR, please verify the connection status";
                        sshTitleError = "Connection Error!";
                    }
                }
            }

            // Outside Android the two switches are aligned to the start of their row.
            if (Device.RuntimePlatform != "Android")
            {
                DHCPRadioButton.HorizontalOptions = LayoutOptions.Start;
                DHCP_DNSRadioButton.HorizontalOptions = LayoutOptions.Start;
            }

            // Reads the form, applies it to the device on a worker thread, shows success or the
            // error, then either pops the page or resets the tapped state.
            SetIPButton.Clicked += async (sender, e) =>
            {
                // isSessionValid changes only on the SSH path. forceGoBack makes the page pop
                // after the alert, for errors after which retrying on this page cannot help.
                bool isSessionValid = true;
                bool isError = false;
                String errorInfo = "";
                bool forceGoBack = false;
                if (activityIndicator == null)
                    activityIndicator = UserDialogs.Instance.Loading("Please wait...", null, null, true);
                else
                {
                    activityIndicator.Title = "Please wait...";
                    activityIndicator.Show();
                }
                // The HTTP and SSH calls block, so they run on a pool thread while the loading
                // dialog is shown. The flags above are read only after the await completes.
                await Task.Run(() =>
                {
                    if (DeviceUtility.IsRMPRecorder(recorderSeries))
                    {
                        // Fresh settings are fetched, not the ones loaded in OnAppearing, so the
                        // change checks and the XML edit use the device's current state.
                        String networkDetails = GetRMPNetworkSetting();

                        AuditUtilities.ForNetworkInfo networkInfo = null;
                        if (networkDetails != "")
                        {
                            // Card index 0 is the only card this page reads and edits, and the
                            // same index is passed to SetRMPNetworkSetting.
                            networkInfo = AuditUtilities.ParseRMPNetworkDetails(networkDetails, 0);
                            if (networkInfo != null)
                            {

                                //Put validation here
                                if (networkInfo.networkName != NetworkNameEntry.Text && !IsValidHostname(NetworkNameEntry.Text))
                                {
                                    isError = true;
                                    errorInfo = "Please provide a valid Network Name";
                                }
                                // Each field is checked only when it differs from the device
                                // value, so an unchanged value is accepted as is. Later failures
                                // overwrite errorInfo: with a bad network name and a bad IP
                                // address, the alert reports only the IP address.
                                if (!DHCPRadioButton.IsToggled)
                                {
                                    if (networkInfo.ipAddress != IPAddressEntry.Text && !IsValidAddress(IPAddressEntry.Text))
                                    {
                                        isError = true;
                                        errorInfo = "Please provide a valid IP Address";
                                    }
                                    else if (networkInfo.subnetMask != SubnetMaskEntry.Text && !IsValidNetMask(SubnetMaskEntry.Text))
                                    {
                                        isError = true;
                                        errorInfo = "Please provide a valid Subnet Mask";
                                    }
                                    else if (networkInfo.gateway != GatewayEntry.Text && !IsValidAddress(GatewayEntry.Text))
                                    {
                                        isError = true;
                                        errorInfo = "Please provide a valid Gateway";
                                    }
                                }
                                // DNS entries may be left empty. They are checked only when DNS
                                // does not come from DHCP and the text differs from the device
                                // value.
                                if (!DHCP_DNSRadioButton.IsToggled)
                                {
                                    if (networkInfo.dnsServer1 != DNS1Entry.Text && DNS1Entry.Text != "" && !IsValidAddress(DNS1Entry.Text))
                                    {
                                        isError = true;
                                        errorInfo = "Please provide a valid DNS1";
                                    }
                                    else if (networkInfo.dnsServer2 != DNS2Entry.Text && DNS2Entry.Text != "" && !IsValidAddress(DNS2Entry.Text))
                                    {
                                        isError = true;
                                        errorInfo = "Please provide a valid DNS2";
                                    }
                                }

                            }
                            else
                            {
                                // A response that ParseRMPNetworkDetails cannot turn into network
                                // info is treated like no response, and the page is closed after
                                // the alert.
                                isError = true;
                                errorInfo = "Problems while getting data on NVR.Please retry.";
                                forceGoBack = true;
                            }
                        }
                        else
                        {
                            isError = true;
                            errorInfo = "Problems while getting data on NVR.Please retry.";
                            forceGoBack = true;
                        }
                        // The device is changed only when every validation passed. An empty return
                        // from SetRMPNetworkSetting means success or nothing to change.
                        if (!isError && networkDetails != "")
                        {
                            errorInfo = SetRMPNetworkSetting(networkDetails, networkInfo, 0);
                            if (errorInfo != "")
                            {
                                isError = true;
                                // This return ends only the Task.Run lambda. The alert and
                                // navigation after the await still run.
                                return;
                            }
                        }
                    }
                    else
                    {
                        try
                        {
                            string dnsServers = DNS1Entry.Text;
                            if (dnsServers == "")
                            {
                                if (DNS2Entry.Text != "")
                                    dnsServers = DNS2Entry.Text;
                            }
                            else
                            {
                                if (DNS2Entry.Text != "")
                                    dnsServers += "," + DNS2Entry.Text;
                            }
                            if (sshClient != null && sshClient.IsConnected)
                            {
                                // Each value is passed through SanitizeShellValue before it goes
                                // inside the double-quoted echo argument. The text closes that
                                // quote, redirects the block into /admin/bin/infifo and then reads
                                // /admin/bin/outfifo. The MAC address is the label text after "MAC
                                // Address: ", so a label without that prefix throws here and the
                                // catch below handles it.
                                string command = string.Format("setip\nHOSTNAME={0}\nDHCP={1}\nIPADDR={2}\nGATEWAY={3}\nNETMASK={4}\nDNS={5}\nDOMAIN={6}\nMACADDR={7}\nDEFAULT=y\" > /admin/bin/infifo; cat /admin/bin/outfifo;", SanitizeShellValue(NetworkNameEntry.Text), DHCPRadioButton.IsToggled ? "y" : "n", SanitizeShellValue(IPAddressEntry.Text), SanitizeShellValue(GatewayEntry.Text), SanitizeShellValue(SubnetMaskEntry.Text), SanitizeShellValue(dnsServers), SanitizeShellValue(DomainEntry.Text), SanitizeShellValue(MACAddressLabel.Text.Split(new string[] { "MAC Address: " }, StringSplitOptions.None)[1]));
                                // The same block is sent twice, the second time with auditProv in
                                // front of setip. Neither command's output is checked; success on
                                // this path is judged only by the session still being connected.
                                sshClient.RunCommand("echo -e \"" + command);
                                sshClient.RunCommand("echo -e \"auditProv " + command);
                            }
                            // With no connected session, nothing was sent and the page is closed
                            // after the alert, because this page never reconnects.
                            isSessionValid = sshClient != null && sshClient.IsConnected;
                            if (!isSessionValid)
                            {
                                forceGoBack = true;
                            }
                        }
                        catch (Exception) 
                        {
                            // The SSH error fields are updated as well, although only errorInfo is
                            // shown by this handler.
                            sshTitleError = "Error!";
                            sshError = "Problems while setting data on NVR";
                            isError = true;
                            errorInfo = "Problems while setting data on NVR";
                            forceGoBack = true; 
                        }
                    }

                });
                activityIndicator.Hide();
                // A successful change also closes the page, so it is not left showing settings the
                // device may have replaced.
                if (isSessionValid && !isError)
                {
                    forceGoBack = true;
                    await DisplayAlert("Success", "New IP set on NVR", "OK");
                }
                else
                {
                    await DisplayAlert("Error!", errorInfo, "OK");
                }
                // If CheckIfAlreadyTapped returns true the handler stops here. Otherwise it pops
                // the page or calls ResetTappedStatus.
                if (CheckIfAlreadyTapped())
                    return;
                if (forceGoBack)
                    await Navigation.PopAsync();
                else
                    ResetTappedStatus();
            };
        }

        /// <summary>
        /// Disconnects a session that is still connected when the page is collected, in addition to
        /// the disconnect in OnDisappearing.
        /// </summary>
        ~IPConfigurationPage()
        {
            if (sshClient != null && sshClient.IsConnected)
            {
                sshClient.Disconnect();
            }
        }
        /// <summary>
        /// Keeps only letters, digits and . , : _ - so a value cannot end the quoted echo argument
        /// or add other shell syntax. For example "my host;x" becomes "myhostx", and null becomes
        /// "".
        /// </summary>
        private String SanitizeShellValue(String value)
        {
            if (value == null)
                return "";
            return Regex.Replace(value, @"[^a-zA-Z0-9\.,:_-]", "");
        }
        /// <summary>
        /// Accepts 2 to 63 characters made of letters, digits and inner hyphens, starting and
        /// ending with a letter or digit. A single-character name such as "a" fails because the
        /// pattern needs at least two characters.
        /// </summary>
        private Boolean IsValidHostname(String value)
        {
            if (String.IsNullOrWhiteSpace(value))
                return false;
            return Regex.IsMatch(value, @"^[a-zA-Z0-9][a-zA-Z0-9-]{0,61}[a-zA-Z0-9]$");
        }
        private Boolean IsValidNetMask(string netmask = null)
        {
            if (netmask != null)
            {
                var octects = netmask.Split('.');
                if (octects.Length != 4)
                    return false;
                bool zero_found = false;
                for (int i = 0; i < octects.Length; i++)
                {
                    try
                    {
                        int octect = Convert.ToInt32(octects[i]);
                        if (octect > 255) { return false; }
                        for (int bit = 7; bit >= 0; bit -= 1)
                        {
                            int mask = 1 << bit;
                            if (((octect & mask) == mask) && zero_found) { return false; }
                            if ((octect & mask) == 0) { zero_found = true; }
                        }
                    }
                    catch (Exception)
                    {
                        return false;
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// IPAddress.TryParse accepts shortened forms such as "10.1" and also IPv6, so the
        /// four-part split limits input to full dotted IPv4.
        /// </summary>
        private Boolean IsValidAddress(string address, string netmask = null)
        {
            IPAddress inputAddress;
            if (!IPAddress.TryParse(address, out inputAddress))
                return false;
            if (address.Split('.').Length != 4)
                return false;
            return true;
        }
        /// <summary>
        /// Writes the element with no XML declaration, tab indentation and "\n" line breaks,
        /// returning the text that is posted to the device.
        /// </summary>
        private string SerializeXml(XElement doc)
        {
            XmlWriterSettings ws = new XmlWriterSettings();
            ws.OmitXmlDeclaration = true;
            ws.NewLineChars = "\n";
            ws.Indent = true;
            ws.IndentChars = "\t";
            ws.Encoding = Encoding.UTF8;
            StringBuilder sb = new StringBuilder();
            XmlWriter xw = XmlWriter.Create(sb, ws);
            doc.Save(xw);
            xw.Flush();
            xw.Close();
            return sb.ToString();
        }
        /// <summary>
        /// Appends a child element named name with a single value attribute and returns it. For
        /// example, AddXmlToken(ADDRESS, "NETMASK", "") adds &lt;NETMASK value=""/&gt;.
        /// </summary>
        private XElement AddXmlToken(XElement parent, string name, string value)
        {
            XElement element = new XElement(name);
            parent.Add(element);
            element.Add(new XAttribute("value", value));
            return element;
        }
        /// <summary>
        /// Compares every form field with the device values, edits only the changed parts of the
        /// NETWORKSETTINGS XML for the card at cardIndex, and posts the whole document back.
        /// Returns "" when nothing changed or the device replied with success; otherwise it returns
        /// an error message.
        /// </summary>
        private String SetRMPNetworkSetting(String networkDetails, AuditUtilities.ForNetworkInfo networkInfo, int cardIndex)
        {
            bool isNetworkName = false;
            bool isDHCPEnabled = false;
            bool isCardAddress = false;
            bool isCardNetmask = false;
            bool isCardGateway = false;
            bool isForceIpv4 = false;
            bool isDNSServer1 = false;
            bool isDNSServer2 = false;

            String errorInfo = "";
            String result = "";

            // One flag per field. isForceIpv4 tracks a change of the DNS-from-DHCP switch, and the
            // flags decide which XML sections below are touched.
            if (networkInfo.networkName != NetworkNameEntry.Text)
                isNetworkName = true;
            if (networkInfo.dhcpEnabled != DHCPRadioButton.IsToggled)
                isDHCPEnabled = true;
            if (networkInfo.ipAddress != IPAddressEntry.Text)
                isCardAddress = true;
            if (networkInfo.subnetMask != SubnetMaskEntry.Text)
                isCardNetmask = true;
            if (networkInfo.gateway != GatewayEntry.Text)
                isCardGateway = true;
            if (networkInfo.dhcpDnsEnabled != DHCP_DNSRadioButton.IsToggled)
                isForceIpv4 = true;
            if (networkInfo.dnsServer1 != DNS1Entry.Text)
                isDNSServer1 = true;
            if (networkInfo.dnsServer2 != DNS2Entry.Text)
                isDNSServer2 = true;

            // With nothing changed, no request is sent and the caller reports success.
            if (!isNetworkName && !isDHCPEnabled && !isCardAddress && !isCardNetmask && !isCardGateway && !isForceIpv4 && !isDNSServer1 && !isDNSServer2)
                return "";

            try
            {
                // If the root NETWORKSETTINGS element is missing, nothing is posted; result stays
                // "" and the generic error below is returned.
                XElement xdoc = XDocument.Parse(networkDetails).Element("NETWORKSETTINGS");

                if (xdoc != null)
                {
                    // While the device reports UPDATING true, the edit is refused so it does not
                    // overlap an update in progress.
                    if (xdoc.Element("UPDATING") != null && xdoc.Element("UPDATING").Attribute("value").Value == "true")
                    {
                        errorInfo = "The device is currently updating its network setting. Please retry.";
                        return errorInfo;
                    }
                    if (isNetworkName)
                    {
                        xdoc.Element("NAME").Attribute("value").Value = NetworkNameEntry.Text;
                    }

                    if (isDHCPEnabled || isCardAddress || isCardNetmask || isCardGateway || isForceIpv4 || isDNSServer1 || isDNSServer2)
                    {
                        int i = 0;
                        // Counts CARD elements until the one at cardIndex is reached, edits only
                        // that card, and stops with the break at the end.
                        foreach (XElement child2 in xdoc.Element("CARDS").Elements("CARD"))
                        {
                            if (i == cardIndex)
                            {
                                if (isDHCPEnabled)
                                {
                                    if (DHCPRadioButton.IsToggled)
                                    {
                                        child2.Element("DHCPENABLED").Attribute("value").Value = "true";
                                    }
                                    else
                                    {
                                        child2.Element("DHCPENABLED").Attribute("value").Value = "false";
                                    }
                                }

                                if (isCardAddress || isCardNetmask || isDHCPEnabled)
                                {
                                    // An empty ADDRESSES list gets a placeholder ADDRESS holding
                                    // empty ADDRESS and NETMASK tokens, so the assignments below
                                    // have elements to write to.
                                    if (child2.Element("ADDRESSES") != null && !child2.Element("ADDRESSES").Elements("ADDRESS").Any())
                                    {
                                        XElement ADDRESS = new XElement("ADDRESS");
                                        child2.Element("ADDRESSES").AddFirst(ADDRESS);
                                        AddXmlToken(ADDRESS, "ADDRESS", "");
                                        AddXmlToken(ADDRESS, "NETMASK", "");
                                    }
                                    if (child2.Element("ADDRESSES") != null && child2.Element("ADDRESSES").Elements("ADDRESS") != null)
                                    {
                                        if (isCardAddress && child2.Element("ADDRESSES").Elements("ADDRESS").ElementAt(0).Element("ADDRESS") != null)
                                            child2.Element("ADDRESSES").Elements("ADDRESS").ElementAt(0).Element("ADDRESS").Attribute("value").Value = IPAddressEntry.Text;
                                        if (isCardNetmask && child2.Element("ADDRESSES").Elements("ADDRESS").ElementAt(0).Element("NETMASK") != null)
                                            child2.Element("ADDRESSES").Elements("ADDRESS").ElementAt(0).Element("NETMASK").Attribute("value").Value = SubnetMaskEntry.Text;

                                        // STATIC_ADDRESSES is rebuilt each time from a deep copy
                                        // of ADDRESSES, so the ADDRESS children stay in ADDRESSES
                                        // while the static list gets its own copies.
                                        if (child2.Element("STATIC_ADDRESSES") != null)
                                            child2.Element("STATIC_ADDRESSES").Remove();
                                        XElement staticAddresses = new XElement("STATIC_ADDRESSES");

                                        if (child2.Element("ADDRESSES").Elements("ADDRESS") != null)
                                        {
                                            staticAddresses.Add(new XElement(child2.Element("ADDRESSES")).Elements("ADDRESS"));
                                        }
                                        child2.Add(staticAddresses);
                                        // With DHCP on, ADDRESSES is emptied after the copy, so
                                        // the entered values remain only in STATIC_ADDRESSES.
                                        if (DHCPRadioButton.IsToggled)
                                        {
                                            if (child2.Element("ADDRESSES") != null && child2.Element("ADDRESSES").HasElements)
                                                child2.Element("ADDRESSES").RemoveAll();
                                        }
                                    }
                                }

                                // Gateways follow the same steps as addresses: add a placeholder
                                // if needed, write the first entry, rebuild STATIC_GATEWAYS, and
                                // clear GATEWAYS when DHCP is on.
                                if (isCardGateway || isDHCPEnabled)
                                {
                                    if (child2.Element("GATEWAYS") != null && !child2.Element("GATEWAYS").Elements("GATEWAY").Any())
                                    {
                                        XElement GATEWAY = new XElement("GATEWAY");
                                        child2.Element("GATEWAYS").AddFirst(GATEWAY);
                                        AddXmlToken(GATEWAY, "ADDRESS", "");
                                    }
                                    if (child2.Element("GATEWAYS") != null && child2.Element("GATEWAYS").Elements("GATEWAY") != null
                                        && child2.Element("GATEWAYS").Elements("GATEWAY").ElementAt(0).Element("ADDRESS") != null)
                                        child2.Element("GATEWAYS").Elements("GATEWAY").ElementAt(0).Element("ADDRESS").Attribute("value").Value = GatewayEntry.Text;
                                    if (child2.Element("STATIC_GATEWAYS") != null)
                                        child2.Element("STATIC_GATEWAYS").Remove();
                                    XElement staticGateways = new XElement("STATIC_GATEWAYS");

                                    if (child2.Element("GATEWAYS").Elements("GATEWAY") != null)
                                    {
                                        staticGateways.Add(new XElement(child2.Element("GATEWAYS")).Elements("GATEWAY"));
                                    }
                                    child2.Add(staticGateways);

                                    if (DHCPRadioButton.IsToggled)
                                    {
                                        if (child2.Element("GATEWAYS") != null && child2.Element("GATEWAYS").HasElements)
                                            child2.Element("GATEWAYS").RemoveAll();
                                    }
                                }

                                // A DHCP change also enters this block, so STATIC_DNS is rebuilt
                                // and the DNS list is cleared or kept even when the DNS fields did
                                // not change.
                                if (isDNSServer1 || isDNSServer2 || isForceIpv4 || isDHCPEnabled)
                                {
                                    // USEDHCP is written only when the DNS-from-DHCP switch
                                    // changed and the element exists.
                                    if (isForceIpv4 && child2.Element("DNSSERVERS") != null && child2.Element("DNSSERVERS").Element("USEDHCP") != null)
                                    {
                                        if (DHCP_DNSRadioButton.IsToggled)
                                            child2.Element("DNSSERVERS").Element("USEDHCP").Attribute("value").Value = "true";
                                        else
                                            child2.Element("DNSSERVERS").Element("USEDHCP").Attribute("value").Value = "false";
                                    }

                                    if (isDNSServer1 || isDNSServer2 || isForceIpv4)
                                    {
                                        // With no DNSSERVER entries, one empty entry is added, and
                                        // a second only when both DNS fields changed. With exactly
                                        // one entry, a second is added when DNS2 changed.
                                        if (child2.Element("DNSSERVERS") != null && !child2.Element("DNSSERVERS").Elements("DNSSERVER").Any())
                                        {
                                            XElement DNSSERVER = new XElement("DNSSERVER");
                                            child2.Element("DNSSERVERS").AddFirst(DNSSERVER);
                                            AddXmlToken(DNSSERVER, "ADDRESS", "");
                                            if (isDNSServer1 && isDNSServer2)
                                            {
                                                XElement DNSSERVER2 = new XElement("DNSSERVER");
                                                DNSSERVER.AddAfterSelf(DNSSERVER2);
                                                AddXmlToken(DNSSERVER2, "ADDRESS", "");
                                            }

                                        }
                                        else if (child2.Element("DNSSERVERS") != null && child2.Element("DNSSERVERS").Elements("DNSSERVER").Count() == 1)
                                        {
                                            if (isDNSServer2)
                                            {
                                                XElement DNSSERVER2 = new XElement("DNSSERVER");
                                                child2.Element("DNSSERVERS").Elements("DNSSERVER").ElementAt(0).AddAfterSelf(DNSSERVER2);
                                                AddXmlToken(DNSSERVER2, "ADDRESS", "");
                                            }

                                        }
                                    }
                                    if (child2.Element("DNSSERVERS") != null && child2.Element("DNSSERVERS").Elements("DNSSERVER") != null)
                                    {

                                        // The first slot takes DNS1 when it changed. If only DNS2
                                        // changed and there is a single slot, DNS2 goes into the
                                        // first slot and its flag is cleared so it is not written
                                        // again below. For example, a device with no DNS servers
                                        // and only DNS2 filled in ends up with one DNSSERVER
                                        // holding the DNS2 value.
                                        if (isDNSServer1 || (isDNSServer2 && child2.Element("DNSSERVERS").Elements("DNSSERVER").Count() == 1))
                                        {
                                            if (child2.Element("DNSSERVERS").Elements("DNSSERVER").ElementAt(0) != null
                                                && child2.Element("DNSSERVERS").Elements("DNSSERVER").ElementAt(0).Element("ADDRESS") != null)
                                            {
                                                string address = "";
                                                if (isDNSServer1)
                                                    address = DNS1Entry.Text;
                                                else if (isDNSServer2)
                                                {
                                                    address = DNS2Entry.Text;
                                                    isDNSServer2 = false;
                                                }

                                                child2.Element("DNSSERVERS").Elements("DNSSERVER").ElementAt(0).Element("ADDRESS").Attribute("value").Value = address;
                                            }
                                        }
                                        // Writes DNS2 into the second DNSSERVER entry, which the
                                        // steps above added when DNS2 changed.
                                        if (isDNSServer2 && child2.Element("DNSSERVERS").Elements("DNSSERVER").ElementAt(1) != null
                                            && child2.Element("DNSSERVERS").Elements("DNSSERVER").ElementAt(1).Element("ADDRESS") != null)
                                        {
                                            child2.Element("DNSSERVERS").Elements("DNSSERVER").ElementAt(1).Element("ADDRESS").Attribute("value").Value = DNS2Entry.Text;
                                        }
                                    }
                                    // STATIC_DNS is rebuilt from a deep copy of the current
                                    // DNSSERVER entries, the same way as addresses and gateways.
                                    if (child2.Element("STATIC_DNS") != null)
                                        child2.Element("STATIC_DNS").Remove();
                                    XElement staticDNSes = new XElement("STATIC_DNS");
                                    if (child2.Element("DNSSERVERS").Elements("DNSSERVER") != null && child2.Element("DNSSERVERS").Elements("DNSSERVER").Count() > 0)
                                    {
                                        staticDNSes.Add(new XElement(child2.Element("DNSSERVERS")).Elements("DNSSERVER"));
                                    }
                                    child2.Add(staticDNSes);

                                    // When DNS comes from DHCP, the DNSSERVER entries are removed
                                    // and the copies in STATIC_DNS keep the entered values.
                                    if (DHCP_DNSRadioButton.IsToggled && child2.Element("DNSSERVERS") != null && child2.Element("DNSSERVERS").HasElements)
                                        child2.Element("DNSSERVERS").Elements("DNSSERVER").Remove();

                                }
                                break;
                            }
                            i++;
                        }
                    }
                    // The document is posted only with a session string containing "sessionId".
                    // Without one, result stays "" and the generic error is returned.
                    if (AuditUtilities.MainDeviceSession != "" && AuditUtilities.MainDeviceSession.Contains("sessionId"))
                    {
                        string resultPOST = SerializeXml(xdoc);
                        Console.WriteLine("Updated ip settings:" + resultPOST);
                        String responseResult = "";
                        // The serialized XML is sent with the session through the platform
                        // IStreamService to the networksettings post URL, and the raw reply text
                        // becomes result.
                        object response = (String)DependencyService.Get<IStreamService>().HttpGet("https://" + mainUrl + ":" + App.provisioningHttpsPort + "/rawdevice/post?object=networksettings", AuditUtilities.MainDeviceSession,
                        "", "", resultPOST, 15000, false, "", "application/octet-stream", false);
                        if (response != null)
                        {
                            responseResult = (String)response;
                            Console.WriteLine("Updated IP Settings result: " + responseResult);
                        }
                        result = responseResult;
                    }
                }
            }
            catch (Exception e) 
            {
                Console.WriteLine("Exception while getting xaml value from networksetting:"+e.Message);
                errorInfo = "Problem while sending updated network setting to NVR.";
            }
            // Success is recognized only when the reply text contains "<success>true". Any other
            // reply, an empty one included, is treated as a failure.
            if (result.Contains("<success>true"))
                return "";
            else
            {
                // A specific message set earlier, such as the updating notice or the exception
                // text, is kept instead of the generic one.
                if (errorInfo == "")
                    errorInfo = "Problem while sending updated network setting to NVR.";
                return errorInfo;
            }
        }
        /// <summary>
        /// Fetches the raw networksettings XML. Returns "" when there is no session, no response,
        /// or a body without NETWORKSETTINGS, and the caller treats "" as failure.
        /// </summary>
        private String GetRMPNetworkSetting()
        {
            String result = "";
            if (AuditUtilities.MainDeviceSession != "" && AuditUtilities.MainDeviceSession.Contains("sessionId"))
            {
                object response = (String)DependencyService.Get<IStreamService>().HttpGet("https://" + mainUrl + ":" + App.provisioningHttpsPort + "/rawdevice/get?object=networksettings", AuditUtilities.MainDeviceSession,
                "", "", "", 15000, false, "", "text/xml", false);
                if (response != null)
                {
                    result = (String)response;
                    Console.WriteLine("IP Settings: " + result);
                    if (!result.Contains("NETWORKSETTINGS"))
                        result = "";
                }
            }
            return result;
        }

        /// <summary>
        /// On the first appearance it adjusts the layout and loads the current settings over HTTPS
        /// or SSH. Any load or parse failure shows an alert and pops the page.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            if (firstTimeAppearing)
            {
                if (DeviceUtility.DeviceFamily == DeviceFamily.Android)
                {
                    BottomLayoutParent.BackgroundColor = Color.Black;
                }

                // The button is widened to 1.4 times its measured width, for example from 100 to
                // 140. This is done only on the first appearance, so the width does not keep
                // growing.
                double activeButtonWidth = SetIPButton.Width;
                SetIPButton.WidthRequest = activeButtonWidth * 1.4;
                if (activityIndicator == null)
                    activityIndicator = UserDialogs.Instance.Loading("Please wait...", null, null, true);
                else
                {
                    activityIndicator.Title = "Please wait...";
                    activityIndicator.Show();
                }
                String showIPInformation = "";
                // RMP recorders get a disabled domain field, a visible DNS-from-DHCP switch, and
                // DNS entries whose BindingContext is that switch.
                if (DeviceUtility.IsRMPRecorder(recorderSeries))
                {
                    DomainEntry.IsEnabled = false;
                    DHCP_DNSRadioButton.IsVisible = true;
                    DHCP_DNSLabel.IsVisible = true;
                    DNS1Entry.BindingContext = DHCP_DNSRadioButton;
                    DNS2Entry.BindingContext = DHCP_DNSRadioButton;
                    // DNS from DHCP is turned off whenever DHCP is off, which matches the rule in
                    // DHCPRadioButton_Toggled.
                    if (!DHCPRadioButton.IsToggled)
                        DHCP_DNSRadioButton.IsToggled = false;
                    // Removing the handler before adding it keeps a single subscription.
                    DHCPRadioButton.Toggled -= DHCPRadioButton_Toggled;
                    DHCPRadioButton.Toggled += DHCPRadioButton_Toggled;

                    AuditUtilities.ForNetworkInfo networkInfo = null;
                    if (AuditUtilities.MainDeviceSession != "" && AuditUtilities.MainDeviceSession.Contains("sessionId"))
                    {
                        // This is the same request as GetRMPNetworkSetting, awaited on a pool
                        // thread so the UI thread is not blocked.
                        object response = await Task.Run(() => (String)DependencyService.Get<IStreamService>().HttpGet("https://" + mainUrl + ":" + App.provisioningHttpsPort + "/rawdevice/get?object=networksettings", AuditUtilities.MainDeviceSession,
                        "", "", "", 15000, false, "", "text/xml", false));
                        String result = "";
                        if (response != null)
                        {
                            result = (String)response;
                            Console.WriteLine("IP Settings: " + result);
                            if (!result.Contains("NETWORKSETTINGS"))
                                result = "";
                        }

                        if (result != "")
                            networkInfo = AuditUtilities.ParseRMPNetworkDetails(result, 0);
                    }
                    activityIndicator.Hide();
                    // An empty network name is treated as a failed load, the same as having no
                    // network info.
                    if (networkInfo != null && networkInfo.networkName != "")
                    {
                        int hasParsingError = 0;
                        try
                        {
                            // DHCPRadioButton is set before DHCP_DNSRadioButton because turning
                            // DHCP off makes the toggled handler clear the DNS switch. The
                            // device's DNS-from-DHCP value is assigned afterwards so it is not
                            // lost.
                            DHCPRadioButton.IsToggled = networkInfo.dhcpEnabled;
                            IPAddressEntry.Text = networkInfo.ipAddress;
                            GatewayEntry.Text = networkInfo.gateway;
                            SubnetMaskEntry.Text = networkInfo.subnetMask;
                            MACAddressLabel.Text = "MAC Address: " + networkInfo.macAddress;
                            NetworkNameEntry.Text = networkInfo.networkName;
                            DomainEntry.Text = networkInfo.domain;
                            DHCP_DNSRadioButton.IsToggled = networkInfo.dhcpDnsEnabled;
                            DNS1Entry.Text = networkInfo.dnsServer1;
                            DNS2Entry.Text = networkInfo.dnsServer2;
                        }
                        catch (Exception) { hasParsingError = 1; }
                        if (hasParsingError == 1)
                        {
                            await DisplayAlert("Error!", "Problems while parsing data from NVR", "OK");
                            if (CheckIfAlreadyTapped())
                                return;
                            await Navigation.PopAsync();
                        }

                    }
                    else
                    {
                        await DisplayAlert("Connection Error", "Problems while connecting to the NVR, plesae verify the connection status", "OK");
                        if (CheckIfAlreadyTapped())
                            return;
                        await Navigation.PopAsync();
                    }
                }
                else
                {
                    await Task.Run(() =>
                    {
                        try
                        {
                            if (sshClient != null)
                            {
                                // Runs showip on the device through the session opened in the
                                // constructor, and stores its output for parsing on the UI thread.
                                String showIpCommand = "./showip";
                                showIPInformation = sshClient.RunCommand(showIpCommand).Result;
                            }
                        }
                        catch (Exception) 
                        {
                            sshTitleError = "Connection Error!";
                            sshError = "Problems while connecting to the NVR, please verify the connection status";
                        }
                    });
                    activityIndicator.Hide();
                    // Parsing happens only with non-empty output and a session that is still
                    // connected. Otherwise the stored SSH error from the constructor or the catch
                    // is shown.
                    if (showIPInformation != "" && sshClient != null && sshClient.IsConnected)
                    {
                        int hasParsingError = 0;
                        try
                        {
                            showIPInformation = showIPInformation.ToLower().Split(new string[] { "camera ethernet port" }, StringSplitOptions.None)[0];
                            DHCPRadioButton.IsToggled = showIPInformation.Contains("using dhcp");
                            IPAddressEntry.Text = (showIPInformation.Split(new string[] { "ip address: " }, StringSplitOptions.None)[1]).Split('\n')[0];
                            GatewayEntry.Text = showIPInformation.Split(new string[] { "gateway: " }, StringSplitOptions.None)[1].Split('\n')[0];
                            SubnetMaskEntry.Text = showIPInformation.Split(new string[] { "netmask: " }, StringSplitOptions.None)[1].Split('\n')[0];
                            MACAddressLabel.Text = "MAC Address: " + showIPInformation.Split(new string[] { "hw address: " }, StringSplitOptions.None)[1].Split('\n')[0];
                            NetworkNameEntry.Text = showIPInformation.Split(new string[] { "network name: " }, StringSplitOptions.None)[1].Split('\n')[0];
                            DomainEntry.Text = showIPInformation.Split(new string[] { "domain: " }, StringSplitOptions.None)[1].Split('\n')[0];
                            // The DNS line is split on commas. The first part fills DNS1 and a
                            // second part, if present, fills DNS2.
                            string[] dnsServers = showIPInformation.Split(new string[] { "dns servers: " }, StringSplitOptions.None)[1].Split('\n')[0].Split(new char[] { ',' });
                            DNS1Entry.Text = dnsServers[0];
                            DNS2Entry.Text = dnsServers.Length > 1 ? dnsServers[1] : "";
                        }
                        catch (Exception) { hasParsingError = 1; }
                        if (hasParsingError == 1)
                        {
                            await DisplayAlert("Error!", "Problems while parsing data from NVR", "OK");
                            if (CheckIfAlreadyTapped())
                                return;
                            await Navigation.PopAsync();
                        }

                    }
                    else
                    {
                        await DisplayAlert(sshTitleError, sshError, "OK");
                        if (CheckIfAlreadyTapped())
                            return;
                        await Navigation.PopAsync();
                    }
                }
            }
            // After the first run the page loads nothing more on appearing, and the scroll
            // indicator is set to always show.
            firstTimeAppearing = false;
            MainScrollView.VerticalIndicator = ScrollBarVisibility.Always;
        }
        /// <summary>
        /// Closes the SSH session whenever the page disappears. Nothing reconnects it, so a later
        /// SetIP on this page finds no session and closes the page.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            if (sshClient != null && sshClient.IsConnected)
            {
                sshClient.Disconnect();
            }
        }
        /// <summary>
        /// Keeps DNS-from-DHCP off whenever DHCP is switched off. Switching DHCP on leaves the DNS
        /// switch as it was.
        /// </summary>
        void DHCPRadioButton_Toggled(object sender, ToggledEventArgs e)
        {
            Console.WriteLine("DHCPRadioButton toggle to:"+e.Value.ToString());
            if (!e.Value)
            {
                DHCP_DNSRadioButton.IsToggled = false;
            }
        }

    }
}
