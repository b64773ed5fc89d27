// Stand-in for the game (arena) server: TCP on port 80 of the host the lobby's join names (first the
// "connect" JSON in lobby framing, then u16 LE framed binary commands), plus one UDP port per match.
// Each connection plays its own match: the joining player, a few wandering bots and meals, moved at
// the library's physicsFps; the result is recorded in Store for the next lobby "stats".
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;

namespace StandIn.Servers
{
    public sealed class GameServerStandIn
    {
        readonly Store _store;
        readonly IPEndPoint _endPoint;
        readonly int _bots, _meals;
        int _seed;
        TcpListener _listener;
        public readonly List<Match> Matches = new();

        public GameServerStandIn(Store store, IPEndPoint endPoint, int bots = 5, int meals = 60, int seed = 1)
        {
            _store = store; _endPoint = endPoint; _bots = bots; _meals = meals; _seed = seed;
        }

        public void Start()
        {
            _listener = new TcpListener(_endPoint);
            _listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            _listener.Start();
            Lobby.Log($"game server {_store.GameHostName} listening on {_endPoint} (tcp), udp per match");
            _ = AcceptLoop(_listener);
        }

        public void Stop()
        {
            _listener?.Stop();
            lock (Matches) foreach (var m in Matches) m.Close();
            Lobby.Log("game server stopped");
        }

        async Task AcceptLoop(TcpListener listener)
        {
            while (true)
            {
                TcpClient c;
                try { c = await listener.AcceptTcpClientAsync(); } catch { return; }
                _ = Task.Run(() => Serve(c));
            }
        }

        void Serve(TcpClient c)
        {
            try
            {
                var s = c.GetStream();
                var head = new byte[6];
                s.ReadExactly(head);
                var body = new byte[(head[2] << 24) | (head[3] << 16) | (head[4] << 8) | head[5]];
                s.ReadExactly(body);
                string text = Encoding.UTF8.GetString(body);
                Lobby.Log($"game <- {text}");
                var req = JsonNode.Parse(text);
                Ticket t = null;
                PlayerRecord rec = null;
                if (req?["api"]?.GetValue<string>() == "connect")
                    lock (_store.Lock)
                    {
                        t = _store.TakeTicket(req["pid"]?.GetValue<int>() ?? 0, req["platformId"]?.GetValue<string>());
                        rec = t == null ? null : _store.Find(t.PlatformId);
                    }
                if (rec == null)
                {
                    var err = new JsonObject { ["requestId"] = 103, ["error"] = new JsonObject { ["type"] = "NoTicket", ["message"] = "connect without a join", ["stack"] = new JsonArray() } };
                    s.Write(Lobby.Frame(err.ToJsonString()));
                    c.Close();
                    return;
                }
                var m = new Match(_store, rec, t, c, _endPoint.Address, _bots, _meals, Interlocked.Increment(ref _seed));
                lock (Matches) Matches.Add(m);
                m.Run();
            }
            catch (Exception e) when (e is IOException or EndOfStreamException or ObjectDisposedException or SocketException) { c.Close(); }
        }
    }

    public sealed class Match
    {
        sealed class Ball
        {
            public int Id, Skin, Buff, Kills, Meals; public string Nick; public uint Color; public bool Bot, Noob, Accel;
            public float Mass, X, Y, A, TargetA, MaxMass, Gained, Cx, Cy, Cz; public double BuffUntil, NextTurn, NextState;
            public PlayerRecord Record; public readonly Dictionary<string, int> Boosts = Store.BoostKeys.ToDictionary(k => k, _ => 0);
            public float R => MathF.Sqrt(Mass / 2f);
        }
        sealed class Meal { public ushort Id; public byte Kind; public float Mass, R, X, Y; }

        const float Half = 30f;
        static readonly string[] BuffKeys = { "", "fat", "magnet", "rock", "shield", "stealth" }; // by EMeal/EBuff value
        readonly Store _store;
        readonly TcpClient _tcp;
        readonly NetworkStream _stream;
        readonly UdpClient _udp;
        IPEndPoint _udpRemote;
        readonly Random _rnd;
        readonly Stopwatch _clock = Stopwatch.StartNew();
        readonly Dictionary<int, Ball> _balls = new();
        readonly Dictionary<ushort, Meal> _meals = new();
        readonly HashSet<(int, int)> _contacts = new();
        readonly List<(double at, Ball b)> _respawns = new();
        readonly Ball _me;
        readonly double _roundEnd;
        readonly int _fps;
        uint _counter;
        ushort _nextMeal;
        int _step, _nextBotId;
        volatile bool _closed;
        public bool Ended { get; private set; }
        public string Reason { get; private set; }
        public int UdpPort { get; }
        double Now => _clock.Elapsed.TotalSeconds;

