// Stand-in for the recorder (NVR) the phone joins over Wi-Fi. It keeps a recorder's state (identity,
// ports, network, Setsecure, ESM and CES registration, disks, cameras, sessions, logs) and answers
// the shell commands the app sends, in the formats the app parses; Ssh.cs and Web.cs serve it on a
// loopback address (PRITARO_NVR_ADDRESS), never on the real 172.20.20.20.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace StandIn.Recorder;

public class Disk { public string Id, State; public int CapacityGB; }

public class Camera { public string Id, Name, State; public int BitRate; }

public partial class Recorder : IDisposable
{
    public IPAddress Address;
    public string User = "admin", Password;

    public string Serial = "MN1234A566", Model = "2", ModelName = "8516R", Family = "8000", Version = "5.7.10.0", FpgaVersion = "1.4.2", Build = "2.16.4.1";
    public int SshPort = 23, RmpSshPort = 1124, HttpPort = 80, AgentHttpPort = 8000, HttpsPort = 443, AgentHttpsPort = 44300;
    public string SecondTcpPort = "";

    public string HostName = "NVR-0001234", Domain = "local", Ip = "192.168.1.50", Netmask = "255.255.255.0", Gateway = "192.168.1.1", Mac = "00:12:81:00:12:34";
    public bool Dhcp, DnsFromDhcp;
    public List<string> Dns = new List<string> { "192.168.1.1" };

    // Setsecure (local authentication of client software): the agent's logins follow it.
    public bool SecureActive;
    public string SecureAdminPassword = "", SecureViewerPassword = "";
    public DateTime? SecureUntil;

    public bool EsmRegistered;
    public string EsmAddress = "", EsmStationId = "", AdvertisedPort = "none", HardwareId = "HW-00128100-1234";

    public bool CesRegistered;
    public string CesAddress = "", CesStationId = "", CesDvrIp = "", CesDeviceId = "";

    public bool SnmpEnabled = true, NtpRunning = true;
    public string Fan = "ok", Temperature = "high";
    public TimeSpan ClockOffset = TimeSpan.Zero;
    public List<Disk> Disks = new List<Disk> { new Disk { Id = "1", State = "ok", CapacityGB = 2000 }, new Disk { Id = "2", State = "missing", CapacityGB = 2000 } };
    public List<Camera> Cameras = new List<Camera>
    {
        new Camera { Id = "video.ip-1", Name = "Entrance", State = "online", BitRate = 2048 }, new Camera { Id = "video.ip-2", Name = "Parking", State = "online", BitRate = 1024 },
        new Camera { Id = "video.ip-3", Name = "Back door", State = "offline" },
    };

    // One-time users of "showorsetces oneTimeUsrPwd" (user -> password, for one login); sessionId -> user.
    public Dictionary<string, string> OneTimeUsers = new Dictionary<string, string>(), Sessions = new Dictionary<string, string>();
    public List<string> Log = new List<string>(), AuditLog = new List<string>();
    public string LastUpgrade = "";
    // Called with each line added to Log (the standalone program prints them).
    public Action<string> Echo;

    public Recorder(string address = null, string password = null)
    {
        Address = IPAddress.Parse(address ?? Environment.GetEnvironmentVariable("PRITARO_NVR_ADDRESS") ?? "127.0.0.20");
        if (!IPAddress.IsLoopback(Address))
            throw new ArgumentException("The recorder stand-in listens on a loopback address only, not " + Address);
        Password = password ?? Environment.GetEnvironmentVariable("PRITARO_NVR_PASSWORD") ?? "admin1234";
        if (Environment.GetEnvironmentVariable("PRITARO_NVR_SETSECURE") == "on")
        {
            SecureActive = true;
            SecureAdminPassword = SecureViewerPassword = Password;
        }
    }

    public bool SetsecureOn => SecureActive && (SecureUntil == null || DateTime.UtcNow < SecureUntil);
    public DateTime Now => DateTime.UtcNow + ClockOffset;

    // Listens on SSH, HTTP and HTTPS; a port that can't be had stops it again and throws.
    public void Start()
    {
        try
        {
            StartSsh();
            StartWeb();
        }
        catch (Exception)
        {
            Stop();
            throw;
        }
        Note("recorder started on " + Address);
    }

    public void Stop()
    {
        StopSsh();
        StopWeb();
    }

    public void Dispose() => Stop();

    public void Note(string text)
    {
        text = Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + text;
        lock (Log)
            Log.Add(text);
        Echo?.Invoke(text);
    }

    public static string NewSecret(int bytes = 8) => Convert.ToHexString(RandomNumberGenerator.GetBytes(bytes)).ToLowerInvariant();

    public bool CheckUser(string user, string password) => user == User && password == Password;

    // The agent takes the admin login while Setsecure holds that password, and each one-time user once.
    public bool AgentLogin(string user, string password)
    {
        lock (this)
        {
            if (user == User)
                return SetsecureOn && password == SecureAdminPassword;
            if (OneTimeUsers.TryGetValue(user ?? "", out string expected) && expected == password)
                return OneTimeUsers.Remove(user);
            return false;
        }
    }

