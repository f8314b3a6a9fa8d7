/*
 * Keeps a static list of GUICamera components so that one can be found by cameraName and the
 * Camera below each can be switched on or off together. Components join the list in Awake and
 * leave it in OnDestroy. Find and SetState also register every GUICamera that FindObjectsOfType
 * returns, which covers components whose Awake has not run yet. The Camera is looked up lazily
 * among the children, inactive ones included, and then cached.
 */
using System.Collections.Generic;
using UnityEngine;

public class GUICamera : MonoBehaviour
{
    static List<GUICamera> registered = new List<GUICamera>();

    [Tooltip("The name the GUI camera is found by.")]
    public string cameraName = "UI";

    private Camera guiCamera;

    public Camera camera
    {
        get
        {
            if (guiCamera == null)
                guiCamera = GetComponentInChildren<Camera>(true);

            return guiCamera;
        }
    }

    void Awake()
    {
        Register(this);
    }

    void OnDestroy()
    {
        registered.Remove(this);
    }

    public static GUICamera Find(string name)
    {
        var found = FindRegistered(name);
        if (found != null)
            return found;

        // the camera may not have woken up yet
        foreach (GUICamera guiCam in FindObjectsOfType<GUICamera>())
            Register(guiCam);

        return FindRegistered(name);
    }

    public static void SetState(bool enabled)
    {
        foreach (GUICamera guiCam in FindObjectsOfType<GUICamera>())
            Register(guiCam);

        for (int i = 0; i < registered.Count; i++)
        {
            if (registered[i] != null && registered[i].camera != null)
                registered[i].camera.enabled = enabled;
        }
    }

    static void Register(GUICamera guiCam)
    {
        // Drops entries that Unity reports as destroyed (they compare equal to null), then adds
        // the component at most once.
        registered.RemoveAll(cam => cam == null);

        if (!registered.Contains(guiCam))
            registered.Add(guiCam);
    }

    static GUICamera FindRegistered(string name)
    {
        for (int i = 0; i < registered.Count; i++)
        {
            if (registered[i] != null && registered[i].cameraName == name)
                return registered[i];
        }

        return null;
    }
}