        internal Match(Store store, PlayerRecord rec, Ticket t, TcpClient tcp, IPAddress address, int bots, int meals, int seed)
        {
            _store = store; _tcp = tcp; _stream = tcp.GetStream(); _rnd = new Random(seed);
            _udp = new UdpClient(new IPEndPoint(address, 0));
            UdpPort = ((IPEndPoint)_udp.Client.LocalEndPoint).Port;
            lock (store.Lock)
            {
                _fps = Math.Max(1, store.PhysicsFps);
                _roundEnd = store.RoundSeconds;
                _me = new Ball { Id = 1, Nick = string.IsNullOrWhiteSpace(t.Nickname) ? "Player" : t.Nickname, Skin = t.Skin, Color = t.Color, Noob = !rec.TutorialDone, Mass = 0.5f, Record = rec };
                _balls[1] = _me;
                _nextBotId = 2;
                foreach (var r in store.Bots.OrderBy(_ => _rnd.Next()).Take(bots)) AddBot(r);
            }
            // A line of meals ahead of the start (+y is forward at angle 0): one of each boost kind between energy meals.
            byte[] kinds = { 0, 2, 0, 4, 0, 3, 0, 5, 0, 1 };
            for (int i = 0; i < kinds.Length; i++) AddMeal(kinds[i], 0, 2 + 2 * i);
            while (_meals.Count < meals) AddMeal(RandomKind(), Rnd(-Half, Half), Rnd(-Half, Half));
        }

        float Rnd(float a, float b) => a + (float)_rnd.NextDouble() * (b - a);
        byte RandomKind() => _rnd.Next(10) == 0 ? (byte)_rnd.Next(1, 6) : (byte)0;

        Ball AddBot(PlayerRecord r)
        {
            float ang = Rnd(0, 6.283f), dist = Rnd(10, Half - 2);
            var b = new Ball { Id = _nextBotId, Nick = r.Nickname, Skin = r.Skin, Color = SkinColor(r.Skin), Bot = true, Record = r,
                Mass = Rnd(0.3f, 1.4f), X = dist * MathF.Cos(ang), Y = dist * MathF.Sin(ang), A = Rnd(-3.14f, 3.14f) };
            b.TargetA = b.A; b.MaxMass = b.Mass; b.Cx = b.X; b.Cy = b.Y; b.Cz = b.R;
            do _nextBotId = _nextBotId >= 127 ? 2 : _nextBotId + 1; while (_balls.ContainsKey(_nextBotId));
            _balls[b.Id] = b;
            return b;
        }

        static uint SkinColor(int skin) =>
            Store.Market.Where(m => m.id == skin).Select(m => m.color.Split(',').Select(uint.Parse).Aggregate(0u, (a, c) => (a << 8) | c)).FirstOrDefault(0x808080u);

        Meal AddMeal(byte kind, float x, float y)
        {
            var m = new Meal { Id = ++_nextMeal, Kind = kind, Mass = kind == 0 ? 0.02f : 0.05f, R = kind == 0 ? 0.15f : 0.3f, X = x, Y = y };
            if (_nextMeal == ushort.MaxValue) _nextMeal = 0;
            _meals[m.Id] = m;
            return m;
        }

        internal void Run()
        {
            var first = new JsonObject { ["requestId"] = 103, ["response"] = new JsonObject { ["udp"] = UdpPort }, ["system"] = new JsonObject { ["time"] = Store.NowMs } };
            lock (_stream) _stream.Write(Lobby.Frame(first.ToJsonString()));
            lock (_balls)
            {
                _me.MaxMass = _me.Mass; _me.Cz = _me.R;
                SendTcp(Cmd(0, w =>
                {
                    WritePlayer(w, _me);
                    var others = _balls.Values.Where(b => b != _me).ToList();
                    w.Write((sbyte)others.Count);
                    foreach (var b in others) WritePlayer(w, b);
                    w.Write((ushort)_meals.Count);
                    foreach (var m in _meals.Values) WriteMeal(w, m, false);
                }));
            }
            Lobby.Log($"match started for {_me.Nick} ({_me.Record.PlatformId}), {_balls.Count - 1} bots, {_meals.Count} meals, udp {UdpPort}");
            _ = UdpLoop();
            new Thread(Loop) { IsBackground = true }.Start();
            try
            {
                var len = new byte[2];
                while (!_closed)
                {
                    _stream.ReadExactly(len);
                    var body = new byte[len[0] | (len[1] << 8)];
                    _stream.ReadExactly(body);
                    lock (_balls) OnClientPacket(body);
                }
            }
            catch (Exception e) when (e is IOException or EndOfStreamException or ObjectDisposedException or SocketException) { }
            Close();
        }

