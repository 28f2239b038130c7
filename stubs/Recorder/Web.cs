// Stand-in for the recorder's web side (ASP.NET Core): HTTP on the first TCP port (80) and the agent's
// HTTP port (8000), HTTPS on 443 and the agent's HTTPS port, with a self-signed certificate made at
// start. The agent's pages need the session cookie of /Login; /public/*.htm need basic authentication.
using System;
using System.Collections.Generic;
using System.Formats.Tar;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace StandIn.Recorder;

public partial class Recorder
{
    WebApplication web;
    X509Certificate2 certificate;

    void StartWeb()
    {
        if (certificate == null)
        {
            using var key = ECDsa.Create(ECCurve.NamedCurves.nistP256);
            var request = new CertificateRequest("CN=" + Address, key, HashAlgorithmName.SHA256);
            var names = new SubjectAlternativeNameBuilder();
            names.AddIpAddress(Address);
            request.CertificateExtensions.Add(names.Build());
            certificate = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(10));
        }
        var builder = WebApplication.CreateSlimBuilder();
        builder.Logging.ClearProviders();
        builder.Services.AddSingleton<IHostLifetime, NoSignals>();
        builder.WebHost.ConfigureKestrel(kestrel =>
        {
            kestrel.Limits.MaxRequestBodySize = null;
            foreach (int port in new[] { HttpPort, AgentHttpPort }.Distinct())
                kestrel.Listen(Address, port);
            foreach (int port in new[] { HttpsPort, AgentHttpsPort }.Distinct())
                kestrel.Listen(Address, port, listen => listen.UseHttps(certificate));
        });
        web = builder.Build();
        web.MapPost("/Login", WithBody(Login));
        web.Map("/Logout", (HttpContext c) =>
        {
            lock (this)
                Sessions.Remove(c.Request.Cookies["sessionId"] ?? "");
            return "OK";
        });
        web.Map("/info", (HttpContext c) => Agent(c, () => Results.Text(Info(), "text/plain")));
        web.MapPost("/device_ws", WithBody((c, body) => Agent(c, () => Soap(Encoding.UTF8.GetString(body)))));
        web.Map("/rawdevice/get", (HttpContext c) => Agent(c, () => Results.Text(NetworkSettings().ToString(), "text/xml")));
        web.MapPost("/rawdevice/post", WithBody((c, body) => Agent(c, () =>
        {
            string error = SetNetworkSettings(Encoding.UTF8.GetString(body));
            return Results.Text(error == null ? "<response><success>true</success></response>"
                : "<response><success>false</success><error>" + System.Security.SecurityElement.Escape(error) + "</error></response>", "text/xml");
        })));
        web.MapPost("/device/upgrade", WithBody((c, body) => Agent(c, () => Upgrade(c.Request.Query["name"], body.Length))));
        web.Map("/device/logs", (HttpContext c) => Agent(c, () => Results.Bytes(LogText(), "application/octet-stream")));
        web.Map("/scripts/logfiles.tar.gz.enc", (HttpContext c) => Agent(c, () => Results.Bytes(LogArchive(), "application/octet-stream")));
        web.Map("/device/thumbnail", (HttpContext c) => Agent(c, () =>
            Cameras.Any(camera => camera.Id == c.Request.Query["id"] && camera.State == "online") ? Results.Bytes(Convert.FromBase64String(Thumbnail), "image/jpeg") : Results.NotFound()));
        web.Map("/public/index.htm", () => Results.Content("<html><head><title>" + ModelName + "</title></head><body></body></html>", "text/html"));
        web.Map("/public/status.htm", (HttpContext c) => Public(c, "<table><tr><th>Serial</th><td>" + Serial + "</td></tr><tr><th>Time(UTC)</th><td>" + Now.ToString("yyyy-MM-dd HH:mm:ss") + "</td></tr></table>"));
        web.Map("/public/statusdetail.htm", (HttpContext c) => Public(c, "<pre>Processes =\n  1 init\n 240 sshd\n" + (NtpRunning ? " 251 ntpd -g\n" : "") + " 300 recorder\nMD5 hashes =\n</pre>"));
        web.StartAsync().GetAwaiter().GetResult();
    }

    void StopWeb()
    {
        if (web == null)
            return;
        web.StopAsync().GetAwaiter().GetResult();
        web.DisposeAsync().AsTask().GetAwaiter().GetResult();
        web = null;
    }

    // Ctrl-C and SIGTERM stay with the program that runs the recorder (Program.cs or a test host).
    class NoSignals : IHostLifetime
    {
        public Task WaitForStartAsync(System.Threading.CancellationToken cancel) => Task.CompletedTask;
        public Task StopAsync(System.Threading.CancellationToken cancel) => Task.CompletedTask;
    }

    static Delegate WithBody(Func<HttpContext, byte[], IResult> page)
    {
        return new Func<HttpContext, Task<IResult>>(async c =>
        {
            var body = new MemoryStream();
            await c.Request.Body.CopyToAsync(body);
            return page(c, body.ToArray());
        });
    }

    IResult Login(HttpContext c, byte[] body)
    {
        var form = new FormCollection(QueryHelpers.ParseQuery(Encoding.UTF8.GetString(body)));
        string user = form["username"], id = NewSecret(16);
        bool accepted = AgentLogin(user, form["password"]);
        Note("agent login " + user + ": " + (accepted ? "accepted" : "refused"));
        if (!accepted)
            return Results.Text("login failed", "text/plain", null, 401);
        lock (this)
        {
            if (form["force"] == "true")
                foreach (var other in Sessions.Where(session => session.Value == user).ToList())
                    Sessions.Remove(other.Key);
            Sessions[id] = user;
        }
        c.Response.Cookies.Append("sessionId", id, new CookieOptions { Path = "/", HttpOnly = true, Secure = c.Request.IsHttps });
        return Results.Text("OK");
    }

    IResult Agent(HttpContext c, Func<IResult> page)
    {
        lock (this)
            return Sessions.ContainsKey(c.Request.Cookies["sessionId"] ?? "") ? page() : Results.Text("session required", "text/plain", null, 401);
    }

    IResult Public(HttpContext c, string body)
    {
        string[] credentials = { };
        string header = c.Request.Headers.Authorization;
        if (header != null && header.StartsWith("Basic "))
            credentials = Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(6))).Split(':', 2);
        if (credentials.Length == 2 && CheckUser(credentials[0], credentials[1]))
            return Results.Content("<html><body>" + body + "</body></html>", "text/html");
        c.Response.Headers.WWWAuthenticate = "Basic realm=\"NVR\"";
        return Results.StatusCode(401);
    }

    public string Info() => $"system.details.serial: {Serial}\r\nsystem.details.model: {Model}\r\nsystem.details.version: {Version}\r\nsystem.details.fpgaVersion: {FpgaVersion}\r\n" +
        $"system.interface.httpPort: {AgentHttpPort}\r\nsystem.interface.httpsPort: {AgentHttpsPort}\r\nsystem.interface.build: {Build}\r\n" +
        $"system.registration.enabled: {(CesRegistered ? "true" : "false")}\r\nsystem.registration.currentEndpoint: {CesAddress}\r\n";

    // Unresolved alerts follow the state: disks not ok, cameras not online, a failed fan, a high temperature.
    public List<(string source, string code, string value)> Alerts()
    {
        var alerts = Disks.Where(d => d.State != "ok").Select(d => ("disk." + d.Id, "disk.state", d.State))
            .Concat(Cameras.Where(c => c.State != "online").Select(c => (c.Id, "channel.state", c.State))).ToList();
        if (Fan != "ok")
            alerts.Add(("system", "system.fan", Fan));
        if (Temperature != "normal")
            alerts.Add(("system", "system.temperature", Temperature));
        return alerts;
    }

    IResult Soap(string body)
    {
        XNamespace soap = "http://schemas.xmlsoap.org/soap/envelope/";
        XElement call;
        try
        {
            call = XDocument.Parse(body).Descendants(soap + "Body").Elements().First();
        }
        catch (Exception)
        {
            return Results.Text("bad request", "text/plain", null, 400);
        }
        XNamespace ns = call.Name.Namespace;
        XElement E(string name, params object[] content) => new XElement(ns + name, content);
        string Arg(string name) => call.Element(ns + name)?.Value ?? "";
        XElement result = call.Name.LocalName switch
        {
            "GetAlerts" => E("alerts", Alerts().Select(a => E("AlertEntry", E("state", "unresolved"), E("source", a.source), E("alertCode", a.code), E("value", a.value)))),
            "GetDeviceDetails" => E("deviceDetails", E("serial", Serial), E("modelName", ModelName), E("model", Model), E("softwareVersion", Version), E("addresses", E("address", Ip), E("address", "10.0.0.1"))),
            "GetDeviceTime" => E("utcTime", Now.ToString("yyyy-MM-ddTHH:mm:ssZ")),
            "GetDisks" => E("disks", Disks.Select(d => E("Disk", E("id", d.Id), E("state", d.State), E("capacity", d.CapacityGB)))),
            "GetCameras" => E("cameras", Cameras.Select(c => E("Camera", E("id", c.Id), E("name", c.Name), E("state", c.State), E("bitRate", c.BitRate)))),
            "RegisterToServer" when Arg("serverAddress") != "" && Arg("serverUsername") != "" && Arg("serverPassword") != "" =>
                E("status", RegisterCes(Arg("serverAddress"), Arg("dvrAddress"), Arg("stationId")).Trim()),
            "Unregister" => E("status", UnregisterCes().Trim()),
            _ => null,
        };
        if (result == null)
            return Results.Text(Envelope(new XElement(soap + "Fault", new XElement("faultcode", "soap:Client"), new XElement("faultstring", "Cannot process " + call.Name.LocalName))), "text/xml", null, 500);
        return Results.Text(Envelope(new XElement(ns + (call.Name.LocalName + "Response"), result)), "text/xml");
    }

    static string Envelope(XElement content)
    {
        XNamespace soap = "http://schemas.xmlsoap.org/soap/envelope/";
        return new XElement(soap + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", soap), new XElement(soap + "Body", content)).ToString();
    }

    static XElement Token(string name, object value) => new XElement(name, new XAttribute("value", value));

    public XElement NetworkSettings()
    {
        return new XElement("NETWORKSETTINGS", Token("UPDATING", "false"), Token("NAME", HostName), Token("DOMAIN", Domain), new XElement("CARDS",
            new XElement("CARD", Token("NAME", "eth0"), Token("MACADDRESS", Mac), Token("DHCPENABLED", Dhcp ? "true" : "false"),
                new XElement("ADDRESSES", new XElement("ADDRESS", Token("ADDRESS", Ip), Token("NETMASK", Netmask))),
                new XElement("GATEWAYS", new XElement("GATEWAY", Token("ADDRESS", Gateway))),
                new XElement("DNSSERVERS", Token("USEDHCP", DnsFromDhcp ? "true" : "false"), Dns.Select(d => new XElement("DNSSERVER", Token("ADDRESS", d)))))));
    }

    // Takes back the document of /rawdevice/get as the app edits it: with DHCP on, the addresses are
    // in STATIC_ADDRESSES, STATIC_GATEWAYS and STATIC_DNS. Gives null, or what is wrong.
    string SetNetworkSettings(string xml)
    {
        try
        {
            XElement settings = XDocument.Parse(xml).Element("NETWORKSETTINGS"), card = settings.Element("CARDS").Elements("CARD").First();
            Func<XElement, string> value = e => e?.Attribute("value")?.Value;
            Func<string, string, List<XElement>> entries = (live, kept) =>
            {
                var list = card.Element(live)?.Elements().Where(e => e.Name != "USEDHCP").ToList() ?? new List<XElement>();
                return list.Count > 0 ? list : card.Element(kept)?.Elements().ToList() ?? list;
            };
            XElement address = entries("ADDRESSES", "STATIC_ADDRESSES").FirstOrDefault();
            string ip = value(address?.Element("ADDRESS")) ?? Ip;
            if (!System.Net.IPAddress.TryParse(ip, out _))
                return "invalid address " + ip;
            HostName = value(settings.Element("NAME")) ?? HostName;
            Domain = value(settings.Element("DOMAIN")) ?? Domain;
            Dhcp = value(card.Element("DHCPENABLED")) == "true";
            Ip = ip;
            Netmask = value(address?.Element("NETMASK")) ?? Netmask;
            Gateway = value(entries("GATEWAYS", "STATIC_GATEWAYS").FirstOrDefault()?.Element("ADDRESS")) ?? Gateway;
            DnsFromDhcp = value(card.Element("DNSSERVERS")?.Element("USEDHCP")) == "true";
            Dns = entries("DNSSERVERS", "STATIC_DNS").Select(d => value(d.Element("ADDRESS"))).Where(d => !string.IsNullOrEmpty(d)).ToList();
            Note("network settings saved");
            return null;
        }
        catch (Exception e)
        {
            return e.Message;
        }
    }

    // The firmware file is named <version>_<family>.upg; the recorder takes a newer one of its family.
    IResult Upgrade(string name, long size)
    {
        string[] parts = Path.GetFileNameWithoutExtension(name ?? "").Split('_');
        if (size == 0 || parts.Length < 2 || !System.Version.TryParse(parts[0], out var version))
            return Results.Text("not a software upgrade file", "text/plain", null, 400);
        if (parts[1] != Family || version <= System.Version.Parse(Version))
            return Results.Text("upgrade refused: recorder " + Family + " " + Version + ", file " + parts[1] + " " + version, "text/plain", null, 409);
        Note("software upgraded from " + Version + " to " + version + " (" + name + ", " + size + " bytes)");
        Version = version.ToString();
        LastUpgrade = name;
        return Results.Text("upgrade started");
    }

    public byte[] LogText()
    {
        lock (Log)
            return Encoding.UTF8.GetBytes(string.Join("\n", Log.Concat(AuditLog.Select(record => "audit: " + record))) + "\n");
    }

    byte[] LogArchive()
    {
        var archive = new MemoryStream();
        using (var zip = new GZipStream(archive, CompressionLevel.Optimal, true))
        using (var tar = new TarWriter(zip))
            tar.WriteEntry(new PaxTarEntry(TarEntryType.RegularFile, "var/log/messages") { DataStream = new MemoryStream(LogText()) });
        return archive.ToArray();
    }

    // A 16x12 grey JPEG: light over dark.
    const string Thumbnail = "/9j/4AAQSkZJRgABAQEAYABgAAD/2wCEABALDA4MChAODQ4SERATGCgaGBYWGDEjJR0oOjM9PDkzODdASFxOQERXRTc4UG1RV19iZ2hnPk1xeXBkeFxlZ2MBAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAP/AAAsIAAwAEAEBEQD/xADSAAABBQEBAQEBAQAAAAAAAAAAAQIDBAUGBwgJCgsQAAIBAwMCBAMFBQQEAAABfQECAwAEEQUSITFBBhNRYQcicRQygZGhCCNCscEVUtHwJDNicoIJChYXGBkaJSYnKCkqNDU2Nzg5OkNERUZHSElKU1RVVldYWVpjZGVmZ2hpanN0dXZ3eHl6g4SFhoeIiYqSk5SVlpeYmZqio6Slpqeoqaqys7S1tre4ubrCw8TFxsfIycrS09TV1tfY2drh4uPk5ebn6Onq8fLz9PX29/j5+v/aAAgBAQAAPwDW/tew/wCe/wD443+FH9r2H/Pf/wAcb/CuWor/2Q==";
}
