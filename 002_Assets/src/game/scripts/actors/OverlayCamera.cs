/*
 * Tracks a single OverlayCamera in a static slot so its child Camera can be reached and switched
 * on or off. Awake claims the slot only if it is empty, and OnDestroy frees it only for its owner.
 * While the slot is empty, Instance falls back to FindObjectOfType to catch a component that is
 * not yet awake. Enable and Disable do nothing when no overlay is found.
 */
using UnityEngine;

public class OverlayCamera : MonoBehaviour
{
    static OverlayCamera instance;

    private Camera overlayCamera;

    public static Camera camera
    {
        get
        {
            var overlay = Instance;
            if (overlay == null)
                return null;

            if (overlay.overlayCamera == null)
                overlay.overlayCamera = overlay.GetComponentInChildren<Camera>(true);

            return overlay.overlayCamera;
        }
    }

    static OverlayCamera Instance
    {
        get
        {
            // the camera may not have woken up yet
            if (instance == null)
                instance = FindObjectOfType<OverlayCamera>();

            return instance;
        }
    }

    void Awake()
    {
        if (instance == null)
            instance = this;
    }

    void OnDestroy()
    {
        if (instance == this)
            instance = null;
    }

    public static void Enable()
    {
        SetEnabled(true);
    }

    public static void Disable()
    {
        SetEnabled(false);
    }

    static void SetEnabled(bool enabled)
    {
        var cam = camera;
        if (cam != null)
            cam.enabled = enabled;
    }
}
