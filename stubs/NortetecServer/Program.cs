// Stand-in for Nortetec's servers, which cannot be had here: the station back end (BackendApi/BackendClient.cs),
// the login portal (BackendClient's NortetecLogin, NortetecValidateLogin, NortetecLogout) and the Photon address
// search (API/AddressSearch.cs), in one program over the data files in data/ (stations, removed ids, mapping,
// icons, users, addresses, attachment images). Notes, busy states and login tokens are kept in memory.
// Start: dotnet run --project stubs/NortetecServer -- <port>   (listens on 127.0.0.1:<port>)
using System.Diagnostics;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

/// <summary>
/// Reads the JSON data files once in Start and serves them from memory through ASP.NET Core routes,
/// behind a middleware that answers 401 to back-end and maintenance requests without the app's
/// Basic header, except attachment downloads. Notes, busy states and tokens sit in dictionaries
/// that the handlers touch only under one lock. A status note also overwrites is_Active on the
/// loaded station, so later searches return it. Searches filter with Matches, order by SortKey with
/// station id as tie-break, then page; address routes rank features by word prefixes or by
/// distance.
/// </summary>
public static class NortetecServer
{
    const string Backend = "/lnma/mobile-2.0/", Portal = "/app/rest-2.0/";
    static readonly JsonSerializerOptions Plain = new() { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

    public static void Main(string[] args)
    {
        var app = Start(int.Parse(args[0]), args.Length > 1 ? args[1] : null);
        Console.WriteLine("Nortetec stand-in servers on http://127.0.0.1:" + args[0] + "/");
        app.WaitForShutdown();
    }

    public static WebApplication Start(int port, string dataDir = null)
    {
        dataDir ??= Path.Combine(AppContext.BaseDirectory, "data");
        JsonObject Load(string name)   // each file says what it is under "about", which is not served
        {
            var file = JsonNode.Parse(File.ReadAllText(Path.Combine(dataDir, name))).AsObject();
            file.Remove("about");
            return file;
        }
        var stations = Load("stations.json")["stations"].AsArray().Select(s => s.AsObject()).ToList();
        var removed = Load("removed.json")["removed"].AsArray();
        var mapping = Load("mapping.json");
        var icons = Load("icons.json");
        var users = Load("users.json")["users"].AsArray();
        var addresses = Load("addresses.json")["features"].AsArray();
        var gate = new object();
        var notes = new Dictionary<long, JsonObject>();                      // station id -> {key: {"data": value}}
        var noteFiles = new Dictionary<string, (string Type, byte[] Bytes)>(); // "id/name" -> note attachment
        var busy = new JsonObject();                                          // station id -> [{connector_id, busyTime}]
        var tokens = new Dictionary<string, string>();                        // token -> user's display name

        var builder = WebApplication.CreateBuilder();
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        builder.WebHost.UseUrls("http://127.0.0.1:" + port);
        var app = builder.Build();

        // The back end answers only the app's Basic authorization (Config.Application.AuthHeaderValue), except
        // for attachments: the views load those as image URIs (UriImageSource), which send no header.
        app.Use(async (context, next) =>
        {
            var path = context.Request.Path.Value;
            if ((path.StartsWith(Backend) || path.StartsWith("/maintenance/")) && !path.Contains("/attachments/")
                && context.Request.Headers.Authorization.ToString() != "Basic " + Nortetec.Config.Application.AuthHeaderValue)
            {
                context.Response.StatusCode = 401;
                await context.Response.WriteAsync("{\"statusCode\":401,\"error\":\"unauthorized\"}");
                return;
            }
            await next();
        });

        app.MapGet("/maintenance/", () => Json(new JsonObject { ["maintenance"] = false }));
        app.MapPost(Backend + "cs/", async (HttpRequest request) =>
        {
            try { return Json(Search(stations, await Body(request))); }
            catch (Exception e) { return Json(new JsonObject { ["status"] = 400, ["error"] = e.Message }, 400); }
        });
        // A station without images has an empty image list, which the app reads as "no images (left)".
        app.MapGet(Backend + "cst/{id}", (long id) => stations.Find(s => (long)s["nortetec_id"] == id) is { } s ? Json(Images(s)) : Results.NotFound());
        app.MapGet(Backend + "cs/{id}/attachments/{name}", (long id, string name) =>
            stations.Find(s => (long)s["nortetec_id"] == id)?["images"]?.AsArray().Any(i => (string)i["name"] == name) == true
                ? Results.Bytes(File.ReadAllBytes(Path.Combine(dataDir, "attachments", name)), "image/png") : Results.NotFound());

        app.MapGet(Backend + "csIdsNote", () => { lock (gate) return Json(new JsonArray(notes.Keys.Select(id => (JsonNode)id).ToArray())); });
        app.MapGet(Backend + "csNotes/{id}", (long id) => { lock (gate) return Json(notes.GetValueOrDefault(id) ?? new JsonObject()); });
        app.MapGet(Backend + "csNotes/{id}/attachments/{name}", (string id, string name) =>
        {
            lock (gate) return noteFiles.TryGetValue(id + "/" + name, out var file) ? Results.Bytes(file.Bytes, file.Type) : Results.NotFound();
        });
        app.MapPut(Backend + "csNotes/{name}", async (HttpRequest request) =>
        {
            var note = await Body(request);
            long id = (long)note["nortetec_id"];
            var data = note["data"]?.AsObject() ?? new JsonObject();
            bool newStation = data["newcs"] is JsonObject;
            if (newStation) data = data["newcs"].AsObject();
            lock (gate)
            {
                if (!notes.TryGetValue(id, out var stored)) notes[id] = stored = new JsonObject();
                foreach (var (key, value) in data)
                {
                    if (value == null) continue;
                    if (value is JsonObject fields && key is "address" or "details" or "nortetec_data")
                        foreach (var (field, v) in fields.Where(f => f.Value != null)) stored[key + "." + field] = Data(v.DeepClone());
                    else if (key == "images")
                    {
                        var images = (stored["images"] ??= Data(new JsonObject { ["created"] = new JsonArray(), ["removed"] = new JsonArray() }))["data"];
                        foreach (var list in new[] { "created", "removed" })
                            foreach (var name in value[list]?.AsArray() ?? new JsonArray())
                                images[list].AsArray().Add(new JsonObject { ["id"] = id.ToString(), ["name"] = name.DeepClone() });
                    }
                    else stored[key] = Data(newStation && key == "connectors" ? new JsonObject { ["created"] = value.DeepClone() } : value.DeepClone());
                }
                // A status report (is_Active) sets the station's state, which its pin and details show.
                if (!newStation && data["is_Active"] is JsonObject state && stations.Find(s => (long)s["nortetec_id"] == id) is { } station)
                    station["is_Active"] = state.DeepClone();
                foreach (var (name, file) in note["_attachments"]?.AsObject() ?? new JsonObject())
                    noteFiles[id + "/" + name] = ((string)file["content_type"], Convert.FromBase64String((string)file["data"]));
            }
            return Json(new JsonObject { ["statusCode"] = 201, ["id"] = id }, 201);
        });

        app.MapGet(Backend + "csIdsBusy", () => { lock (gate) return Json(busy); });
        app.MapPut(Backend + "csBusys/{name}", async (HttpRequest request) =>
        {
            var note = await Body(request);
            var state = note["data"]["busy"];
            string id = note["nortetec_id"].ToString();
            int connector = (int)state["connector_id"];
            lock (gate)
            {
                if (busy[id] is not JsonArray list) busy[id] = list = new JsonArray();
                foreach (var old in list.Where(e => (int)e["connector_id"] == connector).ToList()) list.Remove(old);
                if (state["status"].ToString() is "1" or "Occupy") list.Add(new JsonObject { ["connector_id"] = connector, ["busyTime"] = state["dateTime"]?.DeepClone() });
                if (list.Count == 0) busy.Remove(id);
            }
            return Json(new JsonObject { ["statusCode"] = 201 }, 201);
        });

        app.MapGet(Backend + "csMapping/", () => Json(mapping));
        app.MapGet(Backend + "csMapping/revision/", () => Json(Revision(mapping)));
        app.MapGet(Backend + "csIconMapping/", () => Json(icons));
        app.MapGet(Backend + "csIconMapping/revision/", () => Json(Revision(icons)));
        app.MapGet(Backend + "csIdsRemoved/{after}", (long after) =>
            Json(new JsonArray(removed.Where(r => (long)r["lastUpdate"] >= after).Select(r => r.DeepClone()).ToArray())));

        app.MapPost(Portal + "login", async (HttpRequest request) =>
        {
            var login = await Body(request);
            if (login?["email"] == null || login["password"] == null) return Json(Error("e-mail and password required"), 400);
            var user = users.FirstOrDefault(u => string.Equals((string)u["email"], (string)login["email"], StringComparison.OrdinalIgnoreCase));
            if (user == null || (string)user["password"] != (string)login["password"]) return Json(Error("wrong e-mail or password"), 401);
            var token = Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant();
            lock (gate) tokens[token] = (string)user["user"];
            return Json(new JsonObject { ["token"] = token, ["user"] = (string)user["user"] });
        });
        app.MapPost(Portal + "validateToken", async (HttpRequest request) =>
        {
            var token = (string)(await Body(request))?["token"] ?? "";
            lock (gate) return tokens.TryGetValue(token, out var user) ? Json(new JsonObject { ["token"] = token, ["user"] = user }) : Json(Error("invalid token"), 401);
        });
        app.MapPost(Portal + "logout", async (HttpRequest request) =>
        {
            var token = (string)(await Body(request))?["token"] ?? "";
            lock (gate) return tokens.Remove(token) ? Json(new JsonObject()) : Json(Error("invalid token"), 401);
        });

        // Photon: every word of q must begin a word of the address; exact words first, then the shortest address.
        app.MapGet("/api/", (string q) =>
        {
            var words = Words(q ?? "");
            return Json(Features(addresses.Where(f => words.Length > 0 && words.All(w => Words(Text(f)).Any(t => t.StartsWith(w))))
                .OrderByDescending(f => words.Count(w => Words(Text(f)).Contains(w))).ThenBy(f => Words(Text(f)).Length)));
        });
        app.MapGet("/reverse", (double lat, double lon) =>
            Json(Features(addresses.OrderBy(f => Km((lat, lon), (Num(f["geometry"]["coordinates"][1]), Num(f["geometry"]["coordinates"][0])))).Take(1))));

        app.Start();
        return app;
    }

    // Evaluates the posted query (filtered query and filter, and/or/not, match_all, term(s), match, range,
    // geo_bounding_box, geo_distance), sorts (_geo_distance or a field), pages with from/size and answers
    // each hit with its partial fields, or its _source when none are asked for.
    static JsonObject Search(List<JsonObject> stations, JsonNode request)
    {
        var watch = Stopwatch.StartNew();
        var sort = request["sort"]?.AsArray().Select(c => c.AsObject().First()).ToList() ?? new();
        var hits = stations.Where(s => request["query"] == null || Matches(s, request["query"]))
            .Select(s => (Doc: s, Keys: sort.Select(c => SortKey(s, c.Key, c.Value)).ToList())).ToList();
        hits.Sort((a, b) => a.Keys.Zip(b.Keys, (x, y) => x.Desc ? y.Value.CompareTo(x.Value) : x.Value.CompareTo(y.Value))
            .Append(((long)a.Doc["nortetec_id"]).CompareTo((long)b.Doc["nortetec_id"])).FirstOrDefault(c => c != 0));
        var page = hits.Skip((int?)request["from"] ?? 0).Take((int?)request["size"] ?? 10).Select(h =>
        {
            var hit = new JsonObject { ["_index"] = "nortetec", ["_type"] = "charging-station", ["_id"] = h.Doc["_id"]?.DeepClone(), ["_score"] = null };
            if (request["partial_fields"] is JsonObject partial)
                hit["fields"] = new JsonObject(partial.Select(p => KeyValuePair.Create(p.Key, Project(h.Doc, "", Strings(p.Value["include"]), Strings(p.Value["exclude"])))));
            else hit["_source"] = h.Doc.DeepClone();
            if (sort.Count > 0) hit["sort"] = new JsonArray(h.Keys.Select(k => (JsonNode)k.Value).ToArray());
            return (JsonNode)hit;
        }).ToArray();
        return new JsonObject
        {
            ["took"] = (int)watch.ElapsedMilliseconds, ["timed_out"] = false,
            ["_shards"] = new JsonObject { ["total"] = 1, ["successful"] = 1, ["failed"] = 0 },
            ["hits"] = new JsonObject { ["total"] = hits.Count, ["max_score"] = null, ["hits"] = new JsonArray(page) }
        };
    }

    static bool Matches(JsonNode doc, JsonNode clause) => clause.AsObject().All(p => p.Key switch
    {
        "filtered" => Matches(doc, p.Value["query"] ?? new JsonObject()) && (p.Value["filter"] == null || Matches(doc, p.Value["filter"])),
        "and" => p.Value.AsArray().All(c => Matches(doc, c)),
        "or" => p.Value.AsArray().Any(c => Matches(doc, c)),
        "not" => !Matches(doc, p.Value["filter"] ?? p.Value),
        "match_all" => true,
        "term" or "match" => Field(p.Value, out var value) is var f && Values(doc, f).Any(x => Same(x, value)),
        "terms" => Field(p.Value, out var list) is var f && Values(doc, f).Any(x => list.AsArray().Any(y => Same(x, y))),
        "range" => Field(p.Value, out var range) is var f && Values(doc, f).Any(x => InRange(Num(x), range)),
        "geo_bounding_box" => Field(p.Value, out var box) is var f && Values(doc, f).Any(x =>
            Num(x["lat"]) <= Num(box["top_left"]["lat"]) && Num(x["lat"]) >= Num(box["bottom_right"]["lat"])
            && Num(x["lon"]) >= Num(box["top_left"]["lon"]) && Num(x["lon"]) <= Num(box["bottom_right"]["lon"])),
        "geo_distance" => Field(p.Value, out var center) is var f && Values(doc, f).Any(x => Km(Point(x), Point(center)) <= Kilometres((string)p.Value["distance"])),
        _ => throw new NotSupportedException("unknown query clause " + p.Key)
    });

    static (double Value, bool Desc) SortKey(JsonNode doc, string key, JsonNode spec)
    {
        bool desc = (string)(spec is JsonObject ? spec["order"] : spec) == "desc";
        if (key != "_geo_distance")
            return (Values(doc, key).Select(Num).DefaultIfEmpty(desc ? double.MinValue : double.MaxValue).First(), desc);
        var km = Km(Point(Values(doc, Field(spec, out var center)).First()), Point(center));
        return ((string)spec["unit"] switch { "m" => km * 1000, "mi" => km / 1.609344, _ => km }, desc);
    }

    // The one field a clause names, beside options such as geo_distance's distance, order or unit.
    static string Field(JsonNode body, out JsonNode value)
    {
        var field = body.AsObject().First(p => p.Key is not ("distance" or "distance_type" or "order" or "unit" or "mode"));
        value = field.Value;
        return field.Key;
    }

    // A field's values, arrays flattened (connectors.lnmaPlugTypeSearchKeys gives every connector's keys);
    // the index keeps each station's position as lsdetails.coordinates.
    static IEnumerable<JsonNode> Values(JsonNode doc, string path)
    {
        IEnumerable<JsonNode> nodes = new[] { doc };
        foreach (var part in path.Replace("lsdetails.", "").Split('.'))
            nodes = nodes.SelectMany(Flat).Select(n => (n as JsonObject)?[part]).Where(n => n != null);
        return nodes.SelectMany(Flat);
    }

    static IEnumerable<JsonNode> Flat(JsonNode node) => node is JsonArray a ? a.Where(n => n != null) : new[] { node };

    // Partial fields: keeps the leaves whose path matches an include pattern ("address.*") and no exclude pattern.
    static JsonNode Project(JsonNode node, string path, string[] include, string[] exclude)
    {
        if (node is JsonObject o)
        {
            var kept = new JsonObject();
            foreach (var (key, value) in o)
                if (Project(value, path == "" ? key : path + "." + key, include, exclude) is { } child) kept[key] = child;
            return kept.Count > 0 ? kept : null;
        }
        if (node is JsonArray a && a.Any(n => n is JsonObject))
        {
            var kept = a.Select(n => Project(n, path, include, exclude)).Where(n => n != null).ToArray();
            return kept.Length > 0 ? new JsonArray(kept) : null;
        }
        return (include.Length == 0 || Glob(include, path)) && !Glob(exclude, path) ? node?.DeepClone() : null;
    }

    static bool Glob(string[] patterns, string path) => patterns.Any(p => Regex.IsMatch(path, "^" + Regex.Escape(p).Replace("\\*", ".*") + "$"));
    static string[] Strings(JsonNode node) => node?.AsArray().Select(n => (string)n).ToArray() ?? Array.Empty<string>();
    static bool Same(JsonNode a, JsonNode b) => string.Equals(a.ToString(), b.ToString(), StringComparison.OrdinalIgnoreCase);
    static double Num(JsonNode n) => double.Parse(n.ToString(), CultureInfo.InvariantCulture);

    static bool InRange(double x, JsonNode range) =>
        (range["gte"] == null || x >= Num(range["gte"])) && (range["gt"] == null || x > Num(range["gt"]))
        && (range["lte"] == null || x <= Num(range["lte"])) && (range["lt"] == null || x < Num(range["lt"]));

    static (double Lat, double Lon) Point(JsonNode n) => (Num(n["lat"]), Num(n["lon"]));

    // "10km", "500m", "3mi"; a bare number is metres.
    static double Kilometres(string distance)
    {
        var m = Regex.Match(distance.Trim(), @"^([\d.]+)\s*(km|mi|m)?$");
        double value = double.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture);
        return m.Groups[2].Value switch { "km" => value, "mi" => value * 1.609344, _ => value / 1000 };
    }