        bool _dropped;

        void OnClientPacket(byte[] p)
        {
            if (p.Length == 0 || Ended) return;
            switch (p[0])
            {
                case 0: _me.Accel = p.Length > 1 && (p[1] & 0x10) != 0; Lobby.Log($"game <- GPControl mask 0x{(p.Length > 1 ? p[1] : 0):X2}"); break;
                case 1 when p.Length >= 5:
                    float a = BitConverter.ToSingle(p, 1);
                    if (MathF.Abs(a - _me.A) > 0.001f) Lobby.Log($"game <- GPTurn a={a:0.000} (player at {_me.X:0.00},{_me.Y:0.00})");
                    _me.A = a; break;
                case 3: _dropped = true; Lobby.Log("game <- GPDropServer"); break; // taken at the next sync, as a tick-driven server does
                case 4: SendTcp(new byte[] { 12 }); break;
            }
        }

        async Task UdpLoop()
        {
            try
            {
                while (!_closed)
                {
                    var r = await _udp.ReceiveAsync();
                    if (r.Buffer.Length >= 2 && r.Buffer[0] == 0xFF && r.Buffer[1] == _me.Id && _udpRemote == null)
                    {
                        _udpRemote = r.RemoteEndPoint;
                        Lobby.Log($"game udp init from {_udpRemote} for player {r.Buffer[1]}");
                    }
                }
            }
            catch (Exception) { }
        }

        void Loop()
        {
            double next = 0, dt = 1.0 / _fps;
            while (!_closed && !Ended)
            {
                next += dt;
                lock (_balls) Step((float)dt);
                double wait = next - Now;
                if (wait > 0) Thread.Sleep(TimeSpan.FromSeconds(wait));
            }
        }

        void Step(float dt)
        {
            if (Ended) return;
            double now = Now;
            foreach (var b in _balls.Values) Move(b, dt, now);
            foreach (var b in _balls.Values.ToList()) EatMeals(b);
            Touch();
            if (Ended) return;
            foreach (var (at, r) in _respawns.Where(x => x.at <= now).ToList())
            {
                _respawns.Remove((at, r));
                var nb = AddBot(r.Record);
                SendTcp(Cmd(1, w => WritePlayer(w, nb)));
            }
            if (_dropped && _step % _fps == 0) { EndRound("wish", null); return; }
            if (now >= _roundEnd) { EndRound("round", null); return; }
            if (_step++ % _fps == 0) SendSync(now); else SendTick();
        }

        void Move(Ball b, float dt, double now)
        {
            if (b.Buff != 0 && now >= b.BuffUntil) b.Buff = 0;
            if (b.Bot)
            {
                var prey = _balls.Values.Where(o => o != b && o.Mass * 1.25f <= b.Mass && !Protected(o) && o.Buff != 5 && Dist(b, o) < 6).OrderBy(o => Dist(b, o)).FirstOrDefault();
                if (prey != null) b.TargetA = MathF.Atan2(b.X - prey.X, prey.Y - b.Y);
                else if (MathF.Abs(b.X) > Half - 2 || MathF.Abs(b.Y) > Half - 2) b.TargetA = MathF.Atan2(b.X, -b.Y);
                else if (now >= b.NextTurn) { b.TargetA = b.A + Rnd(-1.5f, 1.5f); b.NextTurn = now + Rnd(1, 3); }
                float d = MathF.IEEERemainder(b.TargetA - b.A, MathF.Tau);
                b.A += Math.Clamp(d, -2 * dt, 2 * dt);
            }
            float speed = (b.Accel ? 7f : 4f) / (1 + 0.15f * (b.R - 0.5f));
            b.X = Math.Clamp(b.X - MathF.Sin(b.A) * speed * dt, -Half, Half);
            b.Y = Math.Clamp(b.Y + MathF.Cos(b.A) * speed * dt, -Half, Half);
            if (b.Accel && b.Mass > 0.5f)
            {
                b.Mass = MathF.Max(0.5f, b.Mass - 0.05f * dt);
                if (now >= b.NextState) { b.NextState = now + 0.5; SendState(b); }
            }
        }

