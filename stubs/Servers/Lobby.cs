// Stand-in for the lobby ("master") server: TCP on port 80, frames of NetLobbyConnection
// (int16 BE 541, int32 BE body length, UTF-8 JSON). Answers each api from the request and the
// records in Store; optionally redirects authorize to a second lobby address.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace StandIn.Servers
{
    public sealed class Lobby
    {
        static readonly JsonSerializerOptions Json = new() { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
        readonly Store _store;
        readonly IPEndPoint _endPoint;
        readonly string _hostName, _redirectHost;
        readonly int _pid, _redirectPid;
        TcpListener _listener;
        readonly List<TcpClient> _clients = new();
        public readonly List<string> Received = new();

        /// <param name="redirectHost">when set, authorize is answered with a redirect to this host and redirectPid</param>
        public Lobby(Store store, IPEndPoint endPoint, string hostName, int pid = 1, string redirectHost = null, int redirectPid = 2)
        {
            _store = store; _endPoint = endPoint; _hostName = hostName; _pid = pid; _redirectHost = redirectHost; _redirectPid = redirectPid;
        }

        public void Start()
        {
            _listener = new TcpListener(_endPoint);
            _listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            _listener.Start();
            Log($"lobby {_hostName} listening on {_endPoint}" + (_redirectHost != null ? $", redirecting authorize to {_redirectHost}" : ""));
            _ = AcceptLoop(_listener);
        }

        public void Stop()
        {
            _listener?.Stop();
            lock (_clients) { foreach (var c in _clients) c.Close(); _clients.Clear(); }
            Log($"lobby {_hostName} stopped");
        }

        async Task AcceptLoop(TcpListener listener)
        {
            while (true)
            {
                TcpClient c;
                try { c = await listener.AcceptTcpClientAsync(); } catch { return; }
                lock (_clients) _clients.Add(c);
                _ = Serve(c);
            }
        }

        async Task Serve(TcpClient c)
        {
            try
            {
                var s = c.GetStream();
                var head = new byte[6];
                while (true)
                {
                    await s.ReadExactlyAsync(head);
                    int len = (head[2] << 24) | (head[3] << 16) | (head[4] << 8) | head[5];
                    var body = new byte[len];
                    await s.ReadExactlyAsync(body);
                    string reply = Handle(Encoding.UTF8.GetString(body));
                    await s.WriteAsync(Frame(reply));
                    // A redirect hands the client to the other lobby: it reconnects there.
                    if (reply.Contains("\"redirect\":")) break;
                }
            }
            catch (Exception e) when (e is IOException or EndOfStreamException or ObjectDisposedException or SocketException) { }
            finally { lock (_clients) _clients.Remove(c); c.Close(); }
        }

        public static byte[] Frame(string json)
        {
            var b = Encoding.UTF8.GetBytes(json);
            var f = new byte[6 + b.Length];
            f[0] = 0x02; f[1] = 0x1D;
            f[2] = (byte)(b.Length >> 24); f[3] = (byte)(b.Length >> 16); f[4] = (byte)(b.Length >> 8); f[5] = (byte)b.Length;
            b.CopyTo(f, 6);
            return f;
        }

        JsonObject SystemBlock() => new() { ["host"] = _hostName, ["generation"] = 1, ["time"] = Store.NowMs, ["pid"] = _pid };

        string Reply(int id, string key, JsonNode payload) =>
            new JsonObject { ["requestId"] = id, [key] = payload, ["system"] = SystemBlock() }.ToJsonString(Json);

        static JsonObject Error(string type, string message) => new() { ["type"] = type, ["message"] = message, ["stack"] = new JsonArray() };

        /// <summary>Computes the reply frame body for one request body.</summary>
        public string Handle(string text)
        {
            Log($"{_hostName} <- {text}");
            lock (Received) Received.Add(text);
            JsonObject req;
            try { req = JsonNode.Parse(text)?.AsObject() ?? throw new JsonException(); }
            catch (Exception) { return Answer(0, "error", Error("BadRequest", "the body is not a JSON object")); }
            int id = req["requestId"]?.GetValue<int>() ?? 0;
            string api = req["api"]?.GetValue<string>() ?? "";
            string pidStr = req["authvars"]?["platformId"]?.GetValue<string>() ?? req["platformId"]?.GetValue<string>();
            lock (_store.Lock)
            {
                var p = _store.Find(pidStr);
                if (api == "authorize" && _redirectHost != null)
                    return Answer(id, "redirect", new JsonObject { ["project"] = req["project"]?.GetValue<string>() ?? "", ["host"] = _redirectHost, ["pid"] = _redirectPid });
                if (api == "authorize" && p == null && !string.IsNullOrEmpty(pidStr)) p = _store.NewPlayer(pidStr);
                if (p == null && api is not ("register" or "lib"))
                    return Answer(id, "error", Error("UnknownPlayer", $"no player with platformId '{pidStr}'"));
                var (key, payload) = api switch
                {
                    "register" => Ok(new JsonObject { ["platformId"] = _store.NewPlayer().PlatformId }),
                    "authorize" => Authorize(p),
                    "session" => Session(p, req["caps"]),
                    "lib" => Ok(_store.Library()),
                    "join" => Join(p, req),
                    "connect" => Ok(new JsonObject { ["hostname"] = _store.GameHostName, ["udp"] = 0 }),
                    "stats" => Ok(Stats(p)),
                    "top" => Ok(Top()),
                    "billing.callback" => Billing(p, req),
                    "market.buy" => MarketBuy(p, req["marketId"]?.GetValue<string>()),
                    "dailyQuests.complete" => CompleteQuest(p),
                    "tutorial.done" => Tutorial(p),
                    "ad" => Ad(p, req["id"]?.GetValue<int>() ?? 0, req["action"]?.GetValue<string>()),
                    _ => Fail("UnknownApi", $"unknown api '{api}'"),
                };
                return Answer(id, key, payload);
            }
        }

        string Answer(int id, string key, JsonNode payload)
        {
            string r = Reply(id, key, payload);
            Log($"{_hostName} -> {(r.Length > 300 ? r[..300] + "..." : r)}");
            return r;
        }

        static (string, JsonNode) Ok(JsonNode n) => ("response", n);
        static (string, JsonNode) Fail(string type, string message) => ("error", Error(type, message));

        (string, JsonNode) Authorize(PlayerRecord p)
        {
            p.Sessions++;
            return Ok(new JsonObject
            {
                ["user"] = new JsonObject
                {
                    ["sessionId"] = p.Sessions, ["currency"] = new JsonObject { ["credits"] = p.Credits },
                    ["skins"] = new JsonArray(p.Skins.Select(s => (JsonNode)s).ToArray()), ["rating"] = p.Rating,
                    ["statistics"] = _store.Statistics(p), ["lastGame"] = p.LastGame?.DeepClone() ?? Store.EmptyLastGame(),
                    ["dailyQuests"] = _store.DailyQuests(p),
                },
            });
        }

        static (string, JsonNode) Session(PlayerRecord p, JsonNode caps)
        {
            p.Lang = caps?["lang"]?.GetValue<string>() ?? ""; p.Device = caps?["device"]?.GetValue<string>() ?? "";
            return Ok(new JsonObject { ["sessionId"] = p.Sessions, ["lang"] = p.Lang, ["device"] = p.Device });
        }

        (string, JsonNode) Join(PlayerRecord p, JsonObject req)
        {
            string nick = req["nickname"]?.GetValue<string>() ?? "";
            int skin = req["skin"]?.GetValue<int>() ?? 0;
            if (nick.Trim().Length == 0) return Fail("JoinFailed", "empty nickname");
            if (!p.Skins.Contains(skin)) return Fail("JoinFailed", $"skin {skin} is not owned");
            p.Nickname = nick; p.Skin = skin; p.Color = req["color"]?.GetValue<uint>() ?? 0;
            var t = _store.AddTicket(p);
            return Ok(new JsonObject { ["hostname"] = _store.GameHostName, ["pid"] = t.Pid, ["timeleft"] = _store.RoundSeconds });
        }

        JsonObject Stats(PlayerRecord p) => new()
        {
            ["rating"] = p.Rating, ["stats"] = _store.Statistics(p), ["lastGame"] = p.LastGame?.DeepClone() ?? Store.EmptyLastGame(), ["dailyQuests"] = _store.DailyQuests(p),
        };

        JsonObject Top() => new()
        {
            ["top"] = new JsonArray(_store.Players.Values.Where(x => x.IsBot || x.Games > 0).OrderByDescending(x => x.Rating).Take(100)
                .Select(x => (JsonNode)new JsonObject { ["platform_id"] = x.PlatformId, ["nickname"] = x.ShownName, ["rating"] = x.Rating, ["maxmass"] = x.MaxMass }).ToArray()),
        };

        static (string, JsonNode) Billing(PlayerRecord p, JsonObject req)
        {
            string bankId = req["bankId"]?.GetValue<string>() ?? "", sku = req["sku"]?.GetValue<string>() ?? "", token = req["purchaseToken"]?.GetValue<string>() ?? "";
            var item = Store.Bank.FirstOrDefault(b => b.id.ToString() == bankId || b.sku == sku);
            if (item.id == 0) return Fail("BadPurchase", $"unknown bank item '{bankId}' / '{sku}'");
            if (token.Length > 0 && !p.Tokens.Add(token)) return Fail("BadPurchase", "this purchase token was already credited");
            p.Credits += item.amount;
            return Ok(new JsonObject { ["bankId"] = item.id, ["amount"] = item.amount, ["credits"] = p.Credits });
        }

        static (string, JsonNode) MarketBuy(PlayerRecord p, string marketId)
        {
            var m = Store.Market.FirstOrDefault(x => x.id.ToString() == marketId);
            if (m.id == 0) return Fail("BadMarketItem", $"unknown market item '{marketId}'");
            if (p.Skins.Contains(m.id)) return Fail("AlreadyOwned", $"skin {m.id} is owned already");
            if (p.Credits < m.price) return Fail("NotEnoughCredits", $"{p.Credits} credits, price {m.price}");
            p.Credits -= m.price; p.Skins.Add(m.id); p.Skin = m.id;
            return Ok(new JsonObject { ["skin"] = m.id, ["price"] = m.price, ["credits"] = p.Credits, ["skins"] = new JsonArray(p.Skins.Select(s => (JsonNode)s).ToArray()) });
        }

        (string, JsonNode) CompleteQuest(PlayerRecord p)
        {
            _store.RefreshQuests(p);
            var q = p.Quests.FirstOrDefault(x => x.Current >= x.Target && !x.Claimed);
            if (q == null) return Fail("NothingToClaim", "no completed quest to claim");
            q.Claimed = true; p.Credits += q.Drop;
            return Ok(new JsonObject { ["type"] = q.Type, ["drop"] = q.Drop, ["credits"] = p.Credits });
        }

        static (string, JsonNode) Tutorial(PlayerRecord p)
        {
            p.TutorialDone = true;
            return Ok(new JsonObject { ["tutorial"] = "done" });
        }

        static (string, JsonNode) Ad(PlayerRecord p, int id, string action)
        {
            if (!Store.AdList.Any(a => a.id == id)) return Fail("BadAd", $"unknown ad {id}");
            p.Ads.TryGetValue(id, out var n);
            if (action == "view") n.views++; else if (action == "click") n.clicks++; else return Fail("BadAd", $"unknown action '{action}'");
            p.Ads[id] = n;
            return Ok(new JsonObject { ["id"] = id, ["views"] = n.views, ["clicks"] = n.clicks });
        }

        internal static void Log(string s) => Console.WriteLine($"[servers] {s}");
    }
}
