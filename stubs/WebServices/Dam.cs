// Stand-in for the maker's asset server (DAM), https://damapi.example:1000: sign-in (OAuth password
// grant), assets by tag, folder children, downloads (a quoted link, then the file), the contact's profile
// and password, the forgotten-password mail and the lookups. Errors carry {"message"}, as the app reads; the
// forgotten-password request's error is plain text, which the app shows as it comes.
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;

namespace StandIn.WebServices;

public partial class WebServer
{
    const string DamUrl = "https://damapi.example:1000";

    static readonly Dictionary<string, string> MimeTypes = new()
    {
        ["folder"] = "application/vnd.mn-dam.folder", ["pdf"] = "application/pdf", ["json"] = "application/json", ["upg"] = "application/octet-stream"
    };

    static readonly string[] ProfileFields =
        { "firstName", "lastName", "jobTitle", "addressLine1", "city", "stateProvince", "postalCode", "cellPhone", "officePhone" };

    Response Dam(Request r)
    {
        string path = r.Path.TrimEnd('/');
        if (path == "/oauth/token" && r.Method == "POST")
            return Token(Form(r.Body));
        if (path.StartsWith("/files/"))
            return downloads.TryGetValue(path.Split('/')[2], out var file) ? new Response { ContentType = MimeTypes[file.Type], Body = Content(file) }
                : Text(404, "This download link has expired or never existed.");
        if (path == "/api/v1/lookup/languages" || path == "/api/v1/lookup/countries")
            return Json(200, portal[path.Split('/').Last()]);
        if (path == "/api/v1/contacts/forgot" && r.Method == "POST")
            return Forgot(r.Arg("email"));

        Account a = null;
        if (r.Header("Authorization").Split(' ') is ["Bearer", var t] && tokens.TryGetValue(t, out var token) && token.Expires > DateTime.UtcNow)
            a = Accounts.GetValueOrDefault(token.Email);
        if (a == null)
            return Message(401, "Authorization has been denied for this request.");
        if (path == "/api/v1/lookup/contacttypes")
            return Json(200, portal["contactTypes"]);
        if (path == "/api/v1/contacts/me")
            return r.Method == "PUT" ? UpdateProfile(a, Parse(r.Body)?["profile"]) : Json(200, Details(a));
        if (path == "/api/v1/contacts/me/changepassword" && r.Method == "POST")
            return ChangePassword(a, Parse(r.Body));
        if (path == "/api/v1/assets")
        {
            // tags=[["a"],["b","c"]]: a, and b or c.
            var groups = (Parse(r.Arg("tags") is { Length: > 0 } tags ? tags : "[]") as JsonArray)?.Select(g => g.AsArray().Select(Str).ToList()).ToList();
            return groups == null ? Message(400, "tags must be a JSON array of arrays of tag ids.")
                : AssetList(r, Assets.Where(x => x.Type != "folder" && groups.All(g => g.Intersect(x.Tags, StringComparer.OrdinalIgnoreCase).Any())));
        }
        var parts = path.Split('/');
        if (parts.Length is not (5 or 6) || parts[3] != "assets")
            return null;
        var asset = Assets.FirstOrDefault(x => x.Id.Equals(parts[4], StringComparison.OrdinalIgnoreCase));
        if (asset == null)
            return Message(404, "Asset " + parts[4] + " was not found.");
        if (parts.Length == 5)
            return Json(200, Item(asset));
        if (parts[5] == "children")
            return asset.Type == "folder" ? AssetList(r, Assets.Where(x => x.Parent == asset.Id).OrderBy(x => x.Type != "folder"))
                : Message(400, "Asset " + asset.Id + " is not a folder.");
        if (parts[5] != "download")
            return null;
        if (asset.Type == "folder")
            return Message(400, "A folder can't be downloaded.");
        string key = NewKey(16);
        downloads[key] = asset;
        return Json(200, DamUrl + "/files/" + key + "/" + asset.FileName);
    }

    Response Token(Dictionary<string, string> form)
    {
        var a = Login(form.GetValueOrDefault("username"), form.GetValueOrDefault("password"));
        (string error, string description) =
            !portal["clients"].AsArray().Any(c => Str(c) == form.GetValueOrDefault("client_id")) ? ("invalid_client", "The client is not registered.")
            : form.GetValueOrDefault("grant_type") != "password" ? ("unsupported_grant_type", "Only the password grant is supported.")
            : a == null ? ("invalid_grant", "The user name or password is incorrect.") : (null, null);
        if (error != null)
            return Json(400, new { error, error_description = description });
        string token = NewKey(24);
        tokens[token] = (a.Email, DateTime.UtcNow.AddSeconds(TokenSeconds));
        return Json(200, new { access_token = token, token_type = "bearer", expires_in = TokenSeconds, userName = a.Email });
    }