    // Runs one command line as the recorder's shell does; exitStatus 127 for an unknown command.
    public string Run(string command, out int exitStatus)
    {
        exitStatus = 0;
        command = (command ?? "").Trim();
        // Unlike a POSIX shell, which keeps a semicolon inside quotes as part of the word, any
        // semicolon here splits the line, unless the line writes to /admin/bin/infifo. Each part
        // then runs on its own, and the exit status left is the last part's, as in sh.
        if (command.Contains(';') && !command.Contains("/admin/bin/infifo"))
        {
            var output = new StringBuilder();
            foreach (string part in command.Split(';', StringSplitOptions.RemoveEmptyEntries))
                output.Append(Run(part, out exitStatus));
            return output.ToString();
        }
        Note("ssh: " + Masked(command.Replace("\n", "\\n")));
        lock (this)
        {
            if (command.Contains("/admin/bin/infifo"))
                return Fifo(command);

            string[] words = command.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            // A POSIX shell looks up ./name in the current directory and a bare name on PATH. This
            // stub strips the ./ and treats both forms the same.
            string name = words.Length == 0 ? "" : words[0].StartsWith("./") ? words[0].Substring(2) : words[0];
            switch (name)
            {
                case "": return "";
                case "showvers": return ShowVers();
                case "showsecure": return ShowSecure();
                case "showip": return ShowIp();
                case "showports": return $"First TCP port: {HttpPort}\nSecond TCP port: {SecondTcpPort}\nUDP port: 5000\n";
                case "showagentports": return $"Agent HTTP port: {AgentHttpPort}\nAgent HTTPS port: {AgentHttpsPort}\n";
                case "showssh": return $"SSH access enabled on ports {SshPort} and {RmpSshPort}\n";
                case "showsnmp": return SnmpEnabled ? "SNMP enabled\n" : "SNMP disabled\n";
                case "showmgr": return ShowMgr();
                case "showces": return ShowCes();
                case "showorsetces": return ShowOrSetCes(words.Skip(1).ToArray());
            }
            exitStatus = 127;
            return "sh: " + words[0] + ": not found\n";
        }
    }

    string ShowVers() => $"Command Agent      {Build}\nUnit Software      {Version}\nUnit Model         {ModelName}\nSerial Number      {Serial}\nFPGA               {FpgaVersion}\n";

    string ShowSecure() => $"Local authentication (Setsecure)\nActive: {(SetsecureOn ? "Yes" : "No")}\n" +
        (SetsecureOn && SecureUntil != null ? $"Deactivates in: {(int)Math.Ceiling((SecureUntil.Value - DateTime.UtcNow).TotalMinutes)} minutes\n" : "");

    string ShowIp() => $"Network name: {HostName}\nDomain: {Domain}\nMain Ethernet port (eth0)\n  {(Dhcp ? "Using DHCP" : "Static address")}\n  IP address: {Ip}\n  Netmask: {Netmask}\n" +
        $"  Gateway: {Gateway}\n  HW address: {Mac}\nDNS servers: {string.Join(",", Dns)}\nCamera Ethernet port (eth1)\n  Static address\n  IP address: 10.0.0.1\n  Netmask: 255.255.0.0\n";

    string ShowMgr() => $"Registration status: {(EsmRegistered ? "Registered with ESM" : "Not registered")}\nConnection status: {(EsmRegistered ? "Connected to " + EsmAddress : "Not connected")}\n" +
        $"Station ID: {(EsmStationId == "" ? "n/a" : EsmStationId)}\nHardware ID: {HardwareId}\nAdvertised port: {AdvertisedPort}\n";

    string ShowCes() => CesRegistered ? $"DVR is registered\nCES Address: {CesAddress}\nStation ID: {CesStationId}\nDevice ID: {CesDeviceId}\n" : "DVR is not registered\n";

