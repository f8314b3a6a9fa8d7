/*
 * Static front for the active StorageBase back end, which starts as a LocalStorage. Each query,
 * upload or delete is forwarded to it. When none is set, these calls log a warning and return
 * false or null, and the size and status getters return 0 or false without a warning.
 * Synchronization runs the back end's coroutine through StorageHelper.RunCoroutine, and
 * isSynchronizing blocks a second start until that run ends.
 */
using UnityEngine;
using System.Collections;
using System.Text;
using SeldeNix;

public static class Storage {
    private static StorageBase active;
    private static bool isSynchronizing;

    /// <summary>
    /// Runs once before the class is first used, so a LocalStorage is in place before any call.
    /// </summary>
    static Storage() {
        // Default to local storage on start-up
        if (active == null)
            active = new LocalStorage();
    }

    public static StorageBase Active {
        get { return active; }
        set {
            if (active != value) {
                // Use of the == operator here was considered at first, but since comparing
                // against null is the most common case, this being a static class, a class
                // instance compare to null might not properly compare the macro-ed null 
                // reference instance for Unity. This might be important when the system
                // keeps the default local storage at all times, using == we will incorrectly
                // act as if we were setting the first ever actual storage in place.

                if (active != null)
                    active.Deinitialize();
                // The old back end is shut down before the new one starts; assigning null leaves
                // every forwarding call on its warning path.
                active = value;
                if (active != null)
                    active.Initialize();
            }
        }
    }

    public static bool IsConnected {
        get { return (active != null) ? active.IsConnected : false; }
    }

    public static bool IsUploading {
        get { return (active != null) ? active.IsUploading : false; }
    }

    public static bool IsDownloading {
        get { return (active != null) ? active.IsDownloading : false; }
    }

    public static bool IsSynchronizing {
        // True from the moment Synchronize accepts until the wrapper coroutine finishes, or
        // whenever the back end reports syncing on its own.
        get { return isSynchronizing || ((active != null) ? active.IsSynchronizing : false); }
    }

    public static bool IsSynchronized {
        get { return (active != null) ? active.IsSynchronized : false; }
    }

    public static long StorageSize {
        get { return (active != null) ? active.StorageSize : 0; }
    }

    public static long LocalSize {
        get { return (active != null) ? active.LocalSize : 0; }
    }

    public static bool DoesCellExist(string cellName) {
        if (active != null)
            return active.DoesCellExist(cellName);
        Debug.LogWarning("No storage is active!");
        return false;
    }

    public static byte[] GetCellData(string cellName) {
        if (active != null)
            return active.GetCellData(cellName);
        Debug.LogWarning("No storage is active!");
        return null;
    }

    public static bool TryGetCellData(string cellName, out byte[] cellData) {
        if (active != null)
            return active.TryGetCellData(cellName, out cellData);
        cellData = null;
        Debug.LogWarning("No storage is active!");
        return false;
    }


    public static string GetCellDataString(string cellName) {
        // Uses UTF-8 unless an encoding is passed.
        return GetCellDataString(cellName, Encoding.UTF8);
    }

    public static string GetCellDataString(string cellName, Encoding encoding) {
        if (active != null)
            return active.GetCellDataString(cellName, encoding);
        Debug.LogWarning("No storage is active!");
        return null;
    }

    public static bool TryGetCellDataString(string cellName, out string cellData) {
        return TryGetCellDataString(cellName, Encoding.UTF8, out cellData);
    }

    public static bool TryGetCellDataString(string cellName, Encoding encoding, out string cellData) {
        if (active != null)
            return active.TryGetCellDataString(cellName, encoding, out cellData);
        cellData = null;
        Debug.LogWarning("No storage is active!");
        return false;
    }


    public static bool Upload(string cellName, byte[] data) {
        if (active != null)
            return active.Upload(cellName, data);
        Debug.LogWarning("No storage is active!");
        return false;
    }

    public static bool Upload(string cellName, string data) {
        if (active != null)
            return active.Upload(cellName, data);
        Debug.LogWarning("No storage is active!");
        return false;
    }

    public static bool Upload(string cellName, string data, Encoding encoding) {
        if (active != null)
            return active.Upload(cellName, data, encoding);
        Debug.LogWarning("No storage is active!");
        return false;
    }

    public static bool Upload(string cellName, StringBuilder data) {
        // The builder's text goes through the string overload, so it uses whatever encoding that
        // overload picks.
        if (active != null)
            return active.Upload(cellName, data.ToString());
        Debug.LogWarning("No storage is active!");
        return false;
    }

    public static bool DeleteCell(string cellName) {
        if (active != null)
            return active.DeleteCell(cellName);
        Debug.LogWarning("No storage is active!");
        return false;
    }

    /// <summary>
    /// Returns true only when a new sync was started, and false if one is already running in either
    /// layer or no back end is set. The flag is set before the coroutine starts, so a call made
    /// during its first step sees it.
    /// </summary>
    public static bool Synchronize() {
        if (active != null) {
            if (!isSynchronizing && !active.IsSynchronizing) {
                isSynchronizing = true;
                StartCoroutine(SynchronizeStorage());
                return true;
            }
            return false;
        }
        Debug.LogWarning("No storage is active!");
        return false;
    }

    private static IEnumerator SynchronizeStorage() {
        // Waits for the back end's own coroutine to finish before clearing the flag, so
        // IsSynchronizing covers the whole run; it uses the back end that was active when the run
        // began.
        yield return StartCoroutine(active.Synchronize());
        isSynchronizing = false;
    }

    /// <summary>
    /// Unlike Synchronize, this does not drop the request: it keeps retrying every frame until a
    /// sync starts.
    /// </summary>
    public static void QueueSynchronize() {
        StartCoroutine(QueuedSynchronizeStorage());
    }

    private static IEnumerator QueuedSynchronizeStorage() {
        while (true) {
            // Wait for any current synchronization
            while (isSynchronizing)
                yield return null;

            // Start synchronization
            if (Synchronize())
                break;
            // Synchronize refused, either because another sync started first or because there is
            // no back end, so it tries again next frame; with no back end this repeats and logs a
            // warning every frame.
            yield return null;
        }
    }

    /// <summary>
    /// Storage is static and not a MonoBehaviour, so its coroutines are started through
    /// StorageHelper.RunCoroutine.
    /// </summary>
    private static Coroutine StartCoroutine(IEnumerator routine) {
        return StorageHelper.RunCoroutine(routine);
    }
}
