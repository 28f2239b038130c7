// Stand-in for the maker's records while the stand-in runs: partner accounts (Data/portal.json), tokens,
// the asset server's files (Data/assets.txt, and three documents for each product of the app's
// Products.json), units under warranty (Data/units.txt), tickets, RMAs, design-tool members and mail.
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;

namespace StandIn.WebServices;

public class Account
{
    public string Id, Email, Password, ResetCode;
    public JsonObject Profile;
    public HashSet<int> Alerts = new();
}

public record Asset(string Id, string Parent, string Type, string Title, string FileName, string[] Tags);

public partial class WebServer
{
    public readonly Dictionary<string, Account> Accounts = new(StringComparer.OrdinalIgnoreCase);
    public readonly Dictionary<string, string> DesignMembers = new(StringComparer.OrdinalIgnoreCase);
    public readonly Dictionary<string, JsonObject> Tickets = new(StringComparer.OrdinalIgnoreCase), Rmas = new(StringComparer.OrdinalIgnoreCase);
    public readonly List<string[]> Units = new();
    // The product catalogue the asset server offers (the app's own Products.json to begin with).
    public string ProductFile = Resource("Products.json");
    public readonly List<Asset> Assets = new();
    public readonly List<string> Mail = new();
    public int TokenSeconds = 3600;
    readonly Dictionary<string, (string Email, DateTime Expires)> tokens = new();
    readonly Dictionary<string, Asset> downloads = new();
    JsonNode portal, kb;
    int nextTicket = 10001, nextRma;

    const string English = "973eee5b-3028-e611-bdf8-061af56289a5";
    static readonly (string Kind, string Tag)[] Documents =
    {
        ("Datasheet", "03283a7a-3028-e611-bdf8-061af56289a5"), ("User Manual", "0a283a7a-3028-e611-bdf8-061af56289a5"),
        ("Release Notes", "0e283a7a-3028-e611-bdf8-061af56289a5")
    };

    static string Resource(string name) => new StreamReader(typeof(WebServer).Assembly.GetManifestResourceStream(name)).ReadToEnd();

    static IEnumerable<string[]> Lines(string name) =>
        Resource(name).Split('\n').Select(l => l.Trim()).Where(l => l != "" && !l.StartsWith('#')).Select(l => l.Split('|'));

    void Seed(string password)
    {
        portal = JsonNode.Parse(Resource("portal.json"));
        kb = JsonNode.Parse(Resource("kb.json"));
        var products = JsonNode.Parse(Resource("Products.json"));
        foreach (var c in portal["contacts"].AsArray())
        {
            var a = new Account { Id = Str(c["id"]), Email = Str(c["profile"]["email"]), Password = password, Profile = c["profile"].DeepClone().AsObject() };
            a.Alerts.UnionWith(c["alerts"].AsArray().Select(n => (int)n));
            Accounts[a.Email] = a;
            DesignMembers[a.Email] = password;
        }
        foreach (var rma in portal["rmas"].AsArray())
            Rmas[Str(rma["rmaNumber"])] = rma.DeepClone().AsObject();
        nextRma = Rmas.Keys.Max(n => int.Parse(n[3..])) + 1;
        Units.AddRange(Lines("units.txt"));
        foreach (var f in Lines("assets.txt"))
        {
            bool section = f[2] == "folder" && f[4] != "";
            Assets.Add(new Asset(f[0], f[1], f[2], f[3], section ? "" : f[4], f[5].Split(',', StringSplitOptions.RemoveEmptyEntries)));
            if (section)
                foreach (var p in products[f[4]].AsArray())
                    foreach (var (kind, tag) in Documents)
                    {
                        string model = Str(p["TagModel"]);
                        Assets.Add(new Asset(new Guid(MD5.HashData(Encoding.UTF8.GetBytes(model + kind))).ToString(), f[0], "pdf", model + " " + kind,
                            (model + "_" + kind + ".pdf").Replace(' ', '_'), [Str(p["TagID"]), tag, English]));
                    }
        }
    }

    Account Login(string user, string password) => user != null && Accounts.TryGetValue(user, out var a) && a.Password == password ? a : null;

    // The {"auth":{"username","password","email"}} of the app's JSON requests.
    Account AuthOf(JsonNode body) =>
        Login(Str(body?["auth"]?["email"]) is { Length: > 0 } e ? e : Str(body?["auth"]?["username"]), Str(body?["auth"]?["password"]));

    static Response Denied => Message(401, "The partner portal credentials are not valid.");

    void Send(string to, string subject, string text)
    {
        Mail.Add("To: " + to + "\nSubject: " + subject + "\n\n" + text);
        Log?.WriteLine("mail to " + to + ": " + subject);
    }

    static string NewKey(int bytes) => Convert.ToHexString(RandomNumberGenerator.GetBytes(bytes)).ToLowerInvariant();
}