    // The body of echo -e "…" > /admin/bin/infifo: a command line, then KEY=VALUE lines.
    string Fifo(string command)
    {
        int start = command.IndexOf('"') + 1, end = command.LastIndexOf("/admin/bin/infifo");
        end = start > 0 ? command.LastIndexOf('"', end) : -1;
        if (end < start)
            return "Error: bad request\n";
        string[] lines = Unquote(command.Substring(start, end - start)).Split('\n');
        string first = lines[0].Trim();
        if (first.StartsWith("auditProv "))
        {
            AuditLog.Add(Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + Masked(string.Join(" ", lines)));
            return "Audit record saved\n";
        }
        var keys = lines.Skip(1).Where(l => l.Contains('=')).ToDictionary(l => l.Substring(0, l.IndexOf('=')).Trim(), l => l.Substring(l.IndexOf('=') + 1).Trim());
        Func<string, string> key = k => keys.TryGetValue(k, out string v) ? v : "";
        string[] words = first.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        string name = words.Length == 0 ? "" : words[0].StartsWith("./") ? words[0].Substring(2) : words[0];
        switch (name)
        {
            case "setsecure":
                if (key("AUTH_ACTIVE") != "y")
                {
                    SecureActive = false;
                    return "Setsecure disabled\n";
                }
                if (key("ADMINPASS1") != key("ADMINPASS2") || key("VIEWERPASS1") != key("VIEWERPASS2"))
                    return "Error: passwords do not match\n";
                SecureActive = true;
                SecureAdminPassword = key("ADMINPASS1");
                SecureViewerPassword = key("VIEWERPASS1");
                SecureUntil = int.TryParse(key("DEACTIVATEIN"), out int hours) && hours > 0 ? DateTime.UtcNow.AddHours(hours) : (DateTime?)null;
                return "Setsecure enabled" + (SecureUntil == null ? "" : " for " + hours + " hour(s)") + "\n";
            case "setip":
                if (!IPAddress.TryParse(key("IPADDR"), out _) || !IPAddress.TryParse(key("NETMASK"), out _))
                    return "Error: invalid address\n";
                HostName = key("HOSTNAME") == "" ? HostName : key("HOSTNAME");
                Dhcp = key("DHCP") == "y";
                Ip = key("IPADDR");
                Netmask = key("NETMASK");
                Gateway = key("GATEWAY");
                Domain = key("DOMAIN");
                Dns = key("DNS").Split(',', StringSplitOptions.RemoveEmptyEntries).ToList();
                return "Network settings saved\n";
            case "setmgr":
                if (key("UNREGISTER") == "y")
                {
                    EsmRegistered = false;
                    return "Unregistered from ESM\n";
                }
                if (key("ADDRESS") == "")
                    return "Error: no ESM address\n";
                EsmRegistered = true;
                EsmAddress = key("ADDRESS");
                EsmStationId = key("STATIONID");
                return "Registered with ESM " + EsmAddress + "\n";
            case "setmgrport":
                if (!int.TryParse(key("ADVERTISEDPORT"), out int port) || port <= 0 || port > 65535)
                    return "Error: invalid port\n";
                AdvertisedPort = port.ToString();
                return "Advertised port saved\n";
            case "showorsetces":
                return ShowOrSetCes(words.Skip(1).ToArray());
        }
        return Run(first, out _);
    }

    string ShowOrSetCes(string[] args)
    {
        string verb = args.Length == 0 ? "" : args[0];
        if (verb == "oneTimeUsrPwd" && args.Length > 1)
        {
            string secret = NewSecret();
            OneTimeUsers[args[1]] = secret;
            return "CES_devicePassword=" + secret + "\n";
        }
        if (verb == "cfg")
            return $"CES_enabled={(CesRegistered ? "true" : "false")}\nCES_address={CesAddress}\nCES_dvrIP={(CesRegistered ? CesDvrIp : Ip)}\nCES_deviceId={CesDeviceId}\nCES_stationId={CesStationId}\n";
        if (verb == "register")
        {
            // server user password dvrAddress [stationId] _prov_one_time_ devicePassword
            int at = Array.IndexOf(args, "_prov_one_time_");
            if (at < 5 || at + 1 >= args.Length)
                return "Error: bad arguments\n";
            if (!OneTimeUsers.TryGetValue(args[at], out string secret) || secret != args[at + 1] || args[2] == "" || args[3] == "")
                return "DVR not registered: login failed\n";
            OneTimeUsers.Remove(args[at]);
            return RegisterCes(args[1], args[4], at > 5 ? args[5] : "");
        }
        if (verb == "unregister")
        {
            if (!CesRegistered)
                return "DVR is not known to CES\n";
            if (args.Length < 5 || !string.Equals(args[4], CesDeviceId, StringComparison.OrdinalIgnoreCase))
                return "DVR ID does not match: unregistration refused\n";
            return UnregisterCes();
        }
        return "Error: bad arguments\n";
    }

    public string RegisterCes(string server, string dvrAddress, string stationId)
    {
        lock (this)
        {
            CesRegistered = true;
            CesAddress = server;
            CesDvrIp = dvrAddress;
            CesStationId = stationId;
            CesDeviceId = "dvr-" + Serial.ToLowerInvariant();
            Note("CES registration with " + server);
            return "DVR was registered.\n";
        }
    }

    public string UnregisterCes()
    {
        lock (this)
        {
            CesRegistered = false;
            CesAddress = CesDvrIp = CesStationId = CesDeviceId = "";
            Note("CES unregistration");
            return "DVR was unregistered.\n";
        }
    }

    // Passwords (ADMINPASS1=…) are not written to the logs.
    static string Masked(string text) => Regex.Replace(text, @"(PASS\d=)[^\s\\""]*", "$1***");

    // A double-quoted shell word's escapes (\\ \" \$ \`), then echo -e's (\n \t \\).
    public static string Unquote(string text)
    {
        // Only these four backslash escapes are undone. A shell would also drop a
        // backslash-newline pair, and echo -e would also turn escapes such as \r or \a into
        // characters, which stay as typed here.
        text = Regex.Replace(text, @"\\([\\""$`])", "$1");
        // Replacing one escape after another is not echo -e's single left-to-right pass. The text
        // \\n becomes a backslash and a newline here, because the first Replace finds \n at its
        // second character, while echo -e prints a backslash followed by n.
        return text.Replace("\\n", "\n").Replace("\\t", "\t").Replace("\\\\", "\\");
    }
}
