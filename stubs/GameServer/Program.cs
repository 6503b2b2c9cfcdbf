// Stand-in for the game's server and the Roads API: login, player, purchases, missions from missions.json, and a made-up street grid; not the real service.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

GameServerApp.Start(args).WaitForShutdown();

/// <summary>
/// Builds and starts the stand-in; a test can call Start(new[] { "--port", "0" }) and read the bound
/// address from app.Urls, then StopAsync it. State lives in the app, so each app starts fresh.
/// </summary>
public static class GameServerApp
{
    static readonly JsonSerializerOptions Json = new() { PropertyNamingPolicy = null };
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    sealed class Account { public long Zcash; public Dictionary<string, long> Best = new(); }
    sealed class Session { public Account Account; public bool IsNew; }

    public static WebApplication Start(string[] args)
    {
        WebApplication app = Build(args);
        app.Start();
        Console.WriteLine("GameServer listening on " + app.Urls.First());
        return app;
    }

    public static WebApplication Build(string[] args)
    {
        int port = 5080, minVersion = 0;
        const long startZcash = 500;
        const string updateId = "com.example.zombies";
        var debugDevices = new HashSet<string>();
        for (int i = 0; i < args.Length; i++)
        {
            string v = i + 1 < args.Length ? args[i + 1] : throw new ArgumentException("missing value for " + args[i]);
            switch (args[i++])
            {
                case "--port": port = int.Parse(v, Inv); break;
                case "--min-client-version": minVersion = int.Parse(v, Inv); break;
                case "--debug-devices": debugDevices.UnionWith(v.Split(',', StringSplitOptions.RemoveEmptyEntries)); break;
                default: throw new ArgumentException("unknown option " + args[i - 1]);
            }
        }

        // missions.json sits beside the assembly (copied to the output).
        string dataPath = Path.Combine(AppContext.BaseDirectory, "missions.json");
        JsonObject data = JsonNode.Parse(File.ReadAllText(dataPath)).AsObject();
        var missions = data["Missions"].AsArray().Select(m => m.AsObject()).ToList();
        var packs = data["CoinPacks"].AsObject().ToDictionary(p => p.Key, p => (long)p.Value);

        var accounts = new Dictionary<string, Account>();
        var sessions = new Dictionary<string, Session>();
        var seenTransactions = new HashSet<string>();
        object gate = new();

        var builder = WebApplication.CreateBuilder(new WebApplicationOptions
        {
            ContentRootPath = AppContext.BaseDirectory,
            EnvironmentName = "Production",
            ApplicationName = typeof(GameServerApp).Assembly.GetName().Name,
        });
        builder.Logging.ClearProviders();
        builder.WebHost.ConfigureKestrel(k => k.Listen(IPAddress.Loopback, port));
        WebApplication app = builder.Build();

        app.Use(async (ctx, next) =>
        {
            await next();
            string q = ctx.Request.QueryString.Value ?? "";
            if (q.Length > 80) q = q.Substring(0, 77) + "...";
            Console.WriteLine($"{ctx.Request.Method} {ctx.Request.Path}{q} -> {ctx.Response.StatusCode}");
        });

        IResult Ok(object o) => Results.Json(o, Json);
        static IResult Fail(int code, string msg) => Results.Json(new { error = msg }, Json, statusCode: code);

        Session SessionOf(HttpRequest r)
        {
            string id = r.Headers["sessionId"].ToString();
            return id.Length > 0 && sessions.TryGetValue(id, out Session s) ? s : null;
        }

        static async Task<JsonNode> Body(HttpRequest r)
        {
            try { return JsonNode.Parse(await new StreamReader(r.Body).ReadToEndAsync()); }
            catch (JsonException) { return null; }
        }

        static string Str(JsonNode n, string key) => n?[key] is JsonValue v && v.TryGetValue(out string s) ? s : null;
        static long Num(JsonNode n, string key) => n?[key] is JsonValue v && v.TryGetValue(out long l) ? l : 0;

        IResult Login(string accountKey, string deviceId, long clientVersion, bool versionCheck)
        {
            lock (gate)
            {
                bool created = !accounts.TryGetValue(accountKey, out Account acc);
                if (created) accounts[accountKey] = acc = new Account { Zcash = startZcash };
                string sid = Guid.NewGuid().ToString();
                sessions[sid] = new Session { Account = acc, IsNew = created };
                bool update = versionCheck && clientVersion < minVersion;
                return Ok(new
                {
                    sessionId = sid,
                    debugClient = deviceId != null && debugDevices.Contains(deviceId),
                    updateClient = update,
                    updateClientId = update ? updateId : null,
                    newAccountCreated = created,
                });
            }
        }

        object PlayerOf(string sid, Session s) => new
        {
            sessionId = sid,
            isNewPlayer = s.IsNew ? "True" : "False",
            zcash = s.Account.Zcash,
            score = s.Account.Best.Values.Sum(),
        };

        JsonObject MissionOf(string id) => missions.FirstOrDefault(m => Str(m, "MissionId") == id);

        app.MapPost("/game/login/deviceid", async (HttpRequest r) =>
        {
            JsonNode b = await Body(r);
            string device = Str(b, "deviceId");
            if (string.IsNullOrEmpty(device)) return Fail(400, "deviceId missing");
            return Login("device:" + device, device, Num(b, "clientVersion"), true);
        });

        app.MapPost("/game/login/facebook", async (HttpRequest r) =>
        {
            JsonNode b = await Body(r);
            string user = Str(b, "userId"), token = Str(b, "accessToken");
            if (string.IsNullOrEmpty(user) || string.IsNullOrEmpty(token)) return Fail(401, "not signed in to Facebook");
            long version = Num(b, "clientVersion");
            return Login("facebook:" + user, Str(b, "deviceId"), version, version > 0);
        });

        app.MapGet("/game/player", (HttpRequest r) =>
        {
            Session s = SessionOf(r);
            if (s == null) return Fail(401, "unknown session");
            lock (gate) return Ok(PlayerOf(r.Headers["sessionId"], s));
        });

        app.MapPost("/game/player/buy", (HttpRequest r) =>
        {
            Session s = SessionOf(r);
            if (s == null) return Fail(401, "unknown session");
            if (!long.TryParse(r.Query["totalPrice"], NumberStyles.Integer, Inv, out long price) || price < 0)
                return Fail(400, "bad totalPrice");
            lock (gate)
            {
                if (s.Account.Zcash < price) return Fail(400, "not enough zcash");
                s.Account.Zcash -= price;
                return Ok(PlayerOf(r.Headers["sessionId"], s));
            }
        });

        app.MapPost("/game/purchase", async (HttpRequest r) =>
        {
            Session s = SessionOf(r);
            if (s == null) return Fail(401, "unknown session");
            JsonNode b = await Body(r);
            string tid = Str(b, "TransactionID"), product = null;
            try { product = Str(JsonNode.Parse(Str(b, "Payload") ?? "null"), "productId"); }
            catch (JsonException) { }
            lock (gate)
            {
                bool ok = !string.IsNullOrEmpty(tid) && product != null && packs.ContainsKey(product) && seenTransactions.Add(tid);
                if (ok) s.Account.Zcash += packs[product];
                return Ok(new { error = !ok, zcash = s.Account.Zcash });
            }
        });

        app.MapGet("/game/missions", (HttpRequest r) =>
        {
            Session s = SessionOf(r);
            if (s == null) return Fail(401, "unknown session");
            lock (gate)
                return Ok(new
                {
                    MissionList = missions.Select(m => new
                    {
                        MissionId = int.Parse(Str(m, "MissionId"), Inv),
                        Name = Str(m, "Name"),
                        Description = Str(m, "Description"),
                        State = s.Account.Best.ContainsKey(Str(m, "MissionId")) ? "Completed" : Str(m, "State"),
                    }).ToArray(),
                });
        });

        app.MapGet("/game/missions/{id}", (HttpRequest r, string id) =>
        {
            if (SessionOf(r) == null) return Fail(401, "unknown session");
            JsonObject m = MissionOf(id);
            if (m == null) return Fail(404, "unknown mission");
            var copy = m.DeepClone().AsObject();
            copy.Remove("RewardZcash");
            copy["State"] = "Open";
            copy["MissionStartTime"] = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            return Results.Text(copy.ToJsonString(), "application/json");
        });

        app.MapPost("/game/missions/{id}/complete", (HttpRequest r, string id) =>
        {
            Session s = SessionOf(r);
            if (s == null) return Fail(401, "unknown session");
            JsonObject m = MissionOf(id);
            if (m == null) return Fail(404, "unknown mission");
            long Q(string k) => double.TryParse(r.Query[k], NumberStyles.Float, Inv, out double d) ? (long)d : 0;
            long score = Num(m, "MissionBonus") + Q("itemsPicked") * Num(m, "ItemFactor")
                + Q("objectives") * Num(m, "ObjectiveFactor") + Q("zombiesKilled") * Num(m, "KillFactor");
            long reward = Num(m, "RewardZcash");
            lock (gate)
            {
                var best = s.Account.Best;
                string status = !best.TryGetValue(id, out long old) ? "FIRST" : score > old ? "REPLACE" : "INFERIOR";
                if (status != "INFERIOR") best[id] = score;
                s.Account.Zcash += reward;
                return Ok(new
                {
                    scoreMission = score,
                    scoreTotal = best.Values.Sum(),
                    zcashMission = reward,
                    zcashTotal = s.Account.Zcash,
                    status,
                });
            }
        });

        // Streets run along every 0.001 degree of latitude and of longitude; a point goes onto the
        // nearer street line, and points more than 30 m from both are left out.
        app.MapGet("/v1/nearestRoads", (HttpRequest r) =>
        {
            string points = r.Query["points"];
            if (string.IsNullOrEmpty(points)) return Fail(400, "points missing");
            const double metresPerDegree = 111319, step = 0.001;
            var snapped = new List<object>();
            string[] list = points.Split('|');
            for (int i = 0; i < list.Length; i++)
            {
                string[] ll = list[i].Split(',');
                if (ll.Length != 2 || !double.TryParse(ll[0], NumberStyles.Float, Inv, out double lat)
                    || !double.TryParse(ll[1], NumberStyles.Float, Inv, out double lng))
                    return Fail(400, "bad point " + list[i]);
                double latLine = Math.Round(lat / step) * step, lngLine = Math.Round(lng / step) * step;
                double toLatLine = Math.Abs(lat - latLine) * metresPerDegree;
                double toLngLine = Math.Abs(lng - lngLine) * metresPerDegree * Math.Cos(lat * Math.PI / 180);
                if (Math.Min(toLatLine, toLngLine) > 30) continue;
                double sLat = Math.Round(toLatLine <= toLngLine ? latLine : lat, 7);
                double sLng = Math.Round(toLatLine <= toLngLine ? lng : lngLine, 7);
                snapped.Add(new
                {
                    location = new { latitude = sLat, longitude = sLng },
                    originalIndex = i,
                    placeId = "grid-" + sLat.ToString("0.#######", Inv) + "-" + sLng.ToString("0.#######", Inv),
                });
            }
            return Ok(new { snappedPoints = snapped });
        });

        return app;
    }
}