    JsonObject Details(Account a) => new() { ["id"] = a.Id, ["selfLink"] = DamUrl + "/api/v1/contacts/" + a.Id, ["profile"] = a.Profile.DeepClone() };

    // The app sends the language by its label and the state by its code; the country stays.
    Response UpdateProfile(Account a, JsonNode p)
    {
        if (string.IsNullOrWhiteSpace(Str(p?["firstName"])) || string.IsNullOrWhiteSpace(Str(p["lastName"])))
            return Message(400, "The first and last names are required.");
        string language = Str(p["language"]);
        var lang = portal["languages"].AsArray().FirstOrDefault(l => Str(l["Text"]) == language);
        if (!string.IsNullOrEmpty(language) && lang == null)
            return Message(400, "Unknown language: " + language);
        foreach (string field in ProfileFields.Where(f => p[f] != null))
            a.Profile[field] = Str(p[field]);
        if (lang != null)
            a.Profile["languageId"] = (int)lang["Value"];
        return Json(200, Details(a));
    }

    // Success is an empty reply.
    Response ChangePassword(Account a, JsonNode b)
    {
        string password = Str(b?["newPassword"]) ?? "";
        if (Str(b?["oldPassword"]) != a.Password)
            return Message(400, "The old password is incorrect.");
        if (password.Length < 6 || password != Str(b["confirmPassword"]))
            return Message(400, "The new password must have 6 characters or more and match its confirmation.");
        a.Password = password;
        return Text(200, "", "application/json");
    }

    Response Forgot(string email)
    {
        if (!Accounts.TryGetValue(email, out var a))
            return Text(404, "No account uses the e-mail address " + email + ".");
        a.ResetCode = RandomNumberGenerator.GetInt32(100000, 1000000).ToString();
        Send(a.Email, "Partner Portal password reset", "Your password reset code is " + a.ResetCode + ".");
        return Text(200, "", "application/json");
    }

    Response AssetList(Request r, IEnumerable<Asset> found)
    {
        var all = found.ToList();
        int max = int.TryParse(r.Arg("maxResults"), out int m) && m > 0 ? m : 100, skip = int.TryParse(r.Arg("skipResults"), out int s) ? Math.Max(s, 0) : 0;
        string Link(int from) => DamUrl + r.Path + "?" + string.Join("&", new Dictionary<string, string>(r.Query) { ["skipResults"] = from.ToString() }
            .Select(q => q.Key + "=" + Uri.EscapeDataString(q.Value)));
        return Json(200, new
        {
            selfLink = Link(skip), nextLink = skip + max < all.Count ? Link(skip + max) : null, totalItems = all.Count, items = all.Skip(skip).Take(max).Select(Item)
        });
    }

    object Item(Asset x)
    {
        string self = DamUrl + "/api/v1/assets/" + x.Id;
        bool file = x.Type != "folder";
        return new
        {
            id = x.Id, selfLink = self, title = x.Title, description = x.Title, mimeType = MimeTypes[x.Type], tags = x.Tags, isSticky = false,
            fileName = file ? x.FileName : null, fileExtension = file ? Path.GetExtension(x.FileName)[1..] : null,
            fileSize = file ? Content(x).Length : 0, downloadLink = file ? self + "/download" : null
        };
    }

    // fLis.json lists the folders beside it; Products.json is the catalogue the server holds.
    byte[] Content(Asset x) => x.Type switch
    {
        "pdf" => Pdf(x.Title, "From the asset server: " + x.FileName + ", tags " + string.Join(", ", x.Tags) + "."),
        "upg" => Encoding.ASCII.GetBytes("PRITARO-UPG " + x.Title + "\n" + new string('\0', 4096)),
        _ => Encoding.UTF8.GetBytes(x.FileName == "Products.json" ? ProductFile : x.FileName != "fLis.json" ? Resource(x.FileName) : ToJson(new
        {
            product_folders = new[]
            {
                new
                {
                    product_name = "All Documentation",
                    items = Assets.Where(f => f.Parent == x.Parent && f.Type == "folder").Select(f => new { id = f.Id, title = f.Title })
                }
            }
        }))
    };
}
