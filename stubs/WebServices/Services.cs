// Stand-in for the maker's other web services, with the replies the app reads: knowledge base, warranty,
// tickets, Express RMA and RMA status, training status, the design tool's members, partner alerts and
// Google's static map. Data/kb.json, Data/units.txt and Data/portal.json hold their records.
using System.Globalization;
using System.Net;
using System.Text.Json.Nodes;

namespace StandIn.WebServices;

public partial class WebServer
{
    const StringComparison NoCase = StringComparison.OrdinalIgnoreCase;

    static string[] Names(JsonNode issue) => issue["products"].AsArray().Select(Str).ToArray();

    JsonNode Release(JsonNode id) => id == null ? null : kb["products"].AsArray().SelectMany(p => p["releases"].AsArray()).First(r => (int)r[0] == (int)id);

    // The product is an id, a name, a family label ("All 8000 Series") or empty for all. An issue is in a
    // release if found in it or before and not fixed by then; a release name none of the products has
    // ("All Releases", "Select Release") leaves all. Every keyword must be in the text.
    Response KnowledgeBase(Request r)
    {
        var body = Parse(r.Body);
        if (r.Method != "POST" || !r.Path.StartsWith("/api/v1/kb/"))
            return null;
        if (AuthOf(body) == null)
            return Denied;
        JsonArray products = kb["products"].AsArray(), issues = kb["issues"].AsArray();
        if (r.Path == "/api/v1/kb/products")
            return Json(200, products.Select(p => new
            {
                productId = Str(p["productId"]), productName = Str(p["productName"]), count = issues.Count(i => Names(i).Contains(Str(p["productName"])))
            }));
        if (r.Path.StartsWith("/api/v1/kb/products/"))
            return products.FirstOrDefault(p => Str(p["productId"]).Equals(r.Path.Split('/').Last(), NoCase)) is { } product
                ? Json(200, product["releases"].AsArray().Select(x => new { releaseId = (int)x[0], name = Str(x[1]), releaseDate = Str(x[2]) }))
                : Text(404, "not found");
        if (r.Path != "/api/v1/kb/issues")
            return null;
        string wanted = Str(body["product"]) ?? "";
        var chosen = products.Where(p => wanted == "" || new[] { "productId", "productName", "family" }.Any(k => wanted.Equals(Str(p[k]), NoCase))).ToList();
        string date = Str(chosen.SelectMany(p => p["releases"].AsArray()).FirstOrDefault(x => Str(x[1]) == Str(body["releasename"]))?[2]);
        var words = (Str(body["keywords"]) ?? "").Split(' ', StringSplitOptions.RemoveEmptyEntries);
        var found = issues.Where(i => Names(i).Intersect(chosen.Select(p => Str(p["productName"]))).Any()
                && (date == null || string.CompareOrdinal(Str(Release(i["found"])[2]), date) <= 0
                    && (i["fixed"] == null || string.CompareOrdinal(Str(Release(i["fixed"])[2]), date) > 0))
                && words.All(w => (Str(i["description"]) + " " + Str(i["workaround"])).Contains(w, NoCase)))
            .Select(i => new
            {
                issueId = (int)i["issueId"], description = Str(i["description"]), workaround = Str(i["workaround"]),
                foundInWhichRelease = (int)i["found"], foundInWhichReleaseName = Str(Release(i["found"])[1]),
                @fixed = i["fixed"] != null, fixedInWhichReleaseName = Str(Release(i["fixed"])?[1]) ?? "", fixedInWhichRelease = Str(i["fixed"]) ?? "",
                products = string.Join(",", Names(i).Select(n => Str(products.First(p => Str(p["productName"]) == n)["productId"]))),
                productNames = string.Join(", ", Names(i))
            }).ToList();
        return found.Count == 0 ? Text(404, "not found") : Json(200, found);
    }

    // Warranty by serial number (a POST carries the partner's credentials), and tickets.
    Response Vendor(Request r)
    {
        var body = Parse(r.Body);
        string last = r.Path.Split('/').Last();
        if (r.Path.StartsWith("/api/v1/warranty/"))
        {
            if (r.Method == "POST" && AuthOf(body) == null)
                return Denied;
            var u = Units.FirstOrDefault(x => x[0].Equals(last.Trim(), NoCase));
            return u == null ? Json(404, new { status = new { code = 404, description = "Serial number " + last + " not found" }, info = (object)null })
                : Json(200, new
                {
                    status = new { code = 200, description = "OK" },
                    info = new
                    {
                        serial = u[0], product = u[1], productDesc = u[2], productLine = u[3], warrantyExpire = u[4] + "T00:00:00", rmaSupport = u[5],
                        warrantyStatus = string.CompareOrdinal(u[4], DateTime.Today.ToString("yyyy-MM-dd")) >= 0 ? "In Warranty" : "Out of Warranty"
                    }
                });
        }
        if (r.Path.StartsWith("/api/v1/ticket/") && r.Method == "GET")
            return Tickets.TryGetValue(last, out var ticket) ? Json(200, ticket) : Message(404, "Ticket not found.");
        if (r.Path != "/api/v1/ticket" || r.Method != "POST")
            return null;
        if (AuthOf(body) is not { } a)
            return Denied;
        if (string.IsNullOrWhiteSpace(Str(body["ticket"]?["title"])))
            return Message(400, "A ticket needs a title.");
        string number = "CAS-" + nextTicket++;
        Tickets[number] = new()
        {
            ["ticketNumber"] = number, ["status"] = "Open", ["contact"] = a.Email, ["created"] = DateTime.UtcNow.ToString("s"), ["ticket"] = body["ticket"].DeepClone()
        };
        return Json(200, new { message = "", ticketNumber = number });
    }

