/*
 * Runs the startup splash sequence while the next scene in the build order loads behind it. Start
 * collects the active child meshes as ordered splash images, then runs two coroutines at once.
 * LoadLevel waits for the expansion files, loads the scene and sets readyToFadeOut. StartSplash
 * fades each image in and out, holding on the last one until loading is done. Taps shorten the
 * fades and waits, and shader degraders found during loading are held disabled until a splash has
 * faded out.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;
using System.Collections.Generic;

public class Splash : MonoBehaviour {

    public float extraTime = 0.2f;
    public float fadeInTime = 1.6f;
    public float fadeOutTime = 1f;
    public float visibleTime = 5f;

    public AnimationCurve fadeInCurve;
    public AnimationCurve fadeOutCurve;

    [SerializeField]
    private float expansionFileTimeout = 120f;
    /// <summary>
    /// Seconds spent on the last splash while the expansion files are neither ready nor
    /// downloading; reaching expansionFileTimeout shows the install error.
    /// </summary>
    private float expansionTimeoutTimer = 0;

    [SerializeField]
    private GUIWindow installErrorPopup = null;

    [SerializeField]
    private DeviceQualityLookup qualityLookup = null;

    [SerializeField]
    private QualityManager qualityManager = null;

    [SerializeField]
    private RallanorTextMesh statusText = null;

    [SerializeField]
    private RallanorTextMesh versionText = null;

    /// <summary>
    /// Degraders disabled by DisableShaderDegraders that wait here to be re-enabled in StartSplash;
    /// the list is cleared after each release.
    /// </summary>
    private List<ShaderDegradeSettings> shaderDegraders = new List<ShaderDegradeSettings>();

    public AudioClip backgroundMusic;

    private class SplashImage
    {
        public Material[] materials;
        public float visibleTime;
    }

    public static bool IsActive { get; private set; }

    SplashImage[] splashScreens;
    int currentSplash;

    /// <summary>
    /// Counts taps made once the expansion files are ready; StartSplash compares it with
    /// currentSplash to decide which fades and waits to cut short.
    /// </summary>
    int skipCount;

    bool readyToFadeOut;
    bool allowQuit;

    void OnTouch(TouchEvent ev)
    {
        if (ev.flag == TouchFlag.Tap && ExpansionFilesDownloader.Ready)
        {
            skipCount++;
        }
    }

    void Awake()
    {
        SceneManager.sceneLoaded += SceneManager_sceneLoaded;

        // Keeps the splash alive through the scene load started by LoadLevel, so it can go on
        // fading over the new scene.
        DontDestroyOnLoad(gameObject);

        DecideQualityLevel();
    }

    void OnDestroy()
    {
        SceneManager.sceneLoaded -= SceneManager_sceneLoaded;
    }
    
    void SceneManager_sceneLoaded(Scene arg0, LoadSceneMode arg1)
    {
        // Each scene load sets the static ignoreStart flag and collects that scene's enabled
        // degraders, holding them until a fade-out releases them.
        ShaderDegradeSettings.ignoreStart = true;
        DisableShaderDegraders();
    }

    void Start()
    {
        if (backgroundMusic != null && GetComponent<AudioSource>() != null)
        {
            GetComponent<AudioSource>().clip = backgroundMusic;
            GetComponent<AudioSource>().Play();
        }
        IsActive = true;

        // collect splash screen data
        List<Transform> meshes = new List<Transform>();
		for (int i = 0; i < transform.childCount; i++)
		{
			Transform child = transform.GetChild(i);
			if (child.gameObject.activeSelf && child.GetComponent<MeshRenderer>() != null)
			{
				meshes.Add(child);
			}
		}

        // Display order is by object name using string CompareTo, so the children can be numbered
        // to set the sequence.
        meshes.Sort(delegate(Transform x, Transform y) { return x.name.CompareTo(y.name);} );

        splashScreens = new SplashImage[meshes.Count];
        for (int i = 0; i < splashScreens.Length; i++)
        {
			splashScreens[i] = new SplashImage();
			SplashCustomTime customTime = meshes[i].GetComponent<SplashCustomTime>();
			if (customTime != null)
			{
				splashScreens[i].visibleTime = customTime.visibleTime;
			}
			else {
				splashScreens[i].visibleTime = visibleTime;
			}

			MeshRenderer[] renderers = meshes[i].GetComponentsInChildren<MeshRenderer>();
			splashScreens[i].materials = new Material[renderers.Length];

			for (int j = 0; j < renderers.Length; j++)
			{
				// Renderer.material returns a per-renderer instance, so these alpha changes leave
				// the shared material asset untouched; the first image starts opaque and the rest
				// transparent.
				Material mat = renderers[j].material;
				splashScreens[i].materials[j] = mat;
				Color col = mat.color;
				col.a = i == 0 ? 1f : 0f;
				mat.color = col;
			}
		}

        versionText.gameObject.SetActive(true);
        versionText.text = "v" + Versioning.VersionInfo.FullBuildVersion;
        versionText.RegenerateMesh();

        StartCoroutine(LoadLevel());
        StartCoroutine(StartSplash());
    }

    void DecideQualityLevel()
    {
        if (qualityLookup != null && qualityManager != null)
        {
            // Set Quality Level stuff
            DeviceQualityLookup.QualityLevel qualityLevel = qualityLookup.GetQualityLevel();
            qualityManager.SetDeviceLevel(qualityLevel);
        }
    }

    IEnumerator StartSplash()
    {
        while (currentSplash < splashScreens.Length)
        {
            if (currentSplash > 0)
            {
                // The fade-in advances by at most 1/60 s per frame, so a frame hitch slows the
                // fade instead of jumping it; with fadeInTime 1.6 it takes at least 96 frames.
                for (float t = 0; t < 1f; t += Mathf.Clamp(Time.deltaTime, 0, 1f / 60) / fadeInTime)
                {
                    // A tap count reaching the current index skips the rest of the fade-in; on
                    // splash 1, for example, a single tap is enough.
                    if (skipCount >= currentSplash) break;

                    SetAlpha(fadeInCurve.Evaluate(t));
                    yield return null;
                }
                SetAlpha(1f);
            }
            SplashImage screen = splashScreens[currentSplash];
			float screenVisibleTime = screen.visibleTime;

            if(currentSplash > 0)
            {
                yield return new WaitForSeconds(screenVisibleTime * 0.5f);

                // The second half of the visible time is skipped once skipCount exceeds the index,
                // for example after two taps on splash 1; the first splash always shows for only
                // half its time.
                if (skipCount <= currentSplash)
                    yield return new WaitForSeconds(screenVisibleTime * 0.5f);
            }
            else
            {
                yield return new WaitForSeconds(screenVisibleTime * 0.5f);
            }

            bool isLastScreen = (currentSplash == splashScreens.Length - 1);

            if(isLastScreen)
            {
                // Holds on the last image until the downloader is ready and LoadLevel has set
                // readyToFadeOut. A failed download, a quit request or the timeout ends the
                // coroutine here, leaving the splash up with Escape enabled to quit.
                while(!ExpansionFilesDownloader.Ready || !readyToFadeOut)
                {
                    yield return null;

                    if(ExpansionFilesDownloader.FailedDownload)
                    {
                        allowQuit = true;
                        if(installErrorPopup != null)
                        {
                            installErrorPopup.SetOpen(true, true);
                        }
                        yield break;
                    }

                    if(ExpansionFilesDownloader.CanQuit)
                    {
                        allowQuit = true;
                        yield break;
                    }

                    
                    // The timeout only builds up while nothing is downloading, so a slow but
                    // active download never triggers it.
                    if (!ExpansionFilesDownloader.Ready && !ExpansionFilesDownloader.Downloading)
                    {
                        expansionTimeoutTimer += Time.deltaTime;
                        if(expansionTimeoutTimer >= expansionFileTimeout)
                        {
                            allowQuit = true;
                            if(installErrorPopup != null)
                            {
                                installErrorPopup.SetOpen(true, true);
                            }
                            yield break;
                        }
                    }
                }

                if (!GlobalFarmManagers.IsGameReady)
                {
                    SetStatusText("SPLASH_LOADING");
                    while (!GlobalFarmManagers.IsGameReady)
                    {
                        yield return null;
                    }
                    HideStatusText();
                }

                // Stops the splash camera from clearing the screen, so the loaded scene shows
                // through while the last image fades out.
                GetComponent<Camera>().clearFlags = CameraClearFlags.Nothing;
                IsActive = false;
                yield return null;
            }

            for (float t = 0; t < 1f; t += Time.deltaTime / fadeOutTime)
            {
                // The fade-out is skipped once skipCount reaches index + 2, for example after
                // three taps on splash 1; on the last image the music volume and the version text
                // alpha follow the same fade value.
                if (skipCount >= currentSplash + 2) break;

                float fadeValue = fadeOutCurve.Evaluate(1f - t);
                SetAlpha(fadeValue);

                if(isLastScreen)
                {
                    GetComponent<AudioSource>().volume = fadeValue;
                    Color oldColor = versionText.textColor;
                    Color oldOutlineColor = versionText.outlineColor;
                    versionText.textColor = new Color(oldColor.r, oldColor.g, oldColor.b, fadeValue);
                    versionText.outlineColor = new Color(oldOutlineColor.r, oldOutlineColor.g, oldOutlineColor.b, fadeValue);
                }

                yield return null;
            }
            SetAlpha(0f);

            yield return new WaitForSeconds(extraTime);
            // extraTime is a blank pause after each fade-out; the held degraders are released
            // after the first splash, or after a later one once loading has finished.
            if (currentSplash == 0 || readyToFadeOut)
            {
                // this is sort of ugly, and fragile, but I don't see a better way to do this
                foreach (ShaderDegradeSettings script in shaderDegraders)
                {                   
                    script.enabled = true;
                    script.ForceStart();
                }
                shaderDegraders.Clear();

                yield return null;
            }
            
            currentSplash++;
        }
        
        // After the last image has faded out, the music stops and the splash object destroys
        // itself.
        GetComponent<AudioSource>().Stop();
        IsActive = false;
        Destroy(gameObject);
    }

    void Update()
    {
        if(allowQuit)
        {
            if(Input.GetKeyDown(KeyCode.Escape))
            {
                Application.Quit();
            }
        }
    }

    IEnumerator LoadLevel()
    {
        while(!ExpansionFilesDownloader.Ready)
        {
            yield return null;
        }

        Scene activeScene = SceneManager.GetActiveScene();
        int currentSceneIndex = activeScene.buildIndex;
        // The next scene is the active scene's build index plus one, so index 0 loads index 1.
        int nextSceneIndex = currentSceneIndex + 1;

        yield return SceneManager.LoadSceneAsync(nextSceneIndex);

        // If the new scene has a RuntimeSceneManager, readiness also waits for its loading and
        // unloading to finish, showing the loading status text meanwhile.
        RuntimeSceneManager runtimeSceneMgr = FindObjectOfType<RuntimeSceneManager>();

        if (runtimeSceneMgr != null)
        {
            Debug.Log("Waiting for the runtime scene manager to do it's job.");
            SetStatusText("SPLASH_LOADING");
            while (runtimeSceneMgr.IsLoadingOrUnloading)
            {
                yield return null;
            }
            HideStatusText();
            Debug.Log("Runtime scene manager finished with initial loading.");
        }

        readyToFadeOut = true;

        // Collects degraders that were created by the new scene's own loading after the
        // sceneLoaded callback had run.
        DisableShaderDegraders();
    }

    //gather all available shader degraders (which must include those in progress of loading or initializing), and
    //disable them. we put their initialization on hold until we're in-game and scenes have finished loading.
    //they are enabled again once the first splash has faded out, and after each later splash once loading has finished.
    void DisableShaderDegraders()
    {
        ShaderDegradeSettings[] newDegraders = FindObjectsOfType(typeof(ShaderDegradeSettings)) as ShaderDegradeSettings[];
        foreach (ShaderDegradeSettings degrader in newDegraders)
        {
            // The Contains check keeps a degrader found by both the sceneLoaded callback and
            // LoadLevel from being listed twice. Degraders that were already disabled elsewhere
            // are left alone.
            if (degrader.gameObject.activeSelf && degrader.enabled && !shaderDegraders.Contains(degrader))
            {
                degrader.enabled = false;
                shaderDegraders.Add(degrader);
            }
        }
    }

    void SetAlpha(float a)
    {
        // currentSplash reaches the end of the array after the last image, so calls made then do
        // nothing; alpha is clamped to 0..1 because the curves may overshoot.
        if (currentSplash >= splashScreens.Length)
            return;
        
        a = Mathf.Clamp01(a);
        var screen = splashScreens[currentSplash];
        foreach (var mat in screen.materials)
        {
            Color col = mat.color;
            col.a = a;
            mat.color = col;
        }
    }

    void SetStatusText(string stringID)
    {
        if (!statusText.gameObject.activeSelf)
        {
            statusText.gameObject.SetActive(true);
        }

        statusText.text = Localization.LT(stringID);
        statusText.RegenerateMesh();      
    }

    void HideStatusText()
    {
        if (statusText.gameObject.activeSelf)
        {
            statusText.gameObject.SetActive(false);
        }
    }
}
