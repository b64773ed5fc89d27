// Stand-in for the game's web hosts (dw.game-server.example, cdn.example, cdn*.ping-host.example,
// cdn*.studio.example, files.studio.example, log.example): a tiny HTTP/1.1 server on port 80 and
// HTTPS on 443 with a self-signed certificate it makes. Serves the level bundle, the ad banner
// (a blank PNG), ping.txt, and stores each error report posted to /elastic.php.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace StandIn.Servers
{
    public sealed record LogReport(DateTime Time, string Host, string ContentType, Dictionary<string, string> Fields, string Body);

    public sealed class HttpStandIn
    {
        readonly Store _store;
        readonly IPAddress[] _addresses;
        readonly int _httpPort, _httpsPort;
        readonly string _reportDir;
        readonly X509Certificate2 _cert;
        readonly List<TcpListener> _listeners = new();
        public readonly List<LogReport> Reports = new();
        public readonly List<string> Requests = new();

        public HttpStandIn(Store store, IPAddress[] addresses, X509Certificate2 cert, string reportDir, int httpPort = 80, int httpsPort = 443)
        {
            _store = store; _addresses = addresses; _cert = cert; _reportDir = reportDir; _httpPort = httpPort; _httpsPort = httpsPort;
        }

        public void Start()
        {
            if (_reportDir != null) Directory.CreateDirectory(_reportDir);
            foreach (var a in _addresses)
                foreach (var (port, tls) in new[] { (_httpPort, false), (_httpsPort, true) })
                {
                    var l = new TcpListener(a, port);
                    l.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                    l.Start();
                    _listeners.Add(l);
                    _ = AcceptLoop(l, tls);
                    Lobby.Log($"http{(tls ? "s" : "")} listening on {a}:{port}");
                }
        }

        public void Stop()
        {
            foreach (var l in _listeners) l.Stop();
            _listeners.Clear();
        }

        async Task AcceptLoop(TcpListener l, bool tls)
        {
            while (true)
            {
                TcpClient c;
                try { c = await l.AcceptTcpClientAsync(); } catch { return; }
                _ = Serve(c, tls);
            }
        }

        async Task Serve(TcpClient c, bool tls)
        {
            using (c)
                try
                {
                    Stream s = c.GetStream();
                    if (tls)
                    {
                        var ssl = new SslStream(s);
                        await ssl.AuthenticateAsServerAsync(_cert);
                        s = ssl;
                    }
                    var head = new MemoryStream();
                    int matched = 0;
                    while (matched < 4 && head.Length < 65536)
                    {
                        int b = s.ReadByte();
                        if (b < 0) return;
                        head.WriteByte((byte)b);
                        matched = b == "\r\n\r\n"[matched] ? matched + 1 : b == '\r' ? 1 : 0;
                    }
                    var lines = Encoding.ASCII.GetString(head.ToArray()).Split("\r\n");
                    var parts = lines[0].Split(' ');
                    var headers = lines.Skip(1).Where(x => x.Contains(':')).Select(x => x.Split(':', 2))
                        .GroupBy(x => x[0].Trim(), StringComparer.OrdinalIgnoreCase).ToDictionary(g => g.Key, g => g.Last()[1].Trim(), StringComparer.OrdinalIgnoreCase);
                    byte[] body = await ReadBody(s, headers);
                    string path = parts.Length > 1 ? parts[1].Split('?')[0] : "/";
                    headers.TryGetValue("Host", out var host);
                    lock (Requests) Requests.Add($"{parts[0]} {(tls ? "https" : "http")}://{host}{path}");
                    var (status, type, data) = Route(parts[0], path, host, headers, body);
                    Lobby.Log($"http {parts[0]} {(tls ? "https" : "http")}://{host}{path} -> {status} ({data.Length} bytes)");
                    // The reason phrase is "Not Found" for every status except 200. Each
                    // connection also carries only one request before it is closed, whereas
                    // HTTP/1.1 keeps connections open by default.
                    var resp = $"HTTP/1.1 {status} {(status == 200 ? "OK" : "Not Found")}\r\nContent-Type: {type}\r\nContent-Length: {data.Length}\r\nConnection: close\r\n\r\n";
                    await s.WriteAsync(Encoding.ASCII.GetBytes(resp));
                    await s.WriteAsync(data);
                    await s.FlushAsync();
                }
                catch (Exception e) { Lobby.Log("http: " + e.Message); }
        }

        static async Task<byte[]> ReadBody(Stream s, Dictionary<string, string> h)
        {
            var ms = new MemoryStream();
            if (h.TryGetValue("Content-Length", out var cl) && int.TryParse(cl, out int n) && n > 0)
            {
                var b = new byte[n];
                await s.ReadExactlyAsync(b);
                return b;
            }
            if (!(h.TryGetValue("Transfer-Encoding", out var te) && te.Contains("chunked"))) return Array.Empty<byte>();
            while (true)
            {
                string line = ReadLine(s);
                int size = Convert.ToInt32(line.Split(';')[0].Trim(), 16);
                // After the zero-size chunk only one further line is read, so any trailer fields
                // that HTTP/1.1 chunked encoding allows after the last chunk are left unread.
                if (size == 0) { ReadLine(s); return ms.ToArray(); }
                var b = new byte[size];
                await s.ReadExactlyAsync(b);
                ms.Write(b);
                ReadLine(s);
            }
        }

        static string ReadLine(Stream s)
        {
            var sb = new StringBuilder();
            for (int b; (b = s.ReadByte()) >= 0 && b != '\n';) if (b != '\r') sb.Append((char)b);
            return sb.ToString();
        }

        (int, string, byte[]) Route(string method, string path, string host, Dictionary<string, string> h, byte[] body)
        {
            if (method == "GET" && path == "/neon/" + _store.BundleFile) return (200, "application/octet-stream", Encoding.UTF8.GetBytes(_store.BundleScene + "\n"));
            if (method == "GET" && path == "/neon/" + _store.AdFile) return (200, "image/png", BlankPng(480, 320));
            if (method == "GET" && path == "/ping.txt") return (200, "text/plain", Encoding.ASCII.GetBytes("OK"));
            if (method == "POST" && path == "/elastic.php")
            {
                h.TryGetValue("Content-Type", out var type);
                var text = Encoding.UTF8.GetString(body);
                var report = new LogReport(DateTime.UtcNow, host, type ?? "", ParseForm(type ?? "", text), text);
                int n;
                lock (Reports) { Reports.Add(report); n = Reports.Count; }
                if (_reportDir != null)
                    File.WriteAllText(Path.Combine(_reportDir, $"report-{DateTime.UtcNow:yyyyMMdd-HHmmss}-{n:D4}.json"),
                        report.Fields.TryGetValue("data", out var d) ? d : text);
                return (200, "text/plain", Encoding.ASCII.GetBytes("OK"));
            }
            return (404, "text/plain", Encoding.ASCII.GetBytes("not found"));
        }

        static Dictionary<string, string> ParseForm(string type, string text)
        {
            var f = new Dictionary<string, string>();
            int bi = type.IndexOf("boundary=", StringComparison.Ordinal);
            if (bi >= 0)
            {
                string boundary = "--" + type[(bi + 9)..].Trim('"');
                foreach (var part in text.Split(boundary).Skip(1))
                {
                    int sep = part.IndexOf("\r\n\r\n", StringComparison.Ordinal);
                    var name = Regex.Match(part, "name=\"?([^\";\r\n]+)");
                    if (sep < 0 || !name.Success || name.Index > sep) continue;
                    f[name.Groups[1].Value] = part[(sep + 4)..].TrimEnd('\r', '\n');
                }
                return f;
            }
            foreach (var kv in text.Split('&', StringSplitOptions.RemoveEmptyEntries).Select(x => x.Split('=', 2)))
                f[Uri.UnescapeDataString(kv[0].Replace('+', ' '))] = kv.Length > 1 ? Uri.UnescapeDataString(kv[1].Replace('+', ' ')) : "";
            return f;
        }

        /// <summary>Loads the certificate (PEM, key beside it as .key) or makes a self-signed one for the names and writes it there.</summary>
        public static X509Certificate2 LoadOrCreateCertificate(string certPath, string[] names)
        {
            string keyPath = Path.ChangeExtension(certPath, ".key");
            if (File.Exists(certPath) && File.Exists(keyPath))
            {
                var c = X509Certificate2.CreateFromPemFile(certPath, keyPath);
                var san = c.Extensions.OfType<X509SubjectAlternativeNameExtension>().SelectMany(e => e.EnumerateDnsNames()).ToHashSet();
                if (c.NotAfter > DateTime.Now.AddDays(7) && names.All(san.Contains)) return c;
            }
            using var rsa = RSA.Create(2048);
            var req = new CertificateRequest("CN=Arena client stand-in servers", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            var sb = new SubjectAlternativeNameBuilder();
            foreach (var n in names) sb.AddDnsName(n);
            req.CertificateExtensions.Add(sb.Build());
            req.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, true, 0, true));
            req.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.DigitalSignature | X509KeyUsageFlags.KeyEncipherment | X509KeyUsageFlags.KeyCertSign, true));
            req.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(new OidCollection { new Oid("1.3.6.1.5.5.7.3.1") }, false));
            using var cert = req.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(5));
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(certPath)));
            File.WriteAllText(certPath, cert.ExportCertificatePem() + "\n");
            File.WriteAllText(keyPath, rsa.ExportPkcs8PrivateKeyPem() + "\n");
            Lobby.Log($"wrote a new self-signed certificate to {certPath}");
            return X509Certificate2.CreateFromPemFile(certPath, keyPath);
        }

        /// <summary>A white RGB PNG of the given size, made here (no image library).</summary>
        public static byte[] BlankPng(int w, int h)
        {
            var raw = new byte[h * (1 + 3 * w)];
            for (int y = 0; y < h; y++) Array.Fill(raw, (byte)255, y * (1 + 3 * w) + 1, 3 * w);
            var z = new MemoryStream();
            using (var zs = new ZLibStream(z, CompressionLevel.Optimal, true)) zs.Write(raw);
            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            var ihdr = new byte[13];
            BE(ihdr, 0, (uint)w); BE(ihdr, 4, (uint)h); ihdr[8] = 8; ihdr[9] = 2;
            Chunk(png, "IHDR", ihdr); Chunk(png, "IDAT", z.ToArray()); Chunk(png, "IEND", Array.Empty<byte>());
            return png.ToArray();
        }

        static void BE(byte[] b, int o, uint v) { b[o] = (byte)(v >> 24); b[o + 1] = (byte)(v >> 16); b[o + 2] = (byte)(v >> 8); b[o + 3] = (byte)v; }

        static void Chunk(Stream s, string type, byte[] data)
        {
            var t = Encoding.ASCII.GetBytes(type);
            var b = new byte[4];
            BE(b, 0, (uint)data.Length); s.Write(b);
            s.Write(t); s.Write(data);
            uint crc = 0xFFFFFFFF;
            foreach (var x in t.Concat(data))
            {
                crc ^= x;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
            }
            BE(b, 0, ~crc); s.Write(b);
        }
    }
}
