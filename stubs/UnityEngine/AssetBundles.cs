// Stand-in for the engine's asset bundle loading (WWW, AssetBundle, AssetBundleManifest, Hash128).
// WWW really reads the file:// or http:// address it is given and reports an error when it cannot.
// The engine's bundle format is its own; here a bundle is the plainest form that carries what the
// game reads: a JSON object {"assets": {name: text}, "mainAsset": name, "manifest": {bundle:
// {"hash": h, "dependencies": [names]}}}. Text assets load as TextAsset, the manifest as
// AssetBundleManifest.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using LitJson;

namespace UnityEngine
{
    public struct Hash128
    {
        readonly string _Value;
        internal Hash128(string value) { _Value = value ?? ""; }
        public override string ToString() => _Value ?? "";
    }

    public class AssetBundleManifest : Object
    {
        internal JsonData Bundles;

        public string[] GetAllDependencies(string assetBundleName)
        {
            var found = new List<string>();
            void Add(string name)
            {
                if (!Bundles.IsObject || !Bundles.Keys.Contains(name) || !Bundles[name].Keys.Contains("dependencies")) return;
                foreach (JsonData dep in Bundles[name]["dependencies"])
                    if (!found.Contains((string)dep)) { found.Add((string)dep); Add((string)dep); }
            }
            Add(assetBundleName);
            return found.ToArray();
        }

        public Hash128 GetAssetBundleHash(string assetBundleName) =>
            new Hash128(Bundles.Keys.Contains(assetBundleName) && Bundles[assetBundleName].Keys.Contains("hash") ? (string)Bundles[assetBundleName]["hash"] : "");
    }

    public class AssetBundle : Object
    {
        readonly JsonData _Data;
        internal AssetBundle(JsonData data) { _Data = data; }

        public Object mainAsset => _Data.Keys.Contains("mainAsset") ? LoadAsset<Object>((string)_Data["mainAsset"]) : null;

        public T LoadAsset<T>(string name) where T : Object
        {
            if (name == "AssetBundleManifest" && _Data.Keys.Contains("manifest"))
                return new AssetBundleManifest { name = name, Bundles = _Data["manifest"] } as T;
            if (_Data.Keys.Contains("assets") && _Data["assets"].Keys.Contains(name))
                return new TextAsset((string)_Data["assets"][name]) { name = name } as T;
            return null;
        }
    }

    public class WWW : CustomYieldInstruction, IDisposable
    {
        static readonly ConcurrentDictionary<string, byte[]> _Cache = new ConcurrentDictionary<string, byte[]>();
        static readonly HttpClient _Http = new HttpClient();
        readonly Task<byte[]> _Download;
        AssetBundle _AssetBundle;

        public WWW(string url) { _Download = Fetch(url); }

        WWW(Task<byte[]> download) { _Download = download; }

        /// <summary>
        /// A file address is "file://" + a path, as the engine takes it: "file:///" + "/abs/path" (four
        /// slashes, which System.Uri would read as a network share) is the local /abs/path.
        /// </summary>
        static Task<byte[]> Fetch(string url)
        {
            if (!url.StartsWith("file://")) return _Http.GetByteArrayAsync(url);
            var path = url.Substring("file://".Length);
            if (OperatingSystem.IsWindows()) path = path.TrimStart('/');
            return Task.Run(() => File.ReadAllBytes(path));
        }

        /// <summary>Reads the bundle cached under this address and hash, or downloads and caches it.</summary>
        public static WWW LoadFromCacheOrDownload(string url, Hash128 hash)
        {
            var key = url + "#" + hash;
            if (_Cache.TryGetValue(key, out var bytes)) return new WWW(Task.FromResult(bytes));
            return new WWW(Fetch(url).ContinueWith(t => _Cache[key] = t.Result, TaskContinuationOptions.OnlyOnRanToCompletion));
        }

        public bool isDone => _Download.IsCompleted;
        public override bool keepWaiting => !isDone;

        public string error => !isDone ? null : _Download.IsFaulted ? _Download.Exception.GetBaseException().Message
            : _Download.IsCanceled ? "Download canceled" : null;

        public AssetBundle assetBundle
        {
            get
            {
                if (_AssetBundle == null && isDone && error == null)
                    _AssetBundle = new AssetBundle(JsonMapper.ToObject(System.Text.Encoding.UTF8.GetString(_Download.Result)));
                return _AssetBundle;
            }
        }

        public void Dispose() { }
    }
}
