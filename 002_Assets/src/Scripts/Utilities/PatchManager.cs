/*
 * Runs the startup version check as a lazily created singleton that survives scene loads. When the
 * network is reachable it downloads app.version and reads this platform's line to set UpToDate and
 * the assets folder number. It then downloads that folder's assets.version and fills the prefix,
 * hash and CRC tables that the URL and lookup methods read. The app file must be parsed before the
 * assets file, because the assets URL uses assetsVersion. A failed assets step is retried with a
 * growing delay, while a malformed file switches to offline mode; IsDone, CanPlay and
 * IsPlayingOffline give the result to Precacher.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class PatchManager : MonoBehaviour
{
    /// <summary>
    /// The same value appears as the literal 45 in Start and DownloadAppVersion, so all three must
    /// change together.
    /// </summary>
    public const int AppVersion = 45;

    private const string PatchURL = "http://release.storyapp.example/storytime/";

    public const string UpdateURL = "https://play.google.com/store/apps/details?id=com.example.storytime";

    /// <summary>
    /// Each failed attempt adds RetryDelayIncrease seconds to the wait, up to this cap: 3, 6, 9 and
    /// so on, reaching 30 on the tenth failure.
    /// </summary>
    private const float MaxRetryDelay = 30f;

    private const float RetryDelayIncrease = 3f;

    /// <summary>
    /// Platform enum name, such as Android; it forms the bundle filename suffix and is matched
    /// case-insensitively against the first column of app.version.
    /// </summary>
    private static readonly string AppType = Application.platform.ToString();

    private static PatchManager instance = null;

    private float retryDelay;

    private bool downloadedAppVersion;

    private bool downloadedAssetsVersion;

    /// <summary>
    /// Stays -1 until app.version has a matching line for this build; it is also the folder number
    /// in bundle and assets.version URLs.
    /// </summary>
    private int assetsVersion = -1;

    /// <summary>
    /// Prefixes in file order, so a prefix listed twice appears twice here, while the dictionaries
    /// keep its last hash and CRC.
    /// </summary>
    private List<string> prefixes = new List<string>();

    private Dictionary<string, Hash128> versions = new Dictionary<string, Hash128>();

    private Dictionary<string, uint> crcs = new Dictionary<string, uint>();

    public bool UpToDate
    {
        get;
        private set;
    }

    public bool IsDone
    {
        get
        {
            // Offline mode counts as done even though no version data was read.
            return (this.downloadedAppVersion && this.downloadedAssetsVersion) || this.IsPlayingOffline;
        }
    }

    public bool IsPlayingOffline
    {
        get;
        private set;
    }

    public bool CanPlay
    {
        get;
        private set;
    }

    public static PatchManager Instance
    {
        get
        {
            // The component is added through the GameObject constructor; its Start runs before its
            // first frame update, so the downloads begin then, not during this call.
            if (PatchManager.instance == null)
            {
                GameObject gameObject = new GameObject("_PatchManager", new Type[]
                {
                    typeof(PatchManager)
                });
                PatchManager.instance = gameObject.GetComponent<PatchManager>();
            }
            return PatchManager.instance;
        }
    }

    private void Start()
    {
        Debug.Log("App version: " + 45);
        // Keeps the manager and its tables alive when Precacher loads the next scene.
        UnityEngine.Object.DontDestroyOnLoad(base.gameObject);
        this.UpToDate = false;
        this.IsPlayingOffline = false;
        this.CanPlay = false;
        this.Reconnect();
    }

    private bool CanPlayOffline()
    {
        return true;
    }

    public string GetAssetBundleURL(string key)
    {
        // Example: key Shared with assetsVersion 7 on Android gives the patch root followed by
        // 7/Shared-Android.unity3d.
        return string.Concat(new object[]
        {
            "http://release.storyapp.example/storytime/",
            this.assetsVersion,
            "/",
            this.GetAssetBundleFilename(key)
        });
    }

    public string GetAssetBundleFilename(string key)
    {
        return string.Format("{0}-{1}.unity3d", key, PatchManager.AppType);
    }

    public IEnumerable<string> GetAssetBundlePrefixes()
    {
        return this.prefixes;
    }

    public Hash128 GetVersion(string key)
    {
        Hash128 result;
        if (this.versions.TryGetValue(key, out result))
        {
            return result;
        }
        // Unknown keys get the default hash; GetCrc below likewise returns 0.
        return default(Hash128);
    }

    public uint GetCrc(string key)
    {
        uint result;
        if (this.crcs.TryGetValue(key, out result))
        {
            return result;
        }
        return 0u;
    }

    public void Reconnect()
    {
        // Once both files are parsed, calling again does nothing.
        if (this.downloadedAppVersion && this.downloadedAssetsVersion)
        {
            return;
        }
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            // With no network there is no download and no retry; CanPlayOffline returns true, so
            // CanPlay becomes true.
            this.IsPlayingOffline = true;
            this.CanPlay = this.CanPlayOffline();
        }
        else
        {
            this.CanPlay = false;
            base.StartCoroutine(this.Download());
        }
    }

    private IEnumerator Download()
    {
        // Flags are reset on every attempt, retries included, so CanPlay stays false until this
        // pass decides.
        this.IsPlayingOffline = false;
        this.CanPlay = false;
        if (!this.downloadedAppVersion)
        {
            // Yielding the nested coroutine waits for it to finish before the next step.
            yield return base.StartCoroutine(this.DownloadAppVersion());
        }
        // Skipped when app.version was malformed (offline mode), or when a missing platform line
        // has already marked the assets step done.
        if (!this.IsPlayingOffline && this.downloadedAppVersion && !this.downloadedAssetsVersion)
        {
            yield return base.StartCoroutine(this.DownloadAssetsVersion());
        }
        if (this.downloadedAppVersion && this.downloadedAssetsVersion)
        {
            this.CanPlay = true;
        }
        // Retries only when online and assets.version is still unparsed; a new Download coroutine
        // starts after the delay and this one ends.
        if (!this.IsPlayingOffline && !this.downloadedAssetsVersion)
        {
            this.retryDelay += 3f;
            if (this.retryDelay > 30f)
            {
                this.retryDelay = 30f;
            }
            yield return new WaitForSeconds(this.retryDelay);
            base.StartCoroutine(this.Download());
        }
        // A malformed version file ends here, and play is allowed through CanPlayOffline.
        if (this.IsPlayingOffline)
        {
            this.CanPlay = this.CanPlayOffline();
        }
        yield break;
    }

    private IEnumerator DownloadAppVersion()
    {
        // The header test below is the only check on the response text.
        WWW download = new WWW("http://release.storyapp.example/storytime/app.version");
        yield return download;
        string downloadText = download.text;
        using (StringReader reader = new StringReader(downloadText))
        {
            string line;
            // The first line must be exactly AppVersion; otherwise the manager switches to offline
            // mode.
            if ((line = reader.ReadLine()) == "AppVersion")
            {
                this.UpToDate = true;
                this.assetsVersion = -1;
                bool found = false;
                while ((line = reader.ReadLine()) != null)
                {
                    // Data lines read <platform> <appVersion> <assetsVersion> separated by single
                    // spaces. Lines with fewer tokens are skipped, and a non-numeric version makes
                    // int.Parse throw.
                    string[] tokens = line.Split(new char[]
                    {
                        ' '
                    });
                    if (tokens.Length >= 3)
                    {
                        if (tokens[0].ToLower() == PatchManager.AppType.ToLower())
                        {
                            found = true;
                            int appVersion = int.Parse(tokens[1]);
                            if (appVersion > 45)
                            {
                                this.UpToDate = false;
                            }
                            int assetsVersion = int.Parse(tokens[2]);
                            // Example on Android: lines android 45 3, android 45 5 and android 46
                            // 9 leave UpToDate false and assetsVersion 5, since only lines for
                            // this build's version pick the assets folder.
                            if (appVersion == 45 && assetsVersion > this.assetsVersion)
                            {
                                this.assetsVersion = assetsVersion;
                            }
                        }
                    }
                }
                this.downloadedAppVersion = true;
                if (found)
                {
                    Debug.Log("[PatchManager] app.version downloaded and parsed!");
                }
                else
                {
                    // With no platform line, the assets step is marked done, so no assets.version
                    // is fetched and no retry runs. CanPlay turns true while UpToDate stays true
                    // and the tables stay empty, so nothing gets precached.
                    this.downloadedAssetsVersion = true;
                    Debug.LogError(string.Format("[PatchManager] Unable to find app type [{0}] in app.version!", PatchManager.AppType));
                }
            }
            else
            {
                this.IsPlayingOffline = true;
                Debug.LogError("[PatchManager] app.version is not valid!");
            }
        }
    }

    private IEnumerator DownloadAssetsVersion()
    {
        WWW download = new WWW("http://release.storyapp.example/storytime/" + this.assetsVersion + "/assets.version");
        yield return download;
        string downloadText = download.text;
        using (StringReader reader = new StringReader(downloadText))
        {
            string line;
            if ((line = reader.ReadLine()) == "AssetsVersion")
            {
                // The tables are cleared before refilling so a repeated parse does not append
                // duplicates.
                this.prefixes.Clear();
                this.versions.Clear();
                this.crcs.Clear();
                while ((line = reader.ReadLine()) != null)
                {
                    string[] tokens = line.Split(new char[]
                    {
                        ' '
                    });
                    if (tokens.Length >= 3)
                    {
                        // The prefix is the first token up to its first hyphen, so
                        // Shared-Android.unity3d yields Shared; a token without a hyphen makes
                        // Substring throw.
                        string text = tokens[0].Substring(0, tokens[0].IndexOf('-'));
                        this.prefixes.Add(text);
                        // Column two is the hash read by Hash128.Parse and column three is the
                        // unsigned CRC.
                        this.versions[text] = Hash128.Parse(tokens[1]);
                        this.crcs[text] = uint.Parse(tokens[2]);
                    }
                }
                this.downloadedAssetsVersion = true;
                Debug.Log("[PatchManager] assets.version downloaded and parsed!");
            }
            else
            {
                this.IsPlayingOffline = true;
                Debug.LogError("[PatchManager] assets.version is not valid!");
            }
        }
    }
}