    // A new RMA has no shipping until it ships; Data/portal.json seeds some that have.
    Response Rma(Request r)
    {
        if (r.Method == "GET" && r.Path.StartsWith("/api/v1/rma/"))
            return Rmas.TryGetValue(r.Path.Split('/').Last(), out var rma) ? Json(200, new { status = new { code = 0, description = "" }, info = rma })
                : Json(404, new { status = new { code = 404, description = "RMA not found" }, info = (object)null });
        var body = Parse(r.Body);
        if (r.Method != "POST" || r.Path is not ("/api/v1/rma" or "/api/v1/rma/shipping"))
            return null;
        if (AuthOf(body) is not { } a)
            return Denied;
        if (r.Path == "/api/v1/rma/shipping")
            return Json(200, Shipping(a));
        JsonNode product = body["productInformation"], ship = body["shippingDetails"], to = ship?["shipToAddress"];
        var unit = Units.FirstOrDefault(u => u[0].Equals(Str(product?["serialNumber"]), NoCase));
        if (unit == null)
            return Message(400, "The serial number " + Str(product?["serialNumber"]) + " is not registered.");
        if (new[] { ship?["firstName"], ship?["lastName"], to?["shipToStreet"], to?["shipToCity"], to?["shipToCountry"] }.Any(n => string.IsNullOrWhiteSpace(Str(n))))
            return Message(400, "The name and the ship-to street, city and country are required.");
        string number = "RMA" + nextRma++;
        Rmas[number] = new()
        {
            ["rmaNumber"] = number, ["rmaType"] = Str(product["rmaServiceLevel"]) ?? "Replacement", ["serial"] = unit[0], ["contact"] = a.Email,
            ["created"] = DateTime.UtcNow.ToString("s"), ["productInformation"] = product.DeepClone(), ["shippingDetails"] = ship.DeepClone(), ["shipping"] = null
        };
        return Json(200, new { message = "", rmaNumber = number });
    }

    object Shipping(Account a)
    {
        var p = a.Profile;
        var country = portal["countries"].AsArray().FirstOrDefault(c => Str(c["isoCode"]) == Str(p["country"]));
        var state = country?["States"].AsArray().FirstOrDefault(s => Str(s["isoCode"]) == Str(p["stateProvince"]));
        return new
        {
            firstName = Str(p["firstName"]), lastName = Str(p["lastName"]), company = Str(p["company"]), phone = Str(p["officePhone"]), email = a.Email,
            contactType = Str(portal["contactTypes"].AsArray().FirstOrDefault(t => Str(t["Value"]) == Str(p["contactTypeId"]))?["Text"]),
            trainingRef = Str(p["lmsUserName"]), sapid = Str(p["contactId"]), message = "",
            shipToAddress = new
            {
                shipToStreet = Str(p["addressLine1"]), shipToCity = Str(p["city"]), shipToZip = Str(p["postalCode"]),
                shipToProvince = Str(state?["label"]) ?? Str(p["stateProvince"]), shipToCountry = Str(country?["label"]) ?? Str(p["country"])
            }
        };
    }

    // The status request (0) only; the reply is its JSON text sent as a JSON string.
    Response Lms(Request r)
    {
        if (r.Path != "/api/v1/ux/request" || r.Method != "POST")
            return null;
        var body = Parse(r.Body);
        string request = Str(body?["requestid"]);
        bool enabled = portal["lmsUsers"].AsArray().Any(u => Str(u) == Str(body?["parameters"]?["userid"]));
        string error = request != "0" ? "Request " + request + " is not supported" : enabled ? null : "User Experience Not Enabled";
        return Json(200, ToJson(error == null ? new { IsError = false, Content = "", OperationStatus = "Enabled" }
            : new
            {
                IsError = true, Content = "", OperationStatus = "Failed",
                Error = new { ErrorCode = request != "0" ? "400" : "403", Message = error, Source = "LMS", Details = "" }
            }));
    }

