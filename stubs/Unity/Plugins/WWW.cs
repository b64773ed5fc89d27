// Stand-in for UnityEngine's WWW, WWWForm, AssetBundle, AssetBundleRequest and Caching: real
// HTTP(S) through HttpClient (GET, or POST of a form as application/x-www-form-urlencoded);
// a file:// URI is read on the calling thread when the WWW is created, so a main-thread write of
// the file cannot interleave with the read. The stand-in asset bundle is a UTF-8 text file listing
// its scene paths, one a line. The bundle cache is the folder <persistentDataPath>/UnityCache/<url hash>/<version>.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    public sealed class WWWForm
    {
        internal readonly List<KeyValuePair<string, string>> fields = new();
        public void AddField(string fieldName, string value) => fields.Add(new(fieldName, value));
    }

    public class WWW : CustomYieldInstruction, IDisposable
    {
        static readonly HttpClient Http = new();
        readonly CancellationTokenSource _cancel = new();
        readonly Task<(byte[] bytes, string error)> _task;
        Texture2D _texture;
        AssetBundle _bundle;

        public WWW(string url) : this(url, (WWWForm)null) { }

        public WWW(string url, WWWForm form) => _task = Fetch(url, form, _cancel.Token);

        WWW(Task<(byte[], string)> task) => _task = task;

        static async Task<(byte[], string)> Fetch(string url, WWWForm form, CancellationToken token)
        {
            try
            {
                var uri = new Uri(url);
                if (uri.IsFile)
                    return File.Exists(uri.LocalPath) ? (File.ReadAllBytes(uri.LocalPath), null)
                        : (null, "Couldn't open file " + uri.LocalPath);
                using var response = form == null ? await Http.GetAsync(uri, token)
                    : await Http.PostAsync(uri, new FormUrlEncodedContent(form.fields), token);
                var bytes = await response.Content.ReadAsByteArrayAsync(token);
                return (int)response.StatusCode >= 400 ? (bytes, $"{(int)response.StatusCode} {response.ReasonPhrase}") : (bytes, null);
            }
            catch (Exception e) { return (null, e.Message); }
        }

        public override bool keepWaiting => !_task.IsCompleted;
        public string error => _task.Result.error;
        public byte[] bytes => _task.Result.bytes ?? Array.Empty<byte>();
        public string text => Encoding.UTF8.GetString(bytes).TrimStart('\uFEFF');

        public Texture2D texture
        {
            get
            {
                if (_texture == null) { _texture = new Texture2D(2, 2); _texture.LoadImage(bytes); }
                return _texture;
            }
        }

        public AssetBundle assetBundle => _bundle ??= error == null ? new AssetBundle(text) : null;

        // Loads the bundle from the cache when this version of url is there, else downloads and caches it.
        public static WWW LoadFromCacheOrDownload(string url, int version, uint crc)
        {
            // crc is ignored here; Unity, given a non-zero crc, checks the bundle's contents
            // against it and fails on a mismatch.
            string file = Caching.PathFor(url, version);
            if (File.Exists(file)) return new WWW(new Uri(file).AbsoluteUri);
            var www = new WWW(url);
            return new WWW(www._task.ContinueWith(t =>
            {
                if (t.Result.error == null)
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(file));
                    File.WriteAllBytes(file, t.Result.bytes);
                }
                return t.Result;
            }));
        }

        public void Dispose() => _cancel.Cancel();
    }

    public class AssetBundle : Object
    {
        string[] _scenes;

        internal AssetBundle(string list) =>
            _scenes = list.Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0).ToArray();

        public string[] GetAllScenePaths() => (string[])_scenes.Clone();

        /// <summary>
        /// The asset is a bare Object that carries only the name and is done at once; Unity loads
        /// the real asset of that type in the background.
        /// </summary>
        public AssetBundleRequest LoadAssetAsync(string name, Type type) => new AssetBundleRequest(new Object { name = name });

        public void Unload(bool unloadAllLoadedObjects) => _scenes = Array.Empty<string>();
    }

    public class AssetBundleRequest : AsyncOperation
    {
        internal AssetBundleRequest(Object asset) { this.asset = asset; isDone = true; }
        public Object asset { get; }
    }

    public static class Caching
    {
        static string Root => Path.Combine(Application.persistentDataPath, "UnityCache");

        internal static string PathFor(string url, int version) =>
            Path.Combine(Root, Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(url))), version.ToString());

        public static bool ready => true;
        public static bool IsVersionCached(string url, int version) => File.Exists(PathFor(url, version));

        public static bool CleanCache()
        {
            if (Directory.Exists(Root)) Directory.Delete(Root, true);
            return true;
        }
    }
}
