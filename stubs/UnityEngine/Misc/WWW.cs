// Stand-in for Unity's WWW, Caching and AssetBundle (UnityEngine): no network; http(s) URLs are answered from the
// player's server folder (<ServerFolder>/<host>/<path>), file URLs and paths from disk; the bundle cache is real files
// under <PersistentDataPath>/Cache. A bundle holds no assets.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using UnityEngine.Host;

namespace UnityEngine
{
    public class AssetBundle : Object
    {
        internal bool unloaded;

        public void Unload(bool unloadAllLoadedObjects)
        {
            unloaded = true;
            destroyed = true;
        }
    }

    public static class Caching
    {
        public static bool ready { get { return true; } }

        public static bool IsVersionCached(string url, Hash128 hash) { return File.Exists(CachePath(url, hash)); }

        public static bool MarkAsUsed(string url, Hash128 hash)
        {
            string path = CachePath(url, hash);
            if (!File.Exists(path))
                return false;
            File.SetLastWriteTimeUtc(path, DateTime.UtcNow);
            return true;
        }

        internal static string CachePath(string url, Hash128 hash)
        {
            string urlHash = Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(url ?? ""))).ToLowerInvariant();
            return Path.Combine(Runtime.PersistentDataPath, "Cache", urlHash, hash.ToString());
        }
    }

    public class WWW : CustomYieldInstruction, IDisposable
    {
        readonly string urlValue;
        byte[] data = new byte[0];
        string errorValue;
        AssetBundle bundle;
        bool done;

        /// <summary>
        /// The fetch finishes inside the constructor, so isDone is already true and yielding on it
        /// waits no frame, while Unity's WWW downloads in the background.
        /// </summary>
        public WWW(string url)
        {
            urlValue = url;
            errorValue = Fetch(url, out data);
            done = true;
        }

        WWW(string url, byte[] data, string error)
        {
            urlValue = url;
            this.data = data;
            errorValue = error;
            done = true;
        }

        public string url { get { return urlValue; } }
        public bool isDone { get { return done; } }
        public float progress { get { return done ? 1f : 0f; } }
        public string error { get { return errorValue; } }
        public byte[] bytes { get { return data; } }
        public string text { get { return Encoding.UTF8.GetString(data).TrimStart('\uFEFF'); } }
        public override bool keepWaiting { get { return !done; } }

        /// <summary>
        /// Any bytes fetched without error give a bundle here, even when they are not bundle data,
        /// while Unity gives null for such data.
        /// </summary>
        public AssetBundle assetBundle
        {
            get
            {
                if (bundle == null && errorValue == null && done)
                    bundle = new AssetBundle { name = BundleName(urlValue) };
                return bundle;
            }
        }

        public void Dispose()
        {
            data = new byte[0];
            bundle = null;
        }

        /// <summary>
        /// crc is ignored here, while Unity checks a nonzero crc against the downloaded bundle and
        /// fails on a mismatch.
        /// </summary>
        public static WWW LoadFromCacheOrDownload(string url, Hash128 hash, uint crc)
        {
            string cached = Caching.CachePath(url, hash);
            if (File.Exists(cached))
                return new WWW(url, File.ReadAllBytes(cached), null);
            var www = new WWW(url);
            if (www.errorValue == null)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(cached));
                File.WriteAllBytes(cached, www.data);
            }
            return www;
        }

        static string Fetch(string url, out byte[] result)
        {
            result = new byte[0];
            if (string.IsNullOrEmpty(url))
                return "Empty URL";
            string path;
            int scheme = url.IndexOf("://", StringComparison.Ordinal);
            string kind = scheme > 0 ? url.Substring(0, scheme).ToLowerInvariant() : "";
            if (kind == "http" || kind == "https")
            {
                if (Runtime.InternetReachability == NetworkReachability.NotReachable)
                    return "Cannot connect to destination host";
                if (!Uri.TryCreate(url, UriKind.Absolute, out Uri uri))
                    return "Malformed URL";
                if (string.IsNullOrEmpty(Runtime.ServerFolder))
                    return "404 Not Found";
                path = Path.Combine(Runtime.ServerFolder, uri.Host, Uri.UnescapeDataString(uri.AbsolutePath).TrimStart('/'));
                if (!File.Exists(path))
                    return "404 Not Found";
            }
            else
            {
                if (kind == "file")
                    path = Uri.TryCreate(url, UriKind.Absolute, out Uri uri) ? uri.LocalPath : url.Substring(scheme + 3);
                else if (scheme > 0)
                    return "Unsupported URL";
                else
                    path = url;
                if (!File.Exists(path))
                    return "Couldn't open file " + path;
            }
            try
            {
                result = File.ReadAllBytes(path);
                return null;
            }
            catch (Exception e)
            {
                return e.Message;
            }
        }

        static string BundleName(string url)
        {
            string path = url;
            int cut = path.IndexOfAny(new[] { '?', '#' });
            if (cut >= 0)
                path = path.Substring(0, cut);
            return Path.GetFileName(path.TrimEnd('/'));
        }
    }
}