    // Login and ResetPassword answer JSON, Register answers XML, as the app reads them.
    Response DesignService(Request r)
    {
        const string Base = "/membership/MembershipService.svc/User/";
        var parts = r.Path.StartsWith(Base) ? r.Path[Base.Length..].Split('/') : [];
        if (parts is ["Register"])
        {
            string user = r.Arg("user"), password = r.Arg("password");
            string error = !user.Contains('@') || r.Arg("name") == "" || password.Length < 6
                ? "An e-mail address, a name and a password of 6 characters or more are needed."
                : DesignMembers.ContainsKey(user) ? "The e-mail address is already registered." : null;
            if (error == null)
            {
                DesignMembers[user] = password;
                Send(user, "Welcome to the System Design Tool", "Hello " + r.Arg("name") + ", your account is ready.");
            }
            return Text(200, "<MembershipResponse xmlns=\"http://schemas.datacontract.org/2004/07/Membership\">"
                + $"<isError>{(error != null ? "true" : "false")}</isError><label>{(error != null ? "Registration Failed" : "Registered")}</label>"
                + $"<message>{WebUtility.HtmlEncode(error ?? "The account has been created.")}</message></MembershipResponse>", "application/xml");
        }
        if (parts is [var email, "Login"] && r.Method == "POST")
            return DesignMembers.TryGetValue(email, out var known) && Str(Parse(r.Body)) == known
                ? Json(200, new { isError = false, label = "", message = "Logged in." })
                : Json(200, new { isError = true, label = "Authentication Failed", message = "The e-mail address or the password is incorrect." });
        if (parts is not [var member, "ResetPassword"])
            return null;
        if (!DesignMembers.ContainsKey(member))
            return Json(200, new { isError = true, label = "Reset Failed", message = "No member uses the e-mail address " + member + "." });
        DesignMembers[member] = NewKey(4);
        Send(member, "System Design Tool password", "Your new password is " + DesignMembers[member] + ".");
        return Json(200, new { isError = false, label = "", message = "A new password has been sent." });
    }

    // Form posts (username, password, alertid) to Subscribe and UnSubscribe; GetAlerts (username, password)
    // lists the alerts with the account's subscriptions as {"d":{"Alerts":[{Id,Name,Subscribed}]}}.
    Response PartnerProfile(Request r)
    {
        if (!r.Path.StartsWith("/api/profile.asmx/") || r.Method != "POST")
            return null;
        var form = Form(r.Body);
        if (Login(form.GetValueOrDefault("username"), form.GetValueOrDefault("password")) is not { } a)
            return Json(401, new { d = "Invalid user name or password" });
        string method = r.Path.Split('/').Last();
        if (method == "GetAlerts")
            return Json(200, new { d = new { Alerts = portal["alerts"].AsArray().Select(x => new { Id = (int)x["Id"], Name = Str(x["Name"]), Subscribed = a.Alerts.Contains((int)x["Id"]) }) } });
        if (method is not ("Subscribe" or "UnSubscribe"))
            return null;
        if (!int.TryParse(form.GetValueOrDefault("alertid"), out int id) || !portal["alerts"].AsArray().Any(x => (int)x["Id"] == id))
            return Json(400, new { d = "Unknown alert" });
        _ = method == "Subscribe" ? a.Alerts.Add(id) : a.Alerts.Remove(id);
        return Json(200, new { d = "success" });
    }

    // A street grid that moves with the centre, and the marker in the middle.
    Response StaticMap(Request r)
    {
        // Only the size and centre arguments are read, so zoom, map type and any markers sent by
        // the app have no effect, unlike Google's Static Maps API, which draws the real streets
        // around the centre at the given zoom. Here the centre only shifts the grid, and the dark
        // marker is always drawn at the image's middle.
        var size = r.Arg("size").Split('x');
        var center = r.Arg("center").Split(',').Select(c => double.TryParse(c, NumberStyles.Float, CultureInfo.InvariantCulture, out double v) ? v : 0).ToArray();
        int w = Math.Clamp(int.TryParse(size[0], out int sw) ? sw : 300, 1, 640);
        int h = Math.Clamp(size.Length > 1 && int.TryParse(size[1], out int sh) ? sh : 200, 1, 640);
        int dx = (int)(center.ElementAtOrDefault(1) * 1e5 % 48) + 48, dy = (int)(center[0] * 1e5 % 48) + 48;
        return new Response
        {
            ContentType = "image/png",
            Body = Png(w, h, (x, y) => (x - w / 2) * (x - w / 2) + (y - h / 2) * (y - h / 2) < 49 ? 0x1e1e1e
                : (x + dx) % 48 < 4 || (y + dy) % 48 < 4 ? 0xffffff : 0xece8de)
        };
    }
}
