/*
 * Drives a splash screen that makes sure the Android expansion (OBB) file is present. Start asks
 * the CalmAndroid plugin whether the file is current, and then either loads it straight away or
 * opens a window that lets the player start the download or quit. WaitAndLoadOBB polls the plugin
 * state every frame, updates the progress bar and status text, and ends on success, failure or
 * timeout. Results are published through static flags, so other code can read Ready, Downloading,
 * FailedDownload and CanQuit without a reference to this component.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;

public class ExpansionFilesDownloader : MonoBehaviour
{
	// Localization IDs
	private const string SPLASH_UPDATES = "SPLASH_UPDATES";
	private const string SPLASH_DOWNLOADING = "SPLASH_DOWNLOADING";
	private const string SPLASH_LOADING = "SPLASH_LOADING";
	private const string ERROR_ERROR = "ERROR_ERROR";

	// Error Codes
	private const int ERROR_EXTERNAL_CODE = 1;
	private const string ERROR_EXTERNAL_TEXT = "ERROR_NO_EXTERNAL_STORAGE";
	private const int ERROR_CACHE_CODE = 2;
	private const string ERROR_CACHE_TEXT = "ERROR_FAILED_LOAD_CACHE";
	private const int ERROR_FULL_SDCARD_CODE = 3;
	private const string ERROR_FULL_SDCARD_TEXT = "ERROR_FULL_SDCARD";
	private const int ERROR_UNAVAILABLE_SDCARD_CODE = 4;
	private const string ERROR_UNAVAILABLE_SDCARD_TEXT = "ERROR_UNAVAILABLE_SDCARD";
	private const int ERROR_ROAMING_CODE = 5;
	private const string ERROR_ROAMING_TEXT = "ERROR_ROAMING";

	[SerializeField]
	private RallanorTextMesh statusText = null;
	[SerializeField]
	private ProgressBar progressBar = null;
	[SerializeField]
	private GUIWindow updateWindow = null;
	[SerializeField]
	private GUIWindow cellularWindow = null;

	/// <summary>
	/// These are static, so they are shared by all instances and read through the static properties
	/// below.
	/// </summary>
	private static bool downloading = false;
	private static bool failedDownload = false;
	private static bool canQuit = false;
	private static bool readyToStart = false;

	private bool waitingForUnpause = false;

	/// <summary>
	/// Counts down in seconds, but only while the plugin reports a state the coroutine's switch
	/// does not name, such as DownloadFinished, PausedWifiDisabled or PausedNetworkUnavailable. It
	/// is only ever decremented, so the budget is shared by every run of WaitAndLoadOBB on this
	/// instance.
	/// </summary>
	private float obbPathTimeoutTimer = 30;

	/// <summary>
	/// Starts at the enum's default value, so a first polled state equal to that default does not
	/// trigger OnUpdatedDownloaderState.
	/// </summary>
	private CalmAndroid.OBBDownloaderState lastDownloadState;

	private void Start()
	{
		statusText.enabled = true;
		SetStatusLocalized(SPLASH_UPDATES);
		
		// On other platforms no download starts and none of the static flags change here.
		if (Application.platform != RuntimePlatform.Android)
		{
			Debug.LogError("Expansion files is only available on android.", this);
			return;
		}

		downloading = true;

		if (CalmAndroid.AndroidOBB.Initialize())
		{
			if (CalmAndroid.AndroidOBB.IsUpToDate())
			{
				StartCoroutine(WaitAndLoadOBB(CalmAndroid.AndroidOBB.MainPath));
			}
			else
			{
				// The download waits for the player: OnUpdatePress starts it and OnCancelPress
				// quits.
				updateWindow.SetOpen(true, true);
			}
		}
		else
		{
			Debug.LogError("Unable to retrieve expansions path.", this);
			downloading = false;
			SetStatusError(ERROR_EXTERNAL_CODE, ERROR_EXTERNAL_TEXT);
		}
	}

	private void OnUpdatePress()
	{
		updateWindow.SetOpen(false, true);
		StartOBBDownload();
	}

	private void OnCancelPress()
	{
		updateWindow.SetOpen(false, true);
		Application.Quit();
	}

	private void OnApproveCellular()
	{
		CalmAndroid.AndroidOBB.ResumeOverCellular();
	}

	private void StartOBBDownload()
	{
		SetStatusLocalized(SPLASH_DOWNLOADING);
		CalmAndroid.OBBStartResults result = CalmAndroid.AndroidOBB.StartDownload();
		Debug.LogFormat("Downloading application expansion files. Start result: {0}", result);
		// Passing null tells WaitAndLoadOBB that the file is being downloaded, so it must see
		// DownloadFinished and then refresh Unity.
		StartCoroutine(WaitAndLoadOBB(null));
	}

	private IEnumerator WaitAndLoadOBB(string initialMainPath)
	{
		StartProgress();

		string mainPath = initialMainPath;
		// With a known path, both flags make the loop below skip entirely. With null, the loop
		// runs until a main path exists and DownloadFinished has been seen.
		bool hasDownloaded = mainPath == null;
		bool downloadFinished = mainPath != null;

		while (mainPath == null || !downloadFinished)
		{
			// Re-read on each pass; when this read satisfies both conditions, the body is skipped
			// and the loop exits without waiting another frame.
			mainPath = CalmAndroid.AndroidOBB.MainPath;

			if (mainPath == null || !downloadFinished)
			{
				CalmAndroid.OBBDownloaderState downloaderState = CalmAndroid.AndroidOBB.State;

				if (lastDownloadState != downloaderState)
				{
					lastDownloadState = downloaderState;
					OnUpdatedDownloaderState(downloaderState);
				}

				// Handle it if things go wrong!
				switch (downloaderState)
				{
				case CalmAndroid.OBBDownloaderState.Idle:
					break;

				case CalmAndroid.OBBDownloaderState.Downloading: // Downloading.
					float percentage = CalmAndroid.AndroidOBB.Progress;
					UpdateProgress(percentage);
					break;

				case CalmAndroid.OBBDownloaderState.FailedUnlicensed: // Not licensed.
				case CalmAndroid.OBBDownloaderState.FailedFetchingUrl: // Failed fetching download URL.
				case CalmAndroid.OBBDownloaderState.FailedUrlConnection:
				case CalmAndroid.OBBDownloaderState.FailedCompletingDownload:
					// These failures clear the status text and set FailedDownload instead of
					// showing an error; canQuit is left as it was.
					downloading = false;
					failedDownload = true;
					SetStatus(string.Empty);
					statusText.enabled = false;
					CancelProgress();
					yield break;

				case CalmAndroid.OBBDownloaderState.FailedSdCardFull: // SD card full.
					downloading = false;
					failedDownload = false;
					// Storage and roaming problems show a numbered error, such as the ERROR_ERROR
					// text followed by "#3:" and the ERROR_FULL_SDCARD text. They allow quitting
					// without marking the download as failed.
					canQuit = true;
					SetStatusError(ERROR_FULL_SDCARD_CODE, ERROR_FULL_SDCARD_TEXT);
					CancelProgress();
					yield break;

				case CalmAndroid.OBBDownloaderState.PausedSdCardUnavailable: // Paused, no SD card available.
					downloading = false;
					failedDownload = false;
					canQuit = true;
					SetStatusError(ERROR_UNAVAILABLE_SDCARD_CODE, ERROR_UNAVAILABLE_SDCARD_TEXT);
					CancelProgress();
					yield break;

				case CalmAndroid.OBBDownloaderState.PausedRoaming: // Paused while roaming.
					downloading = false;
					failedDownload = false;
					canQuit = true;
					SetStatusError(ERROR_ROAMING_CODE, ERROR_ROAMING_TEXT);
					CancelProgress();
					yield break;

				// These states just keep polling; OnUpdatedDownloaderState has already opened the
				// cellular window, and OnApproveCellular resumes the download.
				case CalmAndroid.OBBDownloaderState.PausedNeedCellularPermission:
				case CalmAndroid.OBBDownloaderState.PausedNeedWifi:
					break;

				default:
					if (downloaderState == CalmAndroid.OBBDownloaderState.DownloadFinished) // Download complete.
					{
						UpdateProgress(1, false);
						downloadFinished = true;
					}
					obbPathTimeoutTimer -= Time.deltaTime;
					// For example, at 60 frames per second about 1800 frames spent in unnamed
					// states end the run as a failure.
					if (obbPathTimeoutTimer <= 0)
					{
						downloading = false;
						failedDownload = true;
						SetStatus(string.Empty);
						statusText.enabled = false;
						CancelProgress();
						yield break;
					}
					break;
				}

				yield return null;
			}
		}

		UpdateProgress(1, true);

		// A file that was already current, and was not freshly downloaded, skips the refresh.
		if (hasDownloaded || CalmAndroid.AndroidOBB.State == CalmAndroid.OBBDownloaderState.DownloadFinished)
		{
			// In order to refresh Unity to load the new expansion files, Unity must be restarted.
			// By default, Unity will NOT show resources and files inside expansion files on Android.
			// Calling RefreshUnity() will enable this.
			// http://forum.unity3d.com/threads/reading-apk-expansion-file-from-resources-not-supported.216394/
			Debug.Log("Refreshing Unity!");
			// Set before RefreshUnity so that the loop below waits until OnApplicationPause
			// reports the app unpaused, which clears this flag.
			waitingForUnpause = true;
			CalmAndroid.AndroidOBB.RefreshUnity();
			while (waitingForUnpause)
			{
				yield return null;
			}
			Debug.Log("Unity has been refreshed!");
		}

		CancelProgress();

		Debug.Log("Expansion file update completed!");
		SetStatus(string.Empty);
		statusText.enabled = false;
		readyToStart = true;
		downloading = false;
	}

	private void OnApplicationPause(bool pauseStatus)
	{
		Debug.Log("Unity pause status: " + (pauseStatus ? "paused" : "unpaused"));
		if (!pauseStatus)
		{
			if (waitingForUnpause)
			{
				waitingForUnpause = false;
			}
		}
	}

	private void OnUpdatedDownloaderState(CalmAndroid.OBBDownloaderState state)
	{
		switch (state)
		{
		// Called only when the polled state changes, so each window action happens once per
		// transition.
		case CalmAndroid.OBBDownloaderState.Downloading:
			if (cellularWindow.isOpen)
			{
				cellularWindow.SetOpen(false, true);
			}
		break;
		case CalmAndroid.OBBDownloaderState.PausedNeedCellularPermission:
		case CalmAndroid.OBBDownloaderState.PausedNeedWifi:
			cellularWindow.SetOpen(true, true);
			break;
		case CalmAndroid.OBBDownloaderState.PausedWifiDisabled:
		case CalmAndroid.OBBDownloaderState.PausedNetworkUnavailable:
			CalmAndroid.AndroidOBB.OpenWifiSettings();
			break;
		}
	}

	public static bool Ready
	{
		get { return readyToStart; }
	}

	public static bool Downloading
	{
		get { return downloading; }
	}

	public static bool FailedDownload
	{
		get { return failedDownload; }
	}

	public static bool CanQuit
	{
		get { return canQuit; }
	}

	private void SetStatusError(int errorCode, string errorText)
	{
		string text = string.Format("{0} #{1}: {2}", Localization.LT(ERROR_ERROR), errorCode, Localization.LT(errorText));
		SetStatus(text);
	}

	private void SetStatusLocalized(string text)
	{
		string localized = Localization.LT(text);
		SetStatus(localized);
	}

	private void SetStatus(string text)
	{
		statusText.text = text;
		statusText.RegenerateMesh();
	}

	private void UpdateProgress(float percentage, bool instant = false)
	{
		progressBar.SetProgress(percentage);
		// Without instant only the target is set; with it the bar's current value is also snapped
		// to the target.
		if (instant)
		{
			progressBar.SetCurrentToTarget();
		}
	}

	private void StartProgress()
	{
		progressBar.ResetProgress();
		progressBar.Show();
	}

	private void ResetProgress()
	{
		progressBar.ResetProgress();
	}

	private void CancelProgress()
	{
		progressBar.Hide();
	}
}
