// Stand-in servers for the arena client: starts the lobby (and, with --redirect, a second lobby),
// the game server and the HTTP(S) hosts, each on the address its host name resolves to
// (stubs/hosts.sh maps the names into /etc/hosts). Usable in-process through StandInServers.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace StandIn.Servers
{
    public sealed class Options
    {
        public string LobbyHost = "web6.game-server.example", RedirectHost, GameHost = "arena1";
        public int RedirectPid = 2, AndroidVersion, RoundSeconds = 180, Bots = 5, Meals = 60;
        public string CertPath = Path.Combine(DataDir, "standin.crt"), ReportDir = Path.Combine(DataDir, "reports");
        public bool CertOnly;
        public static readonly string[] HttpHosts =
            { "dw.game-server.example", "cdn.example", "cdn2.studio.example", "cdn5.studio.example", "files.studio.example", "cdn2.ping-host.example", "cdn5.ping-host.example", "log.example" };
        static string DataDir => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share", "arena-standin");

        public const string Usage = @"Servers [options]   (each also from the environment variable in brackets)
  --lobby-host NAME      lobby host name (STANDIN_LOBBY_HOST, default web6.game-server.example)
  --redirect NAME        answer authorize with a redirect to a second lobby on NAME (STANDIN_LOBBY_REDIRECT)
  --redirect-pid N       pid sent with the redirect (default 2)
  --android-version N    required client version, lib control.client.androidVersion (STANDIN_ANDROID_VERSION, default 0)
  --game-host NAME       join's hostname; the game server listens on NAME.game-hosts.example (STANDIN_GAME_HOST, default arena1)
  --round-seconds N      round length (STANDIN_ROUND_SECONDS, default 180)
  --bots N, --meals N    other players and meals per match (default 5, 60)
  --cert PATH            HTTPS certificate (PEM; key at PATH with .key), made if missing (STANDIN_CERT)
  --reports DIR          folder for the stored error reports (STANDIN_REPORTS)
  --cert-only            write the certificate and exit";

        public static Options Parse(string[] args)
        {
            var o = new Options();
            string Env(string n, string d) => Environment.GetEnvironmentVariable(n) is { Length: > 0 } v ? v : d;
            o.LobbyHost = Env("STANDIN_LOBBY_HOST", o.LobbyHost); o.RedirectHost = Env("STANDIN_LOBBY_REDIRECT", null);
            o.AndroidVersion = int.Parse(Env("STANDIN_ANDROID_VERSION", "0")); o.GameHost = Env("STANDIN_GAME_HOST", o.GameHost);
            o.RoundSeconds = int.Parse(Env("STANDIN_ROUND_SECONDS", "180")); o.CertPath = Env("STANDIN_CERT", o.CertPath); o.ReportDir = Env("STANDIN_REPORTS", o.ReportDir);
            for (int i = 0; i < args.Length; i++)
            {
                string V() => i + 1 < args.Length ? args[++i] : throw new ArgumentException($"{args[i]} needs a value");
                switch (args[i])
                {
                    case "--lobby-host": o.LobbyHost = V(); break;
                    case "--redirect": o.RedirectHost = V(); break;
                    case "--redirect-pid": o.RedirectPid = int.Parse(V()); break;
                    case "--android-version": o.AndroidVersion = int.Parse(V()); break;
                    case "--game-host": o.GameHost = V(); break;
                    case "--round-seconds": o.RoundSeconds = int.Parse(V()); break;
                    case "--bots": o.Bots = int.Parse(V()); break;
                    case "--meals": o.Meals = int.Parse(V()); break;
                    case "--cert": o.CertPath = V(); break;
                    case "--reports": o.ReportDir = V(); break;
                    case "--cert-only": o.CertOnly = true; break;
                    default: throw new ArgumentException($"unknown option {args[i]}\n{Usage}");
                }
            }
            return o;
        }
    }

    public sealed class StandInServers : IDisposable
    {
        public Store Store { get; } = new();
        public Lobby Lobby { get; private set; }
        public Lobby SecondLobby { get; private set; }
        public GameServerStandIn Game { get; private set; }
        public HttpStandIn Http { get; private set; }

        public static IPAddress Resolve(string name) =>
            Dns.GetHostAddresses(name).FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork)
            ?? throw new InvalidOperationException($"{name} has no IPv4 address: run stubs/hosts.sh");

        public static StandInServers Start(Options o)
        {
            var s = new StandInServers();
            s.Store.AndroidVersion = o.AndroidVersion; s.Store.RoundSeconds = o.RoundSeconds; s.Store.GameHostName = o.GameHost;
            s.Lobby = new Lobby(s.Store, new IPEndPoint(Resolve(o.LobbyHost), 80), o.LobbyHost, 1, o.RedirectHost, o.RedirectPid);
            if (o.RedirectHost != null) s.SecondLobby = new Lobby(s.Store, new IPEndPoint(Resolve(o.RedirectHost), 80), o.RedirectHost, o.RedirectPid);
            s.Game = new GameServerStandIn(s.Store, new IPEndPoint(Resolve(o.GameHost + ".game-hosts.example"), 80), o.Bots, o.Meals);
            var cert = HttpStandIn.LoadOrCreateCertificate(o.CertPath, Options.HttpHosts);
            s.Http = new HttpStandIn(s.Store, Options.HttpHosts.Select(Resolve).Distinct().ToArray(), cert, o.ReportDir);
            s.Lobby.Start(); s.SecondLobby?.Start(); s.Game.Start(); s.Http.Start();
            return s;
        }

        public void Dispose()
        {
            Lobby?.Stop(); SecondLobby?.Stop(); Game?.Stop(); Http?.Stop();
        }
    }

    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Contains("--help")) { Console.WriteLine(Options.Usage); return 0; }
            Options o;
            try { o = Options.Parse(args); }
            catch (Exception e) when (e is ArgumentException or FormatException) { Console.Error.WriteLine(e.Message); return 2; }
            if (o.CertOnly) { HttpStandIn.LoadOrCreateCertificate(o.CertPath, Options.HttpHosts); Console.WriteLine(o.CertPath); return 0; }
            using var servers = StandInServers.Start(o);
            Lobby.Log("ready");
            var quit = new ManualResetEventSlim();
            Console.CancelKeyPress += (_, e) => { e.Cancel = true; quit.Set(); };
            AppDomain.CurrentDomain.ProcessExit += (_, _) => quit.Set();
            quit.Wait();
            return 0;
        }
    }
}