    static double Km((double Lat, double Lon) a, (double Lat, double Lon) b)
    {
        static double Rad(double d) => d * Math.PI / 180;
        var h = Math.Pow(Math.Sin(Rad(b.Lat - a.Lat) / 2), 2) + Math.Cos(Rad(a.Lat)) * Math.Cos(Rad(b.Lat)) * Math.Pow(Math.Sin(Rad(b.Lon - a.Lon) / 2), 2);
        return 2 * 6371.0088 * Math.Asin(Math.Sqrt(h));
    }

    static string[] Words(string text) => text.ToLowerInvariant().Split(new[] { ' ', ',', '-' }, StringSplitOptions.RemoveEmptyEntries);
    static string Text(JsonNode feature) => string.Join(" ", feature["properties"].AsObject()
        .Where(p => p.Key is not ("osm_key" or "osm_value" or "countrycode")).Select(p => p.Value?.ToString()));
    static JsonObject Features(IEnumerable<JsonNode> features) =>
        new() { ["type"] = "FeatureCollection", ["features"] = new JsonArray(features.Select(f => f.DeepClone()).ToArray()) };

    static JsonObject Revision(JsonNode doc) => new() { ["_id"] = doc["_id"].DeepClone(), ["_rev"] = doc["_rev"].DeepClone() };
    static JsonObject Data(JsonNode value) => new() { ["data"] = value };
    static JsonObject Images(JsonObject station) { station["images"] ??= new JsonArray(); return station; }
    static JsonObject Error(string message) => new() { ["error"] = message };

    static async Task<JsonNode> Body(HttpRequest request)
    {
        try { return JsonNode.Parse(await new StreamReader(request.Body).ReadToEndAsync()); }
        catch (JsonException) { return null; }
    }

    static IResult Json(JsonNode node, int status = 200) => Results.Text(node.ToJsonString(Plain), "application/json", Encoding.UTF8, status);
}
