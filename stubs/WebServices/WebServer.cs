// Stand-in for the internet as the phone sees it: an HTTP proxy on a loopback port. It answers proxied
// requests itself, by the service of their host (Dam.cs, Services.cs); a CONNECT tunnel ends in TLS with a
// certificate for its host signed by the stand-in's CA (kept in StateDir). Other hosts are out of reach.
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace StandIn.WebServices;

public class Request
{
    public string Method, Scheme, Host, Path, Body;
    public int Port;
    public Dictionary<string, string> Query, Headers = new(StringComparer.OrdinalIgnoreCase);
    public string Header(string name) => Headers.GetValueOrDefault(name, "");
    public string Arg(string name) => Query.GetValueOrDefault(name, "");
}

public class Response
{
    public int Status = 200;
    public string ContentType = "application/json; charset=utf-8";
    public byte[] Body;
}

public partial class WebServer
{
    public const string DefaultPassword = "Guru-1234";
    public int Port = 3128;
    public string StateDir = Path.Combine(Path.GetTempPath(), "pritaro-web");
    public TextWriter Log = Console.Out;
    public X509Certificate2 Ca;
    public string CaFile => Path.Combine(StateDir, "ca.pem");
    public string CaBundleFile => Path.Combine(StateDir, "ca-bundle.pem");
    TcpListener listener;
    readonly HashSet<TcpClient> clients = new();
    readonly Dictionary<string, X509Certificate2> leaves = new();

    public WebServer(string password = DefaultPassword) => Seed(password);

    static string Env(string name) => Environment.GetEnvironmentVariable(name) is { Length: > 0 } v ? v : null;

    // PRITARO_WEB_PORT, PRITARO_WEB_PASSWORD (the seeded account's) and PRITARO_WEB_DIR (StateDir).
    public static WebServer FromEnvironment() => new(Env("PRITARO_WEB_PASSWORD") ?? DefaultPassword)
    {
        Port = int.TryParse(Env("PRITARO_WEB_PORT"), out int port) ? port : 3128,
        StateDir = Env("PRITARO_WEB_DIR") ?? Path.Combine(Path.GetTempPath(), "pritaro-web")
    };

    // Port 0 takes a free port, which Port then holds.
    public void Start()
    {
        LoadCa();
        listener = new TcpListener(IPAddress.Loopback, Port);
        listener.Start();
        Port = ((IPEndPoint)listener.LocalEndpoint).Port;
        _ = Accept(listener);
    }

    public void Stop()
    {
        listener?.Stop();
        lock (clients)
            foreach (var c in clients)
                c.Dispose();
    }

