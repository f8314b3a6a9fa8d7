// Stand-in for the CalmAndroid OBB plugin's OBBDownloaderState and OBBStartResults: the states of Google Play's expansion-file downloader and the answers of starting it.
namespace CalmAndroid
{
    public enum OBBDownloaderState
    {
        Idle,
        Downloading,
        DownloadFinished,
        PausedNetworkUnavailable,
        PausedNeedCellularPermission,
        PausedWifiDisabled,
        PausedNeedWifi,
        PausedRoaming,
        PausedSdCardUnavailable,
        FailedUnlicensed,
        FailedFetchingUrl,
        FailedUrlConnection,
        FailedSdCardFull,
        FailedCompletingDownload
    }

    public enum OBBStartResults
    {
        NoDownloadRequired,
        LVLCheckRequired,
        DownloadRequired
    }
}
