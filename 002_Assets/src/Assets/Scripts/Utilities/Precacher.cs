/*
 * Drives a loading screen that polls the PatchManager singleton until its version check ends, then
 * takes one of three paths. In offline play it loads nextScene when play is allowed, or otherwise
 * shows a message. An outdated app opens the store page after ten seconds. An up-to-date app
 * downloads each bundle named in neededBundles that is missing from Unity's cache, then loads
 * nextScene. Precache and Update share currentDownload and the two counters, which Update turns
 * into a per-frame progress line.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

public class Precacher : MonoBehaviour
{
    public string nextScene = "scene_name";

    public TextMesh statusText;

    public TextMesh subStatusText;

    /// <summary>
    /// Bundle prefixes to precache, compared with the prefixes PatchManager read from
    /// assets.version; it must be assigned, since Precache calls Contains on it.
    /// </summary>
    public string[] neededBundles;

    /// <summary>
    /// Count of needed bundles not yet in the cache, fixed by the first pass of Precache before any
    /// download starts.
    /// </summary>
    private int bundlesToPrecache;

    /// <summary>
    /// Successful downloads so far; Update shows this plus one as the number of the bundle in
    /// flight.
    /// </summary>
    private int bundlesPrecached;

    /// <summary>
    /// Set while a bundle download is in progress so Update can read its progress; cleared after
    /// each successful download.
    /// </summary>
    private WWW currentDownload;

    private IEnumerator Start()
    {
        // -1 is SleepTimeout.NeverSleep, keeping the screen on while the check and downloads run.
        Screen.sleepTimeout = -1;
        if (this.statusText != null)
        {
            this.statusText.text = "Looking for updates...";
        }
        if (this.subStatusText != null)
        {
            this.subStatusText.text = string.Empty;
        }
        // Reading Instance creates the manager if needed; IsDone turns true once both version
        // files are parsed or offline mode is chosen.
        while (!PatchManager.Instance.IsDone)
        {
            yield return null;
        }
        this.CheckIfUpToDate();
        yield break;
    }

    private void Update()
    {
        if (this.subStatusText != null)
        {
            string text = string.Empty;
            if (this.currentDownload != null)
            {
                // Example: progress 0.456 gives 45, and with one bundle done out of three the line
                // reads "45 % (2 of 3)".
                int percent = Mathf.FloorToInt(this.currentDownload.progress * 100f);
                text = string.Format("{0} % ({1} of {2})", percent, this.bundlesPrecached + 1, this.bundlesToPrecache);
            }
            // Assigns only when the string changes; with no download in flight the line is set to
            // empty.
            if (this.subStatusText.text != text)
            {
                this.subStatusText.text = text;
            }
        }
    }

    private void CheckIfUpToDate()
    {
        // Offline is tested first because IsDone is true in offline mode without the version data
        // being read, so UpToDate may still be false there.
        if (PatchManager.Instance.IsPlayingOffline)
        {
            if (PatchManager.Instance.CanPlay)
            {
                Debug.Log("Playing in offline mode.");
                if (this.statusText != null)
                {
                    this.statusText.text = "You are about to play offline!";
                }
                base.StartCoroutine(this.MoveToNextScene());
            }
            else
            {
                Debug.Log("Unable to play in offline mode.");
                if (this.statusText != null)
                {
                    this.statusText.text = "The application needs internet access\nto download necessary resources\nto play the game.";
                }
            }
        }
        else if (PatchManager.Instance.UpToDate)
        {
            Debug.Log("Application is up to date, looking for updates...");
            base.StartCoroutine(this.Precache());
        }
        else
        {
            Debug.Log("Application is not up to date.");
            if (this.statusText != null)
            {
                this.statusText.text = "The application is not up to date.\nRedirecting to update in 10 seconds...";
            }
            // The ten-second wait matches the message shown above.
            base.StartCoroutine(this.GoToUpdateUrl(10f));
        }
    }

    private IEnumerator GoToUpdateUrl(float waitSecs)
    {
        yield return new WaitForSeconds(waitSecs);
        if (this.statusText != null)
        {
            this.statusText.text = "Redirecting to update...";
        }
        Application.OpenURL("https://play.google.com/store/apps/details?id=com.example.storytime");
        yield break;
    }

    private IEnumerator MoveToNextScene()
    {
        // Yielding the async load keeps this coroutine alive until the scene has loaded.
        yield return SceneManager.LoadSceneAsync(this.nextScene);
        yield break;
    }

    private IEnumerator Precache()
    {
        if (this.statusText != null)
        {
            this.statusText.text = "Waiting for cache...";
        }
        // The cache must be ready before IsVersionCached is queried below.
        while (!Caching.ready)
        {
            yield return null;
        }
        if (this.statusText != null)
        {
            this.statusText.text = "Looking for updates...";
        }
        this.bundlesToPrecache = 0;
        this.bundlesPrecached = 0;
        // The first pass only counts. For example, with needed bundles A, B and C where B is
        // already cached, bundlesToPrecache becomes 2, which is the total Update shows.
        IEnumerable<string> bundleEnumerator = PatchManager.Instance.GetAssetBundlePrefixes();
        foreach (string bundle in bundleEnumerator)
        {
            if (this.neededBundles.Contains(bundle))
            {
                string assetBundleURL = PatchManager.Instance.GetAssetBundleURL(bundle);
                Hash128 version = PatchManager.Instance.GetVersion(bundle);
                if (!Caching.IsVersionCached(assetBundleURL, version))
                {
                    this.bundlesToPrecache++;
                }
            }
        }
        bundleEnumerator = PatchManager.Instance.GetAssetBundlePrefixes();
        foreach (string bundle in bundleEnumerator)
        {
            if (this.neededBundles.Contains(bundle))
            {
                string assetBundleURL = PatchManager.Instance.GetAssetBundleURL(bundle);
                Hash128 version = PatchManager.Instance.GetVersion(bundle);
                uint crc = PatchManager.Instance.GetCrc(bundle);
                // Readiness is checked again before each bundle, and the status text changes only
                // when an actual wait follows.
                if (!Caching.ready && this.statusText != null)
                {
                    this.statusText.text = "Waiting for cache...";
                }
                while (!Caching.ready)
                {
                    yield return null;
                }
                if (Caching.IsVersionCached(assetBundleURL, version))
                {
                    // Bundles already cached are only marked as used, which refreshes their
                    // last-used time in the cache; they do not count toward bundlesPrecached.
                    Caching.MarkAsUsed(assetBundleURL, version);
                }
                else
                {
                    if (this.statusText != null)
                    {
                        this.statusText.text = "Downloading " + bundle;
                    }
                    // Fetches the bundle for this URL, version hash and CRC from PatchManager,
                    // storing it in the cache for later loads.
                    this.currentDownload = WWW.LoadFromCacheOrDownload(assetBundleURL, version, crc);
                    yield return this.currentDownload;
                    if (!string.IsNullOrEmpty(this.currentDownload.error))
                    {
                        Debug.LogError("Unable to download asset bundle: " + this.currentDownload.error);
                        // On error the loop stops and skips the remaining bundles, then control
                        // reaches the ready message and the scene load. currentDownload stays set,
                        // so Update keeps showing its progress.
                        break;
                    }
                    Caching.MarkAsUsed(assetBundleURL, version);
                    // The bundle named Shared stays loaded; the others are unloaded with false,
                    // which frees the bundle while keeping any objects already loaded from it.
                    if (bundle != "Shared")
                    {
                        this.currentDownload.assetBundle.Unload(false);
                    }
                    this.currentDownload = null;
                    this.bundlesPrecached++;
                }
            }
        }
        if (this.statusText != null)
        {
            this.statusText.text = "Ready to play!";
        }
        // One frame passes so the ready message is drawn before the scene load begins.
        yield return null;
        base.StartCoroutine(this.MoveToNextScene());
    }
}
