/*
 * Runs the app's Provisioning screens end to end against the recorder that Phone starts once for
 * all tests. Each test opens Provisioning from the home menu, answers the password popup, and taps
 * rows and buttons on the app's main thread. It then checks both the alerts the log printed and
 * the recorder's own properties. Helpers wait on printed lines, and two "loading hidden:
 * Gathering" lines mark that Provisioning has read the recorder again. Tests run one at a time on
 * one shared recorder, so Dispose restores the recorder settings the tests change and brings the
 * app back to home.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using PritaRo.SourceCode.AuditReport;
using Xamarin.Forms;
using Xunit;

namespace PritaRo.Tests
{
    /// <summary>
    /// xUnit makes a new instance for each test and calls Dispose after it, so every test after the
    /// first starts from the recorder values Dispose sets.
    /// </summary>
    public class ProvisioningTests : IDisposable
    {
        /// <summary>
        /// The same recorder object serves every test; it is started on first use through the Lazy
        /// behind Phone.Recorder, and changes made here persist into later tests unless Dispose
        /// undoes them.
        /// </summary>
        readonly StandIn.Recorder.Recorder nvr = Phone.Recorder;

        /// <summary>Puts back the recorder's state that these tests change.</summary>
        public void Dispose()
        {
            // Login types nvr.Password, so this reset matters after
            // ASetsecureThatCouldNotBeSetIsNotReportedAsEnabled sets the password to "changed".
            nvr.Password = "Str0ng-pass";
            nvr.SecureActive = false;
            // The chained assignment empties both the admin and the viewer password.
            nvr.SecureAdminPassword = nvr.SecureViewerPassword = "";
            nvr.SecureUntil = null;
            nvr.HostName = "NVR-0001234";
            nvr.Ip = "192.168.1.50";
            nvr.Dhcp = nvr.DnsFromDhcp = false;
            nvr.Dns = new List<string> { "192.168.1.1" };
            nvr.EsmRegistered = false;
            nvr.EsmAddress = nvr.EsmStationId = "";
            // CES registration is undone through a method of the recorder rather than through a
            // property.
            nvr.UnregisterCes();
            // Home either waits past the splash and EULA or pops to the root, so the app is left
            // on its home page.
            Phone.Home();
        }

        /// <summary>Opens Provisioning for this product on the recorder's Wi-Fi and answers the password popup with the recorder's password.</summary>
        ProvisioningMain Provisioning(string product = "Recorder;8000 Series;8516;;")
        {
            // App.provisioningPass holds the password Provisioning accepted, as the wrong-password
            // test checks; clearing it keeps a password from an earlier test out of this one.
            Phone.OnMain(() => App.provisioningPass = "");
            // Open stores the product, restarts the app, then taps "Install and Upgrade" and
            // "Provisioning", waiting each time for the page to change; the cast throws if the
            // last page is not ProvisioningMain.
            var page = (ProvisioningMain)Phone.Open(product, "Install and Upgrade", "Provisioning");
            Login(page, nvr.Password);
            return page;
        }

        /// <summary>
        /// Types the password into the popup and taps OK, then waits for two Gathering lines
        /// printed after the tap. If they never come, Printed gives up after 30 s without throwing,
        /// so later asserts are what fail.
        /// </summary>
        static void Login(ProvisioningMain page, string password)
        {
            var popup = Phone.OnMain(() => page.FindByName<View>("PopupLayout"));
            // The predicate ignores the page, so WaitFor serves here as a 20 s poll. It ends once
            // the popup is visible and fully opaque, that is, once its fade-in is over.
            Phone.WaitFor(p => Phone.OnMain(() => popup.IsVisible && popup.Opacity == 1));
            Phone.Printed(() =>
            {
                // Entries belong to the main thread, so their Text is set through OnMain.
                Phone.OnMain(() => page.FindByName<Entry>("PasswordEntry").Text = password);
                Phone.Tap(page, "OK");
            }, l => l.Count(x => x.StartsWith("loading hidden: Gathering")) >= 2);
        }

        /// <summary>Taps the Provisioning menu row with this name; returns what was printed until the condition holds.</summary>
        static List<string> Row(ProvisioningMain page, string name, Func<List<string>, bool> done) => Phone.Printed(() => Phone.OnMain(() =>
        {
            // Provisioning's menu is an OptionList of SourceListObject items matched on text.
            // Phone.SelectRow expects a ListView of FunctionsList items, so it cannot be used
            // here.
            var list = page.FindByName<OptionList>("SelectionListView");
            // First throws InvalidOperationException when no row has this name.
            list.SelectedItem = ((IEnumerable<SourceListObject>)list.ItemsSource).First(o => o.text == name);
            return 0;
        }), done);

        /// <summary>Opens the menu row's page and waits until it has read the recorder (the condition on the page holds).</summary>
        static T Open<T>(ProvisioningMain page, string row, Func<T, bool> loaded) where T : Page
        {
            // The page prints "page: PritaRo." and its type name when shown. For T =
            // IPConfigurationPage, the wait ends on a line starting "page:
            // PritaRo.IPConfigurationPage".
            Row(page, row, l => l.Any(x => x.StartsWith("page: PritaRo." + typeof(T).Name)));
            // The page is shown before it has read the recorder, so loaded(opened) is polled on
            // the main thread for up to 20 s after it appears.
            var opened = (T)Phone.WaitFor(p => p is T);
            Phone.WaitFor(p => Phone.OnMain(() => loaded(opened)));
            return opened;
        }

        /// <summary>
        /// Taps the button; returns the alert it leads to (the count-th one), once the page is left
        /// and Provisioning has read the recorder again.
        /// </summary>
        static string Tap(Page page, string button, int count = 1) =>
            Phone.Printed(() => Phone.Tap(page, button), l => l.Count(x => x.StartsWith("alert:")) >= count && l.Count(x => x.StartsWith("loading hidden: Gathering")) >= 2)
                .Where(x => x.StartsWith("alert:")).Last();

        /// <summary>
        /// FindByName&lt;T&gt; only chooses the lookup; the result comes from the element's runtime
        /// type. A null or any type other than Label, Entry or Button falls to `_` and gives null.
        /// </summary>
        static string Text<T>(Page page, string name) where T : Element => Phone.OnMain(() => page.FindByName<T>(name) switch
        {
            Label label => label.Text,
            Entry entry => entry.Text,
            Button button => button.Text,
            _ => null
        });

        /// <summary>
        /// Sets Text directly on the main thread, with no focus or keyboard events.
        /// </summary>
        static void Type(Page page, string entry, string text) => Phone.OnMain(() => page.FindByName<Entry>(entry).Text = text);

        /// <summary>
        /// The wrong password must bring the popup back. A second Login with the right one must
        /// hide it and show the recorder's menu.
        /// </summary>
        [Fact]
        public void AWrongPasswordAsksAgainAndTheRightOneOpensTheMenu()
        {
            Phone.OnMain(() => App.provisioningPass = "");
            var page = (ProvisioningMain)Phone.Open("Recorder;8000 Series;8516;;", "Install and Upgrade", "Provisioning");
            Login(page, "wrong");
            var popup = Phone.OnMain(() => page.FindByName<View>("PopupLayout"));
            // Reappearing means visible and fully opaque again; the label then carries the retry
            // message.
            Phone.WaitFor(p => Phone.OnMain(() => popup.IsVisible && popup.Opacity == 1));
            Assert.Equal("Password incorrect. Please retry.", Text<Label>(page, "PasswordLabel"));

            Login(page, nvr.Password);
            Assert.False(Phone.OnMain(() => popup.IsVisible));
            Assert.Equal(nvr.Password, App.provisioningPass);
            Assert.Equal("Connected to Wi-Fi: MN66", Text<Label>(page, "WiFiLabel"));
            // These six rows are the menu for the default 8000 Series product.
            Assert.Equal(new[] { "NVR Information", "IP Configuration", "Enable Setsecure", "ESM Management", "CES Management", "SSH Terminal" },
                Phone.OnMain(() => ((IEnumerable<SourceListObject>)page.FindByName<OptionList>("SelectionListView").ItemsSource).Select(o => o.text).ToArray()));
        }

        [Fact]
        public void SetsecureIsEnabledOnTheRecorderAndThenSaidToBeOn()
        {
            var page = Provisioning();
            // "alert: Enabling Setsecure" does not start with "alert: Setsecure", so the
            // confirmation alert does not end the wait; the wait ends at "alert: Setsecure
            // Enabled".
            var lines = Row(page, "Enable Setsecure", l => l.Any(x => x.StartsWith("alert: Setsecure")));
            Assert.Contains(lines, l => l.StartsWith("alert: Enabling Setsecure"));
            Assert.Contains(lines, l => l.StartsWith("alert: Setsecure Enabled | Setsecure is now enabled for 1 hour"));
            Assert.True(nvr.SetsecureOn);
            // Setsecure holds the recorder's own admin password for the admin and the viewer, no fixed one.
            Assert.Equal(new[] { nvr.Password, nvr.Password }, new[] { nvr.SecureAdminPassword, nvr.SecureViewerPassword });

            // A second tap finds Setsecure already on, and the alert says so instead of enabling
            // it again.
            lines = Row(page, "Enable Setsecure", l => l.Any(x => x.StartsWith("alert: Setsecure")));
            Assert.Contains(lines, l => l.StartsWith("alert: Setsecure Enabled | Setsecure is already enabled on the selected NVR"));
        }

        [Fact]
        public void ASetsecureThatCouldNotBeSetIsNotReportedAsEnabled()
        {
            var page = Provisioning();
            // The recorder's password changes while the user is asked to confirm, so the command can't be sent.
            Action<string> change = line => { if (line.StartsWith("alert: Enabling Setsecure")) nvr.Password = "changed"; };
            // Phone's Log.Printed is this same StandIn.Log. The password therefore changes at the
            // moment the confirmation alert is printed, before the confirmation is answered.
            StandIn.Log.Printed += change;
            try
            {
                // Two alerts are expected: the confirmation, then the connection error.
                var lines = Row(page, "Enable Setsecure", l => l.Count(x => x.StartsWith("alert:")) >= 2);
                Assert.StartsWith("alert: Connection Error! | Problems while connecting to the NVR", lines.Last(l => l.StartsWith("alert:")));
            }
            finally { StandIn.Log.Printed -= change; }
            // The recorder password is left as "changed" here; Dispose puts it back.
            Assert.False(nvr.SetsecureOn);
        }

        [Fact]
        public void NvrInformationShowsTheRecordersVersionModelSerialAndPorts()
        {
            var page = Provisioning();
            var alert = Row(page, "NVR Information", l => l.Any(x => x.StartsWith("alert:"))).Last(l => l.StartsWith("alert:"));
            // The 8000 Series information alert lists the build, version, serial number and the
            // recorder's HTTP port.
            Assert.StartsWith("alert: NVR Information | Command Agent: " + nvr.Build, alert);
            Assert.Contains("Unit Software: " + nvr.Version, alert);
            Assert.Contains("Serial Number: " + nvr.Serial, alert);
            Assert.Contains("First TCP port: " + nvr.HttpPort, alert);
        }

        [Fact]
        public void AnRmpRecordersInformationComesFromItsInfoPageAndDetails()
        {
            // X1216R tests first put the recorder in Setsecure mode, with its admin password equal
            // to the login password.
            nvr.SecureActive = true;
            nvr.SecureAdminPassword = nvr.Password;
            var page = Provisioning("Recorder;X-Series;X1216R;;");
            Assert.Equal("NVR Serial: " + nvr.Serial, Text<Label>(page, "NVRSerialLabel"));
            var alert = Row(page, "NVR Information", l => l.Any(x => x.StartsWith("alert:"))).Last(l => l.StartsWith("alert:"));
            Assert.StartsWith("alert: NVR Information | ", alert);
            // For this product, the alert lays out name/value pairs with tabs, in the order build,
            // software version, model.
            Assert.Matches(@"Command Agent \t" + nvr.Build + @"\s+Unit Software\s+\t" + nvr.Version + @"\s+Unit Model\s+\t" + nvr.ModelName, alert);
            // This product's information also carries the agent's HTTPS port.
            Assert.Contains("Command HttpsPort: " + nvr.AgentHttpsPort, alert);
        }

        [Fact]
        public void IpConfigurationReadsTheRecordersSettingsAndAStaticChangeIsReadBack()
        {
            var page = Provisioning();
            // The IP address entry stays null until the page has read the recorder's settings.
            var ip = Open<IPConfigurationPage>(page, "IP Configuration", p => p.FindByName<Entry>("IPAddressEntry").Text != null);
            Assert.Equal(nvr.Ip, Text<Entry>(ip, "IPAddressEntry"));
            // The network name is shown in lowercase, so the host name is compared lowercased.
            Assert.Equal(nvr.HostName.ToLower(), Text<Entry>(ip, "NetworkNameEntry"));
            Assert.Equal("MAC Address: " + nvr.Mac, Text<Label>(ip, "MACAddressLabel"));
            // DHCP shows off, matching the Dhcp = false that Dispose sets.
            Assert.False(Phone.OnMain(() => ip.FindByName<Switch>("DHCPRadioButton").IsToggled));

            Type(ip, "IPAddressEntry", "192.168.1.77");
            Type(ip, "DNS2Entry", "8.8.4.4");
            // Tap returns the last alert once one alert and two Gathering lines are printed.
            Assert.StartsWith("alert: Success | New IP set on NVR", Tap(ip, "Set IP Configuration"));
            Assert.Equal("192.168.1.77", nvr.Ip);
            // DNS2 becomes the second server after the existing 192.168.1.1.
            Assert.Equal(new[] { "192.168.1.1", "8.8.4.4" }, nvr.Dns);

            // Reopening the page reads the values back from the recorder.
            ip = Open<IPConfigurationPage>(page, "IP Configuration", p => p.FindByName<Entry>("IPAddressEntry").Text != null);
            Assert.Equal("192.168.1.77", Text<Entry>(ip, "IPAddressEntry"));
            Assert.Equal("8.8.4.4", Text<Entry>(ip, "DNS2Entry"));
        }

        [Fact]
        public void IpConfigurationSwitchesTheRecorderToDhcp()
        {
            var page = Provisioning();
            var ip = Open<IPConfigurationPage>(page, "IP Configuration", p => p.FindByName<Entry>("IPAddressEntry").Text != null);
            // Toggling the switch stands for the user choosing DHCP.
            Phone.OnMain(() => ip.FindByName<Switch>("DHCPRadioButton").IsToggled = true);
            Assert.StartsWith("alert: Success", Tap(ip, "Set IP Configuration"));
            Assert.True(nvr.Dhcp);
            ip = Open<IPConfigurationPage>(page, "IP Configuration", p => p.FindByName<Entry>("IPAddressEntry").Text != null);
            Assert.True(Phone.OnMain(() => ip.FindByName<Switch>("DHCPRadioButton").IsToggled));
        }

        [Fact]
        public void AnRmpRecordersIpConfigurationSavesAChangeOfTheDnsFromDhcpSwitchAlone()
        {
            nvr.SecureActive = true;
            nvr.SecureAdminPassword = nvr.Password;
            var page = Provisioning("Recorder;X-Series;X1216R;;");
            var ip = Open<IPConfigurationPage>(page, "IP Configuration", p => p.FindByName<Entry>("IPAddressEntry").Text != null);
            Assert.Equal(nvr.Ip, Text<Entry>(ip, "IPAddressEntry"));
            // The switch starts off, matching the DnsFromDhcp = false that Dispose sets.
            Assert.False(Phone.OnMain(() => ip.FindByName<Switch>("DHCP_DNSRadioButton").IsToggled));

            Phone.OnMain(() => ip.FindByName<Switch>("DHCP_DNSRadioButton").IsToggled = true);
            Assert.StartsWith("alert: Success | New IP set on NVR", Tap(ip, "Set IP Configuration"));
            Assert.True(nvr.DnsFromDhcp);
            Assert.Equal("192.168.1.50", nvr.Ip);

            // While a recorder that doesn't answer is asked for its settings, the screen still takes input.
            var silent = new TcpListener(nvr.Address, 0);
            // The listener takes connections on the recorder's address at a port the OS picks, but
            // never answers them.
            silent.Start();
            // The real port is saved so the finally block can put it back.
            string port = App.provisioningHttpsPort, silentPort = ((IPEndPoint)silent.LocalEndpoint).Port.ToString();
            // When the IP page is printed, the app's provisioning HTTPS port is pointed at the
            // silent listener, so the page's read goes there.
            Action<string> mute = line => { if (line.StartsWith("page: PritaRo.IPConfigurationPage")) App.provisioningHttpsPort = silentPort; };
            StandIn.Log.Printed += mute;
            try
            {
                // The condition is already true after the tap, so Row returns right away instead
                // of waiting for printed lines.
                Row(page, "IP Configuration", l => true);
                var asked = silent.AcceptTcpClientAsync();
                // Up to 20 s are allowed for the app to connect to the silent port.
                Assert.True(asked.Wait(20000));
                // OnMain runs on another task. Were the main loop stuck on the silent connection,
                // the 5 s wait would fail rather than hang the test thread.
                Assert.True(Task.Run(() => Phone.OnMain(() => true)).Wait(5000));
                // The real port is restored before the connection is closed, so anything read
                // after the failure goes to the real recorder.
                Phone.OnMain(() => App.provisioningHttpsPort = port);
                // Closing the connection ends the pending read; the wait then runs until Gathering
                // is printed twice.
                Phone.Printed(() => asked.Result.Close(), l => l.Count(x => x.StartsWith("loading hidden: Gathering")) >= 2);

                // Leaving Provisioning logs out of such a recorder without holding up the screen either.
                Phone.OnMain(() => App.provisioningHttpsPort = silentPort);
                // The pop is started and not awaited, because its logout may wait on the silent
                // listener.
                _ = Task.Run(() => Phone.OnMain(() => page.Navigation.PopAsync()));
                // This second connection is the logout.
                asked = silent.AcceptTcpClientAsync();
                Assert.True(asked.Wait(20000));
                Assert.True(Task.Run(() => Phone.OnMain(() => true)).Wait(5000));
                asked.Result.Close();
            }
            finally
            {
                // The handler, the port and the listener are restored even when an assert above
                // fails.
                StandIn.Log.Printed -= mute;
                Phone.OnMain(() => App.provisioningHttpsPort = port);
                silent.Stop();
            }
        }

        [Fact]
        public void EsmRegistrationRegistersAndUnregistersTheRecorder()
        {
            var page = Provisioning();
            // The status label has text once the page has read the recorder.
            var esm = Open<ESMConfigurationPage>(page, "ESM Management", p => p.FindByName<Label>("ESMStatusLabel").Text != null);
            Assert.Equal("ESM Status: Not Registered with ESM", Text<Label>(esm, "ESMStatusLabel"));
            // The hardware ID is shown lowercased.
            Assert.Equal("Hardware ID: " + nvr.HardwareId.ToLower(), Text<Label>(esm, "HardwareIDLabel"));
            Type(esm, "ESMServerAddressEntry", "esm.example");
            Type(esm, "AdvertisedPortEntry", "8443");
            // Registration sends the address and advertised port typed above to the recorder.
            Assert.StartsWith("alert: Success | NVR Registered with ESM", Tap(esm, "Register to ESM"));
            Assert.True(nvr.EsmRegistered);
            Assert.Equal("esm.example", nvr.EsmAddress);
            Assert.Equal("8443", nvr.AdvertisedPort);

            esm = Open<ESMConfigurationPage>(page, "ESM Management", p => p.FindByName<Label>("ESMStatusLabel").Text != null);
            Assert.Equal("ESM Status: Registered with ESM", Text<Label>(esm, "ESMStatusLabel"));
            // The page is reopened so it reads the new status before unregistering.
            Assert.StartsWith("alert: Success | NVR Unregistered from ESM", Tap(esm, "Unregister from ESM"));
            Assert.False(nvr.EsmRegistered);
        }

        [Fact]
        public void AnEsmRegistrationTheRecorderRefusesAsksToVerify()
        {
            var page = Provisioning();
            var esm = Open<ESMConfigurationPage>(page, "ESM Management", p => p.FindByName<Label>("ESMStatusLabel").Text != null);
            // With an empty server address, the tap ends in a verification alert and the recorder
            // stays unregistered.
            Type(esm, "ESMServerAddressEntry", "");
            Assert.StartsWith("alert: Verification Required", Tap(esm, "Register to ESM"));
            Assert.False(nvr.EsmRegistered);
        }

        [Fact]
        public void CesRegistrationOfAnRmpRecorderRegistersAndUnregistersIt()
        {
            nvr.SecureActive = true;
            nvr.SecureAdminPassword = nvr.Password;
            var page = Provisioning("Recorder;X-Series;X1216R;;");
            // The label shows the bare "CES Status:" until the recorder is read, so any other text
            // means the page has loaded.
            var ces = Open<CESConfigurationPage>(page, "CES Management", p => p.FindByName<Label>("CESStatusLabel").Text != "CES Status:");
            Assert.Equal("CES Status: Not Registered", Text<Label>(ces, "CESStatusLabel"));
            Type(ces, "CESServerAddressEntry", "ces.example");
            Type(ces, "CESUseridEntry", "installer");
            // The password entry is found by its IsPassword flag rather than by name.
            Phone.OnMain(() => Phone.Find<Entry>(ces, e => e.IsPassword).Text = "ces-pass");
            Assert.StartsWith("alert: Verify Status | The NVR registration process", Tap(ces, "Register to CES"));
            Assert.True(nvr.CesRegistered);
            Assert.Equal("ces.example", nvr.CesAddress);

            ces = Open<CESConfigurationPage>(page, "CES Management", p => p.FindByName<Label>("CESStatusLabel").Text != "CES Status:");
            Assert.Equal("CES Status: Registered", Text<Label>(ces, "CESStatusLabel"));
            Assert.Equal("ces.example", Text<Entry>(ces, "CESServerAddressEntry"));
            // Waits for the second alert and returns the last one printed.
            Assert.StartsWith("alert: Verify Status | The NVR un-registration process", Tap(ces, "Unregister from CES", 2));
            Assert.False(nvr.CesRegistered);
        }

        [Fact]
        public void CesOfAnotherRecorderIsLeftToTheTerminal()
        {
            // For the default 8000 Series product, the CES row points to the SSH terminal with an
            // alert instead of opening a page.
            var page = Provisioning();
            Assert.Contains(Row(page, "CES Management", l => l.Any(x => x.StartsWith("alert:"))),
                l => l.StartsWith("alert: Please use SSH Terminal | Please use command 'setces'"));
        }

        [Fact]
        public void TheTerminalShowsTheRecordersAnswerToACommand()
        {
            var page = Provisioning();
            // The page is ready once its editor "ed" is visible.
            var terminal = Open<TerminalEmulatorIPhone>(page, "SSH Terminal", p => p.FindByName<Editor>("ed").IsVisible);
            var shown = new List<string>();
            // The handler collects every script sent to the web view. It is attached on the main
            // thread before the command is sent, so no answer is missed.
            Phone.OnMain(() =>
            {
                ((IWebViewController)terminal.FindByName<WebView>("webView")).EvalRequested += (sender, e) => { lock (shown) shown.Add(e.Script); };
                var editor = terminal.FindByName<Editor>("ed");
                // Setting the text and calling SendCompleted stand for typing the command and
                // pressing enter.
                editor.Text = "./showvers";
                editor.SendCompleted();
                return 0;
            });
            // This is a 20 s poll over the scripts. The lock is needed because EvalRequested adds
            // to the list on the main thread while this thread reads it.
            Phone.WaitFor(p => { lock (shown) return shown.Any(s => s.Contains("Unit Software")); });
            lock (shown)
            {
                var answer = shown.Last(s => s.Contains("Unit Software"));
                // The answer is one addText call: it opens with a line break and the build, and it
                // ends with the shell prompt.
                Assert.StartsWith("addText('<BR>Command Agent      " + nvr.Build, answer);
                Assert.Contains("Unit Software      " + nvr.Version, answer);
                Assert.Contains("Serial Number      " + nvr.Serial, answer);
                Assert.EndsWith("~ $ ')", answer);
            }
        }
    }
}