    // Each connection gets a thread of its own; Stop ends the loop.
    async Task Accept(TcpListener from)
    {
        try
        {
            while (true)
            {
                var client = await from.AcceptTcpClientAsync();
                lock (clients)
                    clients.Add(client);
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }
        catch (Exception) { }
    }

    void Serve(TcpClient client)
    {
        try
        {
            var conn = new Connection(client.GetStream());
            string tunnel = null;
            for (Request req; (req = conn.ReadRequest(tunnel)) != null; )
            {
                if (req.Method == "CONNECT")
                {
                    conn.Send("HTTP/1.1 200 Connection established\r\n\r\n");
                    var tls = new SslStream(conn.Stream);
                    tls.AuthenticateAsServer(LeafFor(req.Host));
                    (conn, tunnel) = (new Connection(tls), req.Host + ":" + req.Port);
                    continue;
                }
                Response resp;
                lock (this)
                    resp = Handle(req);
                Log?.WriteLine($"{req.Method} {req.Scheme}://{req.Host}:{req.Port}{req.Path} -> {resp.Status}");
                conn.Send($"HTTP/1.1 {resp.Status} {(HttpStatusCode)resp.Status}\r\nContent-Type: {resp.ContentType}\r\n"
                    + $"Content-Length: {resp.Body.Length}\r\n\r\n", resp.Body);
            }
        }
        catch (Exception) { }
        lock (clients)
            clients.Remove(client);
        client.Dispose();
    }

    Response Handle(Request r)
    {
        try
        {
            return r.Host switch
            {
                "damapi.example" => Dam(r),
                "webservices.partnerportal.example" => KnowledgeBase(r),
                "webservices.example" or "webservices.vendor.example" => Vendor(r),
                "webservices.lumenar.example" or "webservices.rma-portal.example" => Rma(r),
                "webservices.lms.example" => Lms(r),
                "design-service.example" => DesignService(r),
                "storagetool.example" => r.Path == "/app.html" ? Text(200, "<!doctype html><title>System Design Tool</title>", "text/html") : null,
                "partners.example" => PartnerProfile(r),
                "www.google.com" or "www.google.ca" => r.Path == "/" ? Text(200, "<!doctype html><title>Google</title>", "text/html") : null,
                "maps.googleapis.com" => r.Path == "/maps/api/staticmap" ? StaticMap(r) : null,
                _ => Text(502, "No route to " + r.Host + ": there is no internet here.")
            } ?? Message(404, "No such resource: " + r.Method + " " + r.Path);
        }
        catch (Exception e)
        {
            return Message(500, e.Message);
        }
    }

    void LoadCa()
    {
        Directory.CreateDirectory(StateDir);
        string keyFile = Path.Combine(StateDir, "ca.key"), system = "/etc/ssl/certs/ca-certificates.crt";
        try { Ca = X509Certificate2.CreateFromPemFile(CaFile, keyFile); }
        catch (Exception) { }
        if (Ca == null || Ca.NotAfter < DateTime.Now.AddYears(2))
        {
            using var key = ECDsa.Create(ECCurve.NamedCurves.nistP256);
            var req = new CertificateRequest("CN=PritaRo stand-in CA", key, HashAlgorithmName.SHA256);
            req.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
            req.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.KeyCertSign, true));
            Ca = req.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(10));
            File.WriteAllText(keyFile, key.ExportPkcs8PrivateKeyPem());
            File.WriteAllText(CaFile, Ca.ExportCertificatePem() + "\n");
        }
        File.WriteAllText(CaBundleFile, (File.Exists(system) ? File.ReadAllText(system) : "") + Ca.ExportCertificatePem() + "\n");
    }

    X509Certificate2 LeafFor(string host)
    {
        lock (leaves)
        {
            if (leaves.TryGetValue(host, out var cert))
                return cert;
            var key = ECDsa.Create(ECCurve.NamedCurves.nistP256);
            var req = new CertificateRequest("CN=" + host, key, HashAlgorithmName.SHA256);
            var names = new SubjectAlternativeNameBuilder();
            if (IPAddress.TryParse(host, out var ip))
                names.AddIpAddress(ip);
            else
                names.AddDnsName(host);
            req.CertificateExtensions.Add(names.Build());
            using var signed = req.Create(Ca, DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(1), RandomNumberGenerator.GetBytes(8));
            return leaves[host] = signed.CopyWithPrivateKey(key);
        }
    }

    static readonly JsonSerializerOptions JsonOut = new() { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
    static string ToJson(object value) => JsonSerializer.Serialize(value, JsonOut);
    static Response Json(int status, object value) => new() { Status = status, Body = Encoding.UTF8.GetBytes(ToJson(value)) };
    static Response Text(int status, string text, string type = "text/plain") =>
        new() { Status = status, ContentType = type + "; charset=utf-8", Body = Encoding.UTF8.GetBytes(text) };
    static Response Message(int status, string message) => Json(status, new { message });

    static JsonNode Parse(string body)
    {
        try { return JsonNode.Parse(body); }
        catch (Exception) { return null; }
    }

    static string Str(JsonNode n) => n is JsonValue v && v.TryGetValue(out string s) ? s : n?.ToString();

    static Dictionary<string, string> Form(string text)
    {
        var form = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        foreach (var pair in text.Split('&', StringSplitOptions.RemoveEmptyEntries).Select(p => p.Split('=', 2)))
            form[WebUtility.UrlDecode(pair[0])] = WebUtility.UrlDecode(pair.ElementAtOrDefault(1) ?? "");
        return form;
    }

    // One client connection, plain or inside a tunnel, where the target is origin-form and the host
    // comes from the Host header (or the tunnel's).
    class Connection(Stream stream)
    {
        public readonly Stream Stream = stream;
        readonly BufferedStream input = new(stream);

        string Line()
        {
            var line = new StringBuilder();
            for (int c; (c = input.ReadByte()) != '\n'; line.Append((char)c))
                if (c < 0)
                    return null;
            return line.ToString().TrimEnd('\r');
        }

        public void Send(string head, byte[] body = null)
        {
            Stream.Write(Encoding.ASCII.GetBytes(head));
            Stream.Write(body ?? []);
            Stream.Flush();
        }

        // Null when the client has closed the connection.
        public Request ReadRequest(string tunnel)
        {
            string line;
            do line = Line(); while (line == "");
            var parts = line?.Split(' ');
            if (parts?.Length != 3)
                return null;
            var req = new Request { Method = parts[0] };
            while ((line = Line()) != "")
                req.Headers[line.Split(':')[0].Trim()] = line[(line.IndexOf(':') + 1)..].Trim();
            var uri = req.Method == "CONNECT" ? new Uri("https://" + parts[1])
                : parts[1].StartsWith('/') ? new Uri((tunnel != null ? "https://" : "http://") + (req.Header("Host") is { Length: > 0 } h ? h : tunnel) + parts[1])
                : new Uri(parts[1]);
            (req.Scheme, req.Host, req.Port) = (uri.Scheme, uri.Host, uri.Port);
            (req.Path, req.Query) = (Uri.UnescapeDataString(uri.AbsolutePath), Form(uri.Query.TrimStart('?')));
            if (req.Header("Expect") == "100-continue")
                Send("HTTP/1.1 100 Continue\r\n\r\n");
            var body = new byte[int.TryParse(req.Header("Content-Length"), out int length) ? length : 0];
            input.ReadExactly(body);
            req.Body = Encoding.UTF8.GetString(body);
            return req;
        }
    }
}