        static float Dist(Ball a, Ball b) => MathF.Sqrt((a.X - b.X) * (a.X - b.X) + (a.Y - b.Y) * (a.Y - b.Y));
        static bool Protected(Ball b) => b.Noob || b.Buff == 3 || b.Buff == 4;

        void EatMeals(Ball b)
        {
            float reach = b.R + (b.Buff == 2 ? 3f : 0f);
            foreach (var m in _meals.Values.Where(m => (m.X - b.X) * (m.X - b.X) + (m.Y - b.Y) * (m.Y - b.Y) < (reach + m.R) * (reach + m.R)).ToList())
            {
                _meals.Remove(m.Id);
                SendTcp(Cmd(4, w => { w.Write(m.Id); w.Write((byte)b.Id); }));
                float gain = m.Mass + (m.Kind == 1 ? 0.25f : 0f);
                b.Mass += gain; b.Gained += gain; b.Meals++; b.MaxMass = MathF.Max(b.MaxMass, b.Mass);
                if (m.Kind != 0)
                {
                    b.Buff = m.Kind; b.BuffUntil = Now + _store.BoostDurations[m.Kind]; b.Boosts[BuffKeys[m.Kind]]++;
                    SendTcp(Cmd(6, w => { w.Write((sbyte)b.Id); w.Write((sbyte)m.Kind); }));
                }
                SendState(b);
                var nm = AddMeal(RandomKind(), Rnd(-Half, Half), Rnd(-Half, Half));
                SendTcp(Cmd(3, w => WriteMeal(w, nm, true)));
            }
        }

        void Touch()
        {
            var list = _balls.Values.ToList();
            for (int i = 0; i < list.Count; i++)
                for (int j = i + 1; j < list.Count; j++)
                {
                    Ball a = list[i], b = list[j];
                    if (!_balls.ContainsKey(a.Id) || !_balls.ContainsKey(b.Id)) continue;
                    float d = Dist(a, b);
                    var key = (Math.Min(a.Id, b.Id), Math.Max(a.Id, b.Id));
                    Ball big = a.Mass >= b.Mass ? a : b, small = big == a ? b : a;
                    if (d < big.R && big.Mass >= small.Mass * 1.25f && !Protected(small))
                    {
                        SendTcp(Cmd(11, w => { w.Write((sbyte)big.Id); w.Write((sbyte)(small.Id | 0x80)); }));
                        big.Mass += small.Mass * 0.8f; big.Gained += small.Mass * 0.8f; big.Kills++; big.MaxMass = MathF.Max(big.MaxMass, big.Mass);
                        SendState(big);
                        if (small == _me) { EndRound("killed", big); return; }
                        _balls.Remove(small.Id);
                        _contacts.Remove(key);
                        SendTcp(Cmd(2, w => w.Write((byte)small.Id)));
                        _respawns.Add((Now + 3, small));
                    }
                    else if (d < a.R + b.R + 0.3f) { if (_contacts.Add(key)) SendTcp(Cmd(11, w => { w.Write((sbyte)a.Id); w.Write((sbyte)b.Id); })); }
                    else if (d > a.R + b.R + 0.6f) _contacts.Remove(key);
                }
        }

        void EndRound(string reason, Ball killer)
        {
            if (Ended) return;
            Ended = true; Reason = reason;
            var board = _balls.Values.Append(_me).Distinct().OrderByDescending(b => b.Mass).ToList();
            int n = board.Count, pos = board.IndexOf(_me) + 1;
            JsonObject E(Ball b) => Store.Entry(b.Id, b.Nick, b.Skin, b.Kills, b.MaxMass, b.Gained, b.Meals, b.Record.Rating, b.Record.Games);
            var r = new MatchResult
            {
                Reason = reason, Meals = _me.Meals, Kills = _me.Kills, MaxMass = _me.MaxMass, GainedMass = _me.Gained,
                RatingGained = reason switch { "round" => 10 * (n - pos + 1) + 5 * _me.Kills, "killed" => 5 * _me.Kills, _ => 0 },
                CreditsGained = reason switch { "round" => _me.Meals + 20 * _me.Kills + 10 * (n - pos + 1), "killed" => _me.Meals / 2 + 20 * _me.Kills, _ => 0 },
                Leaderboard = new JsonArray(board.Take(10).Select(b => (JsonNode)E(b)).ToArray()),
            };
            foreach (var k in Store.BoostKeys) r.Boosts[k] = _me.Boosts[k];
            lock (_store.Lock)
            {
                if (killer != null) r.KilledBy = E(killer);
                foreach (var b in board.Where(b => b.Bot)) b.Record.MaxMass = MathF.Max(b.Record.MaxMass, b.MaxMass);
                _store.RecordMatch(_me.Record, r);
            }
            Lobby.Log($"match of {_me.Nick} ended: {reason}, place {pos}/{n}, meals {r.Meals}, kills {r.Kills}, +{r.CreditsGained} credits, +{r.RatingGained} rating");
            SendTcp(new byte[] { 10 });
            Task.Delay(10000).ContinueWith(_ => Close());
        }

