/*
 * Reads a recorder's details, time, network settings, disks and cameras and writes them as an
 * audit report PDF. The constructor logs in to the recorder's agent, and the session cookie it
 * gets is kept in the static MainDeviceSession, which every later agent and device_ws call sends.
 * GetDeviceAuditInfo runs the reads in order, fills a ForPdfDocument along with its warning
 * strings, keeps it in pdfDocumentInfo and then calls CreateReport, which lays out pages and saves
 * the file through the stream service. SSH work opens and closes its own connection for each call.
 * Login reuses any stored session whatever the address, so LogoutFromNVR clears it before another
 * recorder is read.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using Acr.UserDialogs;
using PdfSharpCore.Drawing;
using PdfSharpCore.Fonts;
using PdfSharpCore.Pdf;

namespace PritaRo.SourceCode.AuditReport
{
    // Reads a recorder for the audit report and writes the report PDF. The recorder's agent is read
    // over HTTPS (App.provisioningHttpsPort) with one session kept in MainDeviceSession; Setsecure
    // and ./showip go over SSH.
    public class AuditUtilities
    {
        /// <summary>
        /// Cookie value of the agent session, shared by all instances and static helpers; "" means
        /// none, and any value lacking "sessionId" is treated as no session.
        /// </summary>
        public static string MainDeviceSession = "";
        public static string pdfReport = "";
        /// <summary>
        /// Both report writers (CreateReport and StreamService.SavePdf) check and set this, so the
        /// global PdfSharpCore font resolver is assigned once per process.
        /// </summary>
        public static bool pdfGlobalFontSet = false;
        // The last audit, completed by the report page with its photos and location.
        public static ForPdfDocument pdfDocumentInfo = new ForPdfDocument();

        /// <summary>
        /// Strings start as "" so checks and the report compare with "" rather than null; time
        /// stays DateTime.MinValue when the recorder does not give it.
        /// </summary>
        public class ForDeviceInfo
        {
            /// <summary>
            /// serial, modelName and addresses come from device_ws; model, version, build and
            /// registration come from the info page.
            /// </summary>
            public string serial = "", modelName = "", model = "", version = "", build = "", registration = "";
            public string[] addresses = new string[0];
            public DateTime time = DateTime.MinValue;
        }

        /// <summary>
        /// Filled either from the NETWORKSETTINGS XML or from ./showip text, depending on the
        /// recorder series.
        /// </summary>
        public class ForNetworkInfo
        {
            public string networkName = "", ipAddress = "", subnetMask = "", gateway = "", dnsServer1 = "", dnsServer2 = "", macAddress = "", domain = "";
            /// <summary>
            /// dhcpDnsEnabled is set only by the XML parse; the ./showip parse leaves it false.
            /// </summary>
            public bool dhcpEnabled, dhcpDnsEnabled;
        }

        /// <summary>
        /// state is lower-cased when read, and only "online" counts as online.
        /// </summary>
        public class ForCameraInfo
        {
            public string id = "", name = "", state = "";
            // kbit/s; -1 when the recorder gives none.
            public int bitRate = -1;
            /// <summary>
            /// JPEG bytes, fetched only for online cameras; null when not fetched or when the
            /// download failed.
            /// </summary>
            public byte[] thumbnail;
        }

        /// <summary>
        /// state is lower-cased and "ok" means working; the report prints capacity followed by "
        /// GB".
        /// </summary>
        public class ForDiskInfo
        {
            public string id = "", state = "", capacity = "";
        }

        /// <summary>
        /// CreateReport reads every public field here by reflection and casts it to string, so a
        /// new string field shows up in the Warnings section with no other change, and every field
        /// must stay a string.
        /// </summary>
        public class ForWarnings
        {
            /// <summary>
            /// "" means no warning of that kind.
            /// </summary>
            public string bitRateWarning = "", dateTimeWarning = "", diskWarning = "", registrationWarning = "", camerasInfoWarning = "", cameraOfflineWarning = "",
                textWarning = "", nextworkWarning = "", dataRatesWarning = "", deviceInfoWarning = "", thumbnailsWarning = "";
        }

        /// <summary>
        /// Drawn only in the Photos section of a report with the site part; a null photo is
        /// skipped.
        /// </summary>
        public class ForImages
        {
            public XImage firstImage, secondImage, thirdImage;
        }

        /// <summary>
        /// A latitude and longitude both 0 are taken to mean no GPS fix and are left out of the
        /// report.
        /// </summary>
        public class ForLocation
        {
            public double latitude, longitude;
            public string notes = "", location = "", address = "", city = "", country = "", zip = "", state = "";
            /// <summary>
            /// Map image bytes, drawn 300 points wide; bytes that can't be read as an image are
            /// skipped.
            /// </summary>
            public byte[] map;
        }

        /// <summary>
        /// networkInfo and locationInfo start null; CreateReport uses empty values for a missing
        /// network and leaves out the site part when there is no location.
        /// </summary>
        public class ForPdfDocument
        {
            public ForDeviceInfo deviceInfo = new ForDeviceInfo();
            public ForNetworkInfo networkInfo;
            public List<ForCameraInfo> cameras = new List<ForCameraInfo>();
            public List<ForDiskInfo> disks = new List<ForDiskInfo>();
            public ForWarnings forWarnings = new ForWarnings();
            public ForImages imagesInfo = new ForImages();
            public ForLocation locationInfo;
        }

        /// <summary>
        /// Model code from the info page mapped to a display name; GetRMPModelName returns the code
        /// itself for any code not listed.
        /// </summary>
        static readonly Dictionary<string, string> RMPModelNames = new Dictionary<string, string>
        {
            {"2", "X1216R"}, {"3", "X1216S"}, {"4", "X1224R"}, {"5", "X1224S"}, {"6", "X1232R"}, {"7", "X1232S"}, {"8", "X1616R"}, {"9", "X1616S"}, {"10", "X1624R"}, {"11", "X1624S"},
            {"12", "X1632R"}, {"13", "X1632S"}, {"14", "X1248R"}, {"15", "X1248S"}, {"16", "X1264R"}, {"17", "X1264S"}, {"18", "X1648R"}, {"19", "X1648S"}, {"20", "X1664R"}, {"21", "X1664S"}
        };

        /// <summary>
        /// url is the recorder's address; user and pass are used for SSH and for the first agent
        /// login.
        /// </summary>
        string url, user, pass;
        /// <summary>
        /// SSH port only; agent calls use App.provisioningHttpsPort.
        /// </summary>
        int port;

        // Opens the agent session the audit reads with; throws when the agent refuses it.
        public AuditUtilities(string url, int port, string user, string pass, string httpPort, string series)
        {
            this.url = url;
            this.port = port;
            this.user = user;
            this.pass = pass;
            // May succeed without contacting the recorder when a session is already stored.
            if (!Login(url, user, pass))
                throw new Exception("Connection Error");
        }

        /// <summary>
        /// Resolved through DependencyService on each use; on Android this is StreamService.
        /// </summary>
        static IStreamService Http => Xamarin.Forms.DependencyService.Get<IStreamService>();

        /// <summary>
        /// Returns true when a session is held. A stored session with "sessionId" is reused;
        /// otherwise a new one is requested, and any reply without that marker is reset to "" so a
        /// failed login never leaves a partial value behind.
        /// </summary>
        static bool Login(string address, string user, string pass)
        {
            if (!MainDeviceSession.Contains("sessionId"))
                MainDeviceSession = HttpUtility.GetDeviceSession(address, App.provisioningHttpsPort, user, pass, false);
            if (!MainDeviceSession.Contains("sessionId"))
                MainDeviceSession = "";
            return MainDeviceSession != "";
        }

        /// <summary>
        /// Sends the session as the Cookie header with no basic auth and no body, so it is a GET;
        /// the result is text, bytes when binary is set, or null as HttpGet gives it.
        /// </summary>
        static object AgentGet(string address, string path, bool binary = false, string contentType = "text/html")
        {
            return Http.HttpGet("https://" + address + ":" + App.provisioningHttpsPort + path, MainDeviceSession, "", "", "", 15000, binary, "", contentType, false);
        }

        // A device_ws SOAP call without arguments; the parsed reply, or null.
        static XElement DeviceWs(string address, string httpsPort, string session, string operation)
        {
            try
            {
                // The operation is an empty element in the SOAP body; the body being non-empty
                // makes HttpGet send a POST.
                string body = "<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body><" + operation + " xmlns=\"http://zensalix.com/device_ws/\" /></soap:Body></soap:Envelope>";
                // A null reply makes Parse throw, and a non-XML error body also fails to parse;
                // both end up as null below. An XML fault parses and simply yields "" from Field.
                return XElement.Parse((string)Http.HttpGet("https://" + address + ":" + httpsPort + "/device_ws", session, "", "", body, 15000, false, "", "text/xml", false));
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Matches on the local name across all descendants, so SOAP namespaces don't matter; a
        /// null parent gives an empty sequence, letting callers pass a failed DeviceWs result
        /// straight in.
        /// </summary>
        static IEnumerable<XElement> Named(XElement parent, string name)
        {
            return parent == null ? Enumerable.Empty<XElement>() : parent.Descendants().Where(e => e.Name.LocalName == name);
        }

        /// <summary>
        /// Value of the first element with that name, trimmed; "" when there is none.
        /// </summary>
        static string Field(XElement parent, string name)
        {
            var element = Named(parent, name).FirstOrDefault();
            return element == null ? "" : element.Value.Trim();
        }

        // The info page ("key: value" lines ending in CRLF) comes from the agent over HTTPS, so it
        // needs a session; the recorder's HTTP port is not used for it.
        public static Task<Tuple<bool, string>> GetInfoPage(string address, string httpPort)
        {
            return Task.Run(() =>
            {
                // Logs in with App.provisioningUser and App.provisioningPass, not the instance's
                // credentials, reusing any stored session; a failed login or a null or empty page
                // gives (false, "").
                string info = Login(address, App.provisioningUser, App.provisioningPass) ? AgentGet(address, "/info") as string ?? "" : "";
                return Tuple.Create(info != "", info);
            });
        }

        public static Task<string> GetStatusDetailPage(string address, string httpPort)
        {
            // Plain HTTP with basic auth and a 20 s timeout; an error status still returns its
            // body as text, and no answer gives "".
            return Task.Run(() => Http.HttpGet("http://" + address + ":" + httpPort + "/public/statusdetail.htm", "", App.provisioningUser, App.provisioningPass, "", 20000, false, "", "", false) as string ?? "");
        }

        static T OverSsh<T>(string url, int port, string user, string pass, Func<Renci.SshNet.SshClient, T> work)
        {
            var sshClient = SSHClientUtility.GetSSHClient(url, port, user, pass);
            try
            {
                // An authentication failure becomes "Credential Error" and any other connect
                // failure becomes "Connection Error"; callers such as GetDeviceAuditInfo catch
                // these.
                sshClient.Connect();
            }
            catch (Renci.SshNet.Common.SshAuthenticationException)
            {
                throw new Exception("Credential Error");
            }
            catch (Exception)
            {
                throw new Exception("Connection Error");
            }
            try
            {
                return work(sshClient);
            }
            finally
            {
                // Runs even when work throws, so the connection is closed on every path after a
                // successful connect.
                sshClient.Disconnect();
            }
        }

        // Active only when "Active: Yes" shows and no "Active: No" comes before it, as ProvisioningMain reads it.
        public static bool IsSetSecureEnabled(string url, int port, string user, string pass)
        {
            // Result is the command's standard output.
            string secure = OverSsh(url, port, user, pass, ssh => ssh.RunCommand("./showsecure").Result);
            // For example, output holding "Active: No" and then "Active: Yes" gives no < yes and
            // so false; "Active: Yes" alone gives true.
            int yes = secure.IndexOf("Active: Yes", StringComparison.CurrentCulture), no = secure.IndexOf("Active: No", StringComparison.CurrentCulture);
            return yes != -1 && (no == -1 || no > yes);
        }

        // Enabling sets the admin and viewer passwords to the recorder's admin password, for one hour.
        public static void SetSecureFunction(bool enable, string url, int port, string user, string pass)
        {
            // Disabling needs only AUTH_ACTIVE=n; echo -e turns each \n into a line of setsecure
            // input.
            string command = enable ? SetSecureInput(pass) : "./setsecure\nAUTH_ACTIVE=n";
            OverSsh(url, port, user, pass, ssh =>
            {
                // The input is written to the fifo twice, first as it is and then prefixed with
                // "auditProv"; each write waits on cat of outfifo, and the caller discards the
                // output.
                ssh.RunCommand("echo -e \"" + command + "\" > /admin/bin/infifo; cat /admin/bin/outfifo;");
                return ssh.RunCommand("echo -e \"auditProv " + command + "\" > /admin/bin/infifo; cat /admin/bin/outfifo;");
            });
        }

        // The setsecure input that enables it for one hour with this password as the admin and viewer password,
        // escaped for the double quotes of the echo that writes it.
        internal static string SetSecureInput(string pass)
        {
            // Backslashes are doubled first so that the backslashes added for quotes, $ and
            // backtick are not doubled again; $ and backtick are escaped to stop shell expansion
            // inside the double quotes, and CR and LF are removed because a newline would end the
            // input line. For example, a"b$ becomes a\"b\$.
            string value = (pass ?? "").Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("$", "\\$").Replace("`", "\\`").Replace("\r", "").Replace("\n", "");
            // The same escaped value fills all four password fields.
            return string.Format("./setsecure\nAUTH_ACTIVE=y\nAUTH_REQUIREPASSWORD=y\nDEACTIVATEIN=1\nADMINPASS1={0}\nADMINPASS2={0}\nVIEWERPASS1={0}\nVIEWERPASS2={0}", value);
        }

        // The agent takes a login with these credentials only once Setsecure holds them.
        public static bool CheckAgentConnection(string url, string user, string pass, string httpPort)
        {
            // A separate session that is never stored in MainDeviceSession, so the audit session
            // is left untouched.
            string session = HttpUtility.GetDeviceSession(url, App.provisioningHttpsPort, user, pass, false);
            if (!session.Contains("sessionId"))
                return false;
            // Logs the test session out straight away; the reply is ignored.
            Http.HttpGet("https://" + url + ":" + App.provisioningHttpsPort + "/Logout", session, "", "", "", 15000, false, "", "", false);
            return true;
        }

        public void LogoutFromNVR()
        {
            // The logout request is sent only when a session is held, but the stored value is
            // cleared either way.
            if (MainDeviceSession.Contains("sessionId"))
                AgentGet(url, "/Logout", false, "");
            MainDeviceSession = "";
        }

        public static string GetRMPModelName(string model)
        {
            // For example, "4" gives "X1224R" and "99" gives "99"; null is looked up as "" and
            // returned as null.
            return RMPModelNames.TryGetValue(model ?? "", out string name) ? name : model;
        }

        public static ForDeviceInfo GetDeviceDetailsInformation(string address)
        {
            // Uses the stored session; null when the SOAP call or its parse fails.
            XElement details = DeviceWs(address, App.provisioningHttpsPort, MainDeviceSession, "GetDeviceDetails");
            if (details == null)
                return null;
            // Missing fields are "" and a missing address list is empty, which GetDeviceAuditInfo
            // then fills from the info page.
            return new ForDeviceInfo { serial = Field(details, "serial"), modelName = Field(details, "modelName"), addresses = Named(details, "address").Select(a => a.Value.Trim()).ToArray() };
        }

        // DateTime.MinValue when the recorder does not tell.
        public static DateTime GetNVRTimeUTCInformation(string address, string httpsPort)
        {
            // A time with no offset is read as UTC, and one with an offset is converted to UTC; an
            // empty or unparsable value gives MinValue.
            string time = Field(DeviceWs(address, httpsPort, MainDeviceSession, "GetDeviceTime"), "utcTime");
            return DateTime.TryParse(time, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out DateTime utc) ? utc : DateTime.MinValue;
        }

        // The agent's cameras, read with the given session; empty when they can't be read.
        public static List<ForCameraInfo> GetCamerasInformation(string address, string httpsPort, string session)
        {
            // A failed call gives an empty list through Named; a missing or non-numeric bitRate
            // becomes -1.
            return Named(DeviceWs(address, httpsPort, session, "GetCameras"), "Camera").Select(camera => new ForCameraInfo
            {
                id = Field(camera, "id"), name = Field(camera, "name"), state = Field(camera, "state").ToLower(), bitRate = int.TryParse(Field(camera, "bitRate"), out int rate) ? rate : -1
            }).ToList();
        }

        // The NETWORKSETTINGS document of /rawdevice/get?object=networksettings; null if it isn't one.
        public static ForNetworkInfo ParseRMPNetworkDetails(string networkDetails, int cardIndex)
        {
            try
            {
                // A missing root, cards element or card makes these lines throw, which the catch
                // turns into null.
                XElement settings = XDocument.Parse(networkDetails).Element("NETWORKSETTINGS");
                XElement card = settings.Element("CARDS").Elements("CARD").ElementAt(cardIndex);
                // Reads the value attribute of a child element; any missing link gives "".
                Func<XElement, string, string> value = (parent, name) => parent?.Element(name)?.Attribute("value")?.Value ?? "";
                // A card without DNSSERVERS gives an empty list, so both DNS fields become "".
                var dns = card.Element("DNSSERVERS")?.Elements("DNSSERVER").ToList() ?? new List<XElement>();
                return new ForNetworkInfo
                {
                    networkName = value(settings, "NAME"),
                    domain = value(settings, "DOMAIN"),
                    macAddress = value(card, "MACADDRESS"),
                    dhcpEnabled = value(card, "DHCPENABLED") == "true",
                    ipAddress = value(card.Element("ADDRESSES")?.Element("ADDRESS"), "ADDRESS"),
                    subnetMask = value(card.Element("ADDRESSES")?.Element("ADDRESS"), "NETMASK"),
                    gateway = value(card.Element("GATEWAYS")?.Element("GATEWAY"), "ADDRESS"),
                    dhcpDnsEnabled = value(card.Element("DNSSERVERS"), "USEDHCP") == "true",
                    dnsServer1 = value(dns.ElementAtOrDefault(0), "ADDRESS"),
                    dnsServer2 = value(dns.ElementAtOrDefault(1), "ADDRESS")
                };
            }
            catch (Exception)
            {
                return null;
            }
        }

        // ./showip of the recorder's first Ethernet port, read as IPConfigurationPage reads it.
        static ForNetworkInfo ParseShowIp(string showIp)
        {
            // Lower-cased so the labels below match whatever the case of the output, and cut at
            // "camera ethernet port" so only the first port's values are read.
            showIp = showIp.ToLower().Split(new string[] { "camera ethernet port" }, StringSplitOptions.None)[0];
            // Takes the text after the first occurrence of the label up to the end of its line, so
            // "ip address: x\n" gives "x"; a missing label gives "".
            Func<string, string> value = label => showIp.Contains(label) ? showIp.Split(new string[] { label }, StringSplitOptions.None)[1].Split('\n')[0].Trim() : "";
            // No DNS line gives [""] and so two empty servers; "a, b" gives a and b after
            // trimming.
            string[] dns = value("dns servers: ").Split(',');
            return new ForNetworkInfo
            {
                dhcpEnabled = showIp.Contains("using dhcp"), ipAddress = value("ip address: "), gateway = value("gateway: "), subnetMask = value("netmask: "), macAddress = value("hw address: "),
                networkName = value("network name: "), domain = value("domain: "), dnsServer1 = dns[0].Trim(), dnsServer2 = dns.Length > 1 ? dns[1].Trim() : ""
            };
        }

        /// <summary>
        /// Runs the reads one after another, blocking on each, and sets progress.Title before each
        /// stage. It always returns the document; pdf is the report path, or "" when creation
        /// failed before the file was opened.
        /// </summary>
        public ForPdfDocument GetDeviceAuditInfo(IProgressDialog progress, string nvrSeries, out string pdf, string httpPort)
        {
            var document = new ForPdfDocument();
            var warnings = document.forWarnings;
            bool rmp = DeviceUtility.IsRMPRecorder(nvrSeries);

            progress.Title = "Reading recorder details...";
            // Blocks on the task; a failed login leaves info "", so every key below is read from
            // an empty page.
            string info = GetInfoPage(url, httpPort).Result.Item2;
            // key(name) reads the value of the info page line "name: value".
            Func<string, string> key = name => TextUtilities.FindBetween(info, name + ": ", "\r\n", out _);
            // device_ws values come first; the info page fills serial and model name only where
            // they are empty.
            var device = document.deviceInfo = GetDeviceDetailsInformation(url) ?? new ForDeviceInfo();
            if (device.serial == "")
                device.serial = key("system.details.serial");
            device.model = key("system.details.model");
            if (device.modelName == "")
                device.modelName = rmp ? GetRMPModelName(device.model) : device.model;
            device.version = key("system.details.version");
            device.build = key("system.interface.build");
            if (device.serial == "")
                warnings.deviceInfoWarning = "Recorder details could not be retrieved";
            // The endpoint is recorded only when registration is enabled; otherwise it stays "",
            // which gives the warning below.
            device.registration = key("system.registration.enabled").Contains("true") ? key("system.registration.currentEndpoint") : "";
            if (device.registration == "")
                warnings.registrationWarning = "The recorder is not registered to an Enterprise Server";

            progress.Title = "Reading recorder time...";
            device.time = GetNVRTimeUTCInformation(url, App.provisioningHttpsPort);
            // Measured before the MinValue check, so it is used only in the branches after it.
            double minutesOff = Math.Abs((device.time - DateTime.UtcNow).TotalMinutes);
            // Branches in priority order: unknown time, then more than five minutes off, shown
            // truncated (7.8 minutes gives "by 7 minutes"), then the NTP check, which runs only
            // for non-RMP recorders.
            if (device.time == DateTime.MinValue)
                warnings.dateTimeWarning = "Recorder time could not be retrieved";
            else if (minutesOff > 5)
                warnings.dateTimeWarning = "Recorder time differs from the phone time by " + (int)minutesOff + " minutes";
            else if (!rmp && SecurityAuditUtilities.NVRTimeSyncNTP(url, httpPort) != SecurityAuditUtilities.Status.green)
                warnings.dateTimeWarning = "The recorder does not synchronise its time with NTP";

            progress.Title = "Reading network settings...";
            try
            {
                // RMP recorders give the XML of their first card through the agent; others run
                // ./showip over SSH with the instance credentials. SSH errors are swallowed here,
                // so networkInfo stays null and the warning below is set.
                document.networkInfo = rmp ? ParseRMPNetworkDetails(AgentGet(url, "/rawdevice/get?object=networksettings", false, "text/xml") as string ?? "", 0)
                    : ParseShowIp(OverSsh(url, port, user, pass, ssh => ssh.RunCommand("./showip").Result));
            }
            catch (Exception)
            {
            }
            if (document.networkInfo == null)
                warnings.nextworkWarning = "Network settings could not be retrieved";

            progress.Title = "Reading disks...";
            XElement disks = DeviceWs(url, App.provisioningHttpsPort, MainDeviceSession, "GetDisks");
            // A failed call gives no disks and the "could not be retrieved" warning.
            document.disks = Named(disks, "Disk").Select(d => new ForDiskInfo { id = Field(d, "id"), state = Field(d, "state").ToLower(), capacity = Field(d, "capacity") }).ToList();
            if (document.disks.Count == 0)
                warnings.diskWarning = "Disk information could not be retrieved";
            else if (document.disks.Any(d => d.state != "ok"))
                warnings.diskWarning = "Disks not working: " + string.Join(", ", document.disks.Where(d => d.state != "ok").Select(d => d.id + " (" + d.state + ")"));

            progress.Title = "Reading cameras...";
            var cameras = document.cameras = GetCamerasInformation(url, App.provisioningHttpsPort, MainDeviceSession);
            // Any state other than "online", "" included, counts as offline.
            var online = cameras.Where(c => c.state == "online").ToList();
            Func<IEnumerable<ForCameraInfo>, string> names = list => string.Join(", ", list.Select(c => c.name));
            if (cameras.Count == 0)
                warnings.camerasInfoWarning = "Camera information could not be retrieved";
            // With no cameras both counts are 0, so no offline warning is added.
            if (online.Count < cameras.Count)
                warnings.cameraOfflineWarning = "Cameras offline: " + names(cameras.Except(online));
            // A bit rate of 0 on an online camera means no video; -1 (unknown) is reported
            // separately below.
            if (online.Any(c => c.bitRate == 0))
                warnings.bitRateWarning = "No video from online cameras: " + names(online.Where(c => c.bitRate == 0));
            if (cameras.Any(c => c.bitRate < 0))
                warnings.dataRatesWarning = "Data rates could not be retrieved for cameras: " + names(cameras.Where(c => c.bitRate < 0));
            foreach (var camera in online)
                camera.thumbnail = AgentGet(url, "/device/thumbnail?id=" + Uri.EscapeDataString(camera.id), true, "image/jpeg") as byte[];
            if (online.Any(c => c.thumbnail == null))
                warnings.thumbnailsWarning = "Thumbnails not available for cameras: " + names(online.Where(c => c.thumbnail == null));

            // Stored before the report is made, so the report page has the data even when creation
            // fails.
            pdfDocumentInfo = document;
            pdf = "";
            progress.Title = "Creating report...";
            try
            {
                byte[] logo = null;
                // The logo is an embedded resource; when it is missing, logo stays null and the
                // report is drawn without it.
                using (var stream = typeof(AuditUtilities).Assembly.GetManifestResourceStream("PritaRo.DataFiles.Images.logo_for_doc.jpg"))
                    if (stream != null)
                    {
                        logo = new byte[stream.Length];
                        stream.Read(logo, 0, logo.Length);
                    }
                // This report has no site part or author, and "DHCP on site" shows "On"; the site
                // part is added by a later call with withSite.
                CreateReport(document, logo, out pdf, out int size, "", nvrSeries, false, false);
            }
            catch (Exception ex)
            {
                // The failure goes into the warnings rather than throwing, so the audit data is
                // still returned.
                warnings.textWarning = "The report could not be created: " + ex.Message;
            }
            return document;
        }

        // Writes AuditReport.pdf (the file GenericWebPagePdf shows): the recorder data and warnings,
        // and with the site part the location, notes, map and the three photos.
        public static void CreateReport(ForPdfDocument document, byte[] logo, out string path, out int size, string createdBy, string nvrSeries, bool withSite, bool dhcpOff)
        {
            // Set once per process; the same flag is shared with StreamService.SavePdf.
            if (!pdfGlobalFontSet)
            {
                pdfGlobalFontSet = true;
                GlobalFontSettings.FontResolver = new PdfFontResolver();
            }
            var pdf = new PdfDocument();
            pdf.Info.Title = "Audit Report";
            XGraphics graph = null;
            // Top of the next free space on the current page, in points.
            double y = 0;
            XFont font = new XFont("Roboto", 10), heading = new XFont("Roboto", 13, XFontStyle.Bold);
            // Starts a new page, with y at 40, when the current one can't fit height more points
            // below 800, and also on the first call when no page exists; for example y 770 and
            // height 40 give 810, so a new page is opened.
            Action<double> room = height =>
            {
                if (graph == null || y + height > 800)
                {
                    graph = XGraphics.FromPdfPage(pdf.AddPage());
                    y = 40;
                }
            };
            // Wraps each '\n' paragraph to 515 points and advances 1.2 times the font height per
            // line; a single word wider than that stays on its own line without being broken, and
            // an empty value still takes one blank line.
            Action<string, XFont> text = (value, f) =>
            {
                foreach (string paragraph in (value ?? "").Split('\n'))
                {
                    string line = "";
                    foreach (string word in paragraph.Split(' '))
                    {
                        room(f.Height);
                        if (line != "" && graph.MeasureString(line + " " + word, f).Width > 515)
                        {
                            graph.DrawString(line, f, XBrushes.Black, 40, y, XStringFormats.TopLeft);
                            y += f.Height * 1.2;
                            line = word;
                        }
                        else
                            line = line == "" ? word : line + " " + word;
                    }
                    room(f.Height);
                    graph.DrawString(line, f, XBrushes.Black, 40, y, XStringFormats.TopLeft);
                    y += f.Height * 1.2;
                }
            };
            // Adds a 12 point gap and asks for 60 points, so a heading is not left alone at the
            // foot of a page.
            Action<string> section = title => { y += 12; room(60); text(title, heading); };
            Action<string, string> item = (label, value) => text(label + ": " + value, font);
            // Keeps the aspect ratio, so a 640 by 480 picture at width 160 is 120 high; a null
            // picture draws nothing.
            Action<XImage, double> image = (picture, width) =>
            {
                if (picture == null)
                    return;
                double height = picture.PixelHeight * width / picture.PixelWidth;
                room(height);
                graph.DrawImage(picture, 40, y, width, height);
                y += height + 8;
            };
            // null bytes, or bytes that can't be read as an image, give null, so a bad thumbnail
            // or map is just left out.
            Func<byte[], XImage> fromBytes = bytes =>
            {
                try
                {
                    return bytes == null ? null : XImage.FromStream(() => new MemoryStream(bytes));
                }
                catch (Exception)
                {
                    return null;
                }
            };

            // Creates the first page.
            room(0);
            image(fromBytes(logo), 150);
            text("Audit Report", new XFont("Roboto", 20));
            // A null deviceInfo prints empty fields instead of failing.
            var device = document.deviceInfo ?? new ForDeviceInfo();
            item("Recorder Series", nvrSeries);
            item("Document created by", createdBy);
            item("Created (UTC)", DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm"));

            section("Recorder");
            item("Serial Number", device.serial);
            item("Model", device.modelName);
            item("Unit Software", device.version);
            item("Agent Build", device.build);
            item("Addresses", string.Join(", ", device.addresses));
            // An unknown time prints blank.
            item("Recorder Time (UTC)", device.time == DateTime.MinValue ? "" : device.time.ToString("yyyy-MM-dd HH:mm:ss"));
            item("Enterprise Server", device.registration == "" ? "Not registered" : device.registration);

            section("Network");
            var network = document.networkInfo ?? new ForNetworkInfo();
            item("Network Name", network.networkName);
            item("DHCP", network.dhcpEnabled ? "On" : "Off");
            item("IP Address", network.ipAddress);
            item("Subnet Mask", network.subnetMask);
            item("Gateway", network.gateway);
            item("Domain", network.domain);
            // Trimmed so a single server prints without a trailing space.
            item("DNS Servers", (network.dnsServer1 + " " + network.dnsServer2).Trim());
            item("MAC Address", network.macAddress);
            // Comes from the caller's dhcpOff flag, not from the recorder.
            item("DHCP on site", dhcpOff ? "Off" : "On");

            section("Disks");
            foreach (var disk in document.disks)
                item("Disk " + disk.id, disk.capacity + " GB, " + disk.state);

            section("Cameras");
            foreach (var camera in document.cameras)
            {
                // The rate is left out when unknown (-1).
                item(camera.name + " (" + camera.id + ")", camera.state + (camera.bitRate < 0 ? "" : ", " + camera.bitRate + " kbit/s"));
                image(fromBytes(camera.thumbnail), 160);
            }
            // Sums only positive rates; for example, cameras at 2000 and 1500 with one at -1 give
            // "3500 kbit/s".
            if (document.cameras.Any(c => c.bitRate > 0))
                item("Total data rate", document.cameras.Where(c => c.bitRate > 0).Sum(c => c.bitRate) + " kbit/s");

            section("Warnings");
            // Every non-empty warning field is collected by reflection; with none, the single line
            // "No Warnings present" is printed.
            var warnings = typeof(ForWarnings).GetFields().Select(f => (string)f.GetValue(document.forWarnings)).Where(w => !string.IsNullOrEmpty(w)).ToList();
            foreach (string warning in warnings.DefaultIfEmpty("No Warnings present"))
                text(warning, font);

            var site = document.locationInfo;
            // The site part is drawn only when requested and a location has been filled in.
            if (withSite && site != null)
            {
                string lower = nvrSeries.ToLower();
                section("Site");
                // "Location" when the series contains "8000" or "9000" (matched case-sensitively)
                // or "x-series" or "el series" (matched in lower case); "Vehicle #" otherwise.
                item(nvrSeries.Contains("8000") || nvrSeries.Contains("9000") || lower.Contains("x-series") || lower.Contains("el series") ? "Location" : "Vehicle #", site.location);
                item("Address", site.address);
                item("City", site.city);
                item("State", site.state);
                item("Zip", site.zip);
                item("Country", site.country);
                // 0, 0 is taken as no fix and left out.
                if (site.latitude != 0 || site.longitude != 0)
                    item("GPS", site.latitude.ToString(CultureInfo.InvariantCulture) + ", " + site.longitude.ToString(CultureInfo.InvariantCulture));
                item("Notes", site.notes);
                image(fromBytes(site.map), 300);
                // Makes sure 220 points are free so the Photos heading starts with room for a
                // photo under it.
                room(220);
                section("Photos");
                var images = document.imagesInfo ?? new ForImages();
                // Photos never taken are null and skipped.
                foreach (var photo in new[] { images.firstImage, images.secondImage, images.thirdImage })
                    image(photo, 250);
            }

            using (var buffer = new MemoryStream())
            {
                // Saved to memory first so the size is known; false keeps the buffer open so its
                // length can be read.
                pdf.Save(buffer, false);
                size = (int)buffer.Length;
                // Written to guru_temp/AuditReport.pdf, replacing any earlier report; path is set
                // by GetStream.
                using (var stream = Http.GetStream("AuditReport.pdf", out path))
                    buffer.WriteTo(stream);
            }
        }
    }
}
