// Stand-in for the CalmAndroid OBB plugin's AndroidOBB (Google Play's expansion-file downloader): up to date when the main
// expansion file is in the persistent data folder; a download asks Google's licence server, whose stand-in always refuses.
using System.IO;
using UnityEngine;
using UnityEngine.Host;

namespace CalmAndroid
{
    public static class AndroidOBB
    {
        public static int VersionCode = 1;
        public static string PackageName = "com.example.storytime";

        public static OBBDownloaderState State { get; private set; }
        public static float Progress { get; private set; }

        public static bool Initialize()
        {
            string folder = Application.persistentDataPath;
            return !string.IsNullOrEmpty(folder) && Directory.Exists(folder);
        }

        static string ExpectedPath
        {
            get { return Path.Combine(Application.persistentDataPath, string.Format("main.{0}.{1}.obb", VersionCode, PackageName)); }
        }

        public static string MainPath
        {
            get { return IsUpToDate() ? ExpectedPath : null; }
        }

        public static bool IsUpToDate()
        {
            return File.Exists(ExpectedPath);
        }

        public static OBBStartResults StartDownload()
        {
            if (IsUpToDate())
            {
                State = OBBDownloaderState.DownloadFinished;
                Progress = 1f;
                return OBBStartResults.NoDownloadRequired;
            }
            CheckLicence();
            return OBBStartResults.LVLCheckRequired;
        }

        static void CheckLicence()
        {
            Debug.Log("AndroidOBB: the licence server refused the download");
            State = OBBDownloaderState.FailedUnlicensed;
        }

        public static void ResumeOverCellular()
        {
            if (State == OBBDownloaderState.PausedNeedCellularPermission || State == OBBDownloaderState.PausedNeedWifi || State == OBBDownloaderState.PausedWifiDisabled)
                CheckLicence();
        }

        public static void OpenWifiSettings()
        {
            Debug.Log("AndroidOBB: open the Wi-Fi settings");
        }

        public static void RefreshUnity()
        {
            Runtime.SendToAll("OnApplicationPause", true);
            Runtime.SendToAll("OnApplicationPause", false);
        }

        public static void Reset()
        {
            State = OBBDownloaderState.Idle;
            Progress = 0f;
        }
    }
}