        // ---- wire format (little-endian, see LevelController.ExecuteCmd) ----
        static byte[] Cmd(byte cmd, Action<BinaryWriter> body)
        {
            var ms = new MemoryStream();
            using (var w = new BinaryWriter(ms)) { w.Write(cmd); body(w); }
            return ms.ToArray();
        }

        static void WritePlayer(BinaryWriter w, Ball b)
        {
            var nick = Encoding.UTF8.GetBytes(b.Nick);
            w.Write((sbyte)b.Id); w.Write(b.Mass); w.Write(b.R); w.Write((ushort)nick.Length); w.Write(nick);
            w.Write((ushort)b.Skin); w.Write(b.Color); w.Write((byte)(b.Noob ? 1 : 0)); w.Write(b.X); w.Write(b.Y); w.Write(b.R);
        }

        static void WriteMeal(BinaryWriter w, Meal m, bool appear)
        {
            w.Write(m.Id); w.Write(m.Mass); w.Write(m.R); w.Write(m.Kind); w.Write(m.X); w.Write(m.Y); w.Write(m.R);
            w.Write((byte)(appear ? 1 : 0));
            if (appear) { w.Write(m.X); w.Write(m.Y); w.Write(m.R + 3f); }
        }

        void SendState(Ball b) => SendTcp(Cmd(5, w => { w.Write((sbyte)b.Id); w.Write(b.Mass); w.Write(b.R); }));

        void SendSync(double now)
        {
            uint left = (uint)Math.Max(0, (_roundEnd - now) * 1000);
            SendTcp(Cmd(7, w =>
            {
                w.Write(++_counter); w.Write(left); w.Write((byte)_balls.Count);
                foreach (var b in _balls.Values)
                {
                    b.Cx = b.X; b.Cy = b.Y; b.Cz = b.R;
                    w.Write((sbyte)(b.Id | 0x80)); w.Write(b.X); w.Write(b.Y); w.Write(b.R);
                }
            }));
        }

        // Deltas from the position the client last computed, f(v) = sign(v)·(|v|/126)²·1.1 per axis.
        void SendTick()
        {
            var body = Cmd(8, w =>
            {
                w.Write(++_counter); w.Write((byte)_balls.Count);
                foreach (var b in _balls.Values)
                {
                    w.Write((sbyte)(b.Id | 0x80));
                    w.Write(Quantize(b.X, ref b.Cx)); w.Write(Quantize(b.Y, ref b.Cy)); w.Write(Quantize(b.R, ref b.Cz));
                }
            });
            if (_udpRemote != null) { try { _udp.Send(body, body.Length, _udpRemote); } catch (Exception) { } }
            else SendTcp(body);
        }

        static sbyte Quantize(float target, ref float client)
        {
            float d = target - client;
            int v = (int)MathF.Round(MathF.Sign(d) * 126f * MathF.Sqrt(MathF.Min(MathF.Abs(d), 1.12f) / 1.1f));
            v = Math.Clamp(v, -127, 127);
            client += MathF.Sign(v) * MathF.Pow(Math.Abs(v) / 126f, 2f) * 1.1f;
            return (sbyte)v;
        }

        void SendTcp(byte[] body)
        {
            if (_closed) return;
            var f = new byte[body.Length + 2];
            f[0] = (byte)body.Length; f[1] = (byte)(body.Length >> 8);
            body.CopyTo(f, 2);
            try { lock (_stream) _stream.Write(f); }
            catch (Exception) { Close(); }
        }

        public void Close()
        {
            if (_closed) return;
            _closed = true;
            _tcp.Close(); _udp.Close();
        }
    }
}
