/*
 * Keeps a GUI object over a world target. The target's position plus objectOffset is projected
 * through the farm camera into viewport coordinates. It can then be kept inside the screen margins
 * and pulled toward fixed screen positions when off screen. Finally it is turned back into a world
 * point of the UI camera at a set depth. The target is either the active player character or an
 * ObjectTracker found by name in UpdateTracked. LateUpdate shows or hides the optional renderer,
 * object and GUIObject when the target's visibility changes. DestroyObject hides them and waits
 * for the GUIObject animation before destroying this object.
 */
using UnityEngine;

public class ObjectGUILocator : MonoBehaviour
{
    [System.Serializable]
    public class OutsideScreenFixed
    {
        /// <summary>
        /// When isFixed is set, that axis is blended toward viewportPos plus pixelOffset divided by
        /// the UI camera's orthographic view width or height.
        /// </summary>
        public bool isFixed;
        public float viewportPos;
        public float pixelOffset;
    }

    // How much to offset the following object from the tracked object
    public Vector3 objectOffset = Vector3.zero;

    // How much to offset from the final cached position
    public Vector3 guiOffset = Vector3.zero;

    // The depth at which we position the following object
    public float depth = 10f;

    /// <summary>
    /// The value "player" tracks the current active character, and any other non-empty value is
    /// looked up as an ObjectTracker name. UpdateTracked must run again after this changes.
    /// </summary>
    public string objectName;

    // Keep gui object on the screen at all times.
    public bool keepOnScreen = false;

    // What should be the margin from the sides of the screen when keeping the gui object on screen.
    public Vector2 keepInsideMargin = Vector3.zero;

    // Do we have the margin in pixels, or world dimensions.
    public bool marginInPixels = true;

    // If the gui is outside screen, do we fix it to a certain position on screen.
    public OutsideScreenFixed outsideScreenFixedX;
    public OutsideScreenFixed outsideScreenFixedY;

    // Max offset in the viewport range from the view border.
    public float maximumOutsideScreenDist = 0.1f;

    public Renderer disableRenderer;
    public GameObject disableObject;
    public GUIObject disableGUIObject;

    private ObjectTracker trackedObject;
    private Transform trackedTransform;
    private Camera guiCamera;
    private Camera mainCamera;

    /// <summary>
    /// Last visibility applied to the optional renderer, object and GUIObject, so their state is
    /// changed only on transitions.
    /// </summary>
    private bool wasVisible;


    void OnEnable()
    {
        UpdateTracked();

        // MoveWithTransform reads both cameras, so following a target needs the UI camera and the
        // farm manager to exist when this object is enabled.
        GUICamera cam = GUICamera.Find("UI");
        if (cam != null)
            guiCamera = cam.camera;

        if(GlobalFarmManagers.instance != null)
            mainCamera = GlobalFarmManagers.instance.farmCamera.camera;

        if (disableRenderer != null)
            disableRenderer.enabled = false;
        if (disableObject != null)
            disableObject.SetActive(false);
        if (disableGUIObject != null)
            disableGUIObject.Hide(false);
    }
    void OnDisable()
    {
        trackedObject = null;
        guiCamera = null;
        mainCamera = null;
    }

    public void DestroyObject()
    {
        trackedObject = null;
        trackedTransform = null;
        // With both targets cleared, this LateUpdate call takes its last branch and hides anything
        // still shown. The coroutine then waits for the GUIObject's animationTime before
        // destroying. An inactive object cannot run coroutines, so it is destroyed at once.
        LateUpdate();
        if (gameObject.activeInHierarchy)
            StartCoroutine("WaitTime");
        else
            Destroy(gameObject);
    }

    private System.Collections.IEnumerator WaitTime()
    {
        yield return new WaitForSeconds(disableGUIObject != null ? disableGUIObject.animationTime : 0f);
        guiCamera = null;
        mainCamera = null;
        Destroy(gameObject);
    }

    void LateUpdate()
    {
        if (trackedObject != null)
        {
            if (trackedObject.isVisible)
            {
                if (!wasVisible)
                {
                    wasVisible = true;
                    if (disableRenderer != null)
                        disableRenderer.enabled = true;
                    if (disableObject != null)
                        disableObject.SetActive(true);
                    if (disableGUIObject != null)
                        disableGUIObject.Show(true, true);
                }

                MoveWithTransform(trackedObject.transform);
            } else
            {
                if (wasVisible)
                {
                    wasVisible = false;
                    if (disableRenderer != null)
                        disableRenderer.enabled = false;
                    if (disableObject != null)
                        disableObject.SetActive(false);
                    if (disableGUIObject != null)
                        disableGUIObject.Hide(true);
                }
                // After hiding, the object keeps following the target while the GUIObject is still
                // active in the hierarchy, so it stays in place until it is deactivated.
                if (disableGUIObject != null && disableGUIObject.gameObject.activeInHierarchy)
                {
                    MoveWithTransform(trackedObject.transform);
                }
            }
        } else if(trackedTransform != null)
        {
            if (!wasVisible)
            {
                wasVisible = true;
                if (disableRenderer != null)
                    disableRenderer.enabled = true;
                if (disableObject != null)
                    disableObject.SetActive(true);
                if (disableGUIObject != null)
                    disableGUIObject.Show(true, true);
            }

            // A transform target such as the player has no visibility flag and is always treated
            // as visible.
            MoveWithTransform(trackedTransform);
        } else if(wasVisible)
        {
            wasVisible = false;
            if (disableRenderer != null)
                disableRenderer.enabled = false;
            if (disableObject != null)
                disableObject.SetActive(false);
            if (disableGUIObject != null)
                disableGUIObject.Hide(true);
        }
    }

    public void UpdateTracked()
    {
        // Both targets are cleared first, so a failed lookup leaves nothing tracked.
        trackedObject = null;
        trackedTransform = null;

        if (!string.IsNullOrEmpty(objectName))
        {
            if (objectName == "player")
            {
                PlayerManager.SpawnedCharacterInfo character =
                    GlobalFarmManagers.instance.playerManager.GetCurrentActiveCharacter();
                if (character != null)
                {
                    trackedTransform = character.characterObject.transform;
                }
                else
                {
                    Debug.LogWarning("Unable to find the current active player!", this);
                }
            } else
            {
                trackedObject = ObjectTracker.Find(objectName);
                if (trackedObject == null)
                {
                    Debug.LogWarning("Unable to find ObjectTracker with name: " + objectName, this);
                }
            }
        }
    }

    void MoveWithTransform(Transform followTransform)
    {
        // Get position on main camera view
        Vector3 followViewportPos = mainCamera.WorldToViewportPoint(
            followTransform.position + objectOffset);

        Vector3 offset = guiOffset;

        // Keep the GUI on screen?
        if (keepOnScreen)
        {
            float guiHeight = guiCamera.orthographicSize * 2f;
            float guiWidth = guiHeight * guiCamera.aspect;

            Vector2 margin = keepInsideMargin;
            if (marginInPixels)
            {
                // Turns the margin into viewport fractions using the UI camera's orthographic view
                // size. Example: orthographicSize 5 gives a height of 10, so a margin.y of 1
                // becomes 0.1.
                margin = new Vector2(margin.x / guiWidth, margin.y / guiHeight);
            }

            // Adds up how far past each clamped edge the point was, plus its distance behind the
            // camera, since a negative viewport z means the point is behind it.
            float outsideScreenDist = 0f;
            bool isOutsideScreen = false;
            if (followViewportPos.x < margin.x)
            {
                isOutsideScreen = true;
                outsideScreenDist += margin.x - followViewportPos.x;
                followViewportPos.x = margin.x;
            }
            else if (followViewportPos.x > (1f - margin.x))
            {
                isOutsideScreen = true;
                outsideScreenDist += followViewportPos.x - (1f - margin.x);
                followViewportPos.x = 1f - margin.x;
            }

            if (followViewportPos.y < margin.y)
            {
                isOutsideScreen = true;
                outsideScreenDist += margin.y - followViewportPos.y;
                followViewportPos.y = margin.y;
            }
            else if (followViewportPos.y > (1f - margin.y))
            {
                isOutsideScreen = true;
                outsideScreenDist += followViewportPos.y - (1f - margin.y);
                followViewportPos.y = 1f - margin.y;
            }

            if (followViewportPos.z < 0)
            {
                isOutsideScreen = true;
                outsideScreenDist += -followViewportPos.z;
            }

            // Calculate
            if (isOutsideScreen)
            {
                if (outsideScreenFixedX.isFixed || outsideScreenFixedY.isFixed)
                {
                    // t rises from 0 to 1 as that distance reaches maximumOutsideScreenDist.
                    // Example: x of -0.05 with no margin gives a distance of 0.05, and with the
                    // default of 0.1 t is 0.5. So x moves halfway from 0 to the fixed position and
                    // guiOffset shrinks by half.
                    float t = Mathf.Clamp01(outsideScreenDist / maximumOutsideScreenDist);

                    if (outsideScreenFixedX.isFixed)
                    {
                        float fixedX = outsideScreenFixedX.viewportPos;
                        fixedX += outsideScreenFixedX.pixelOffset / guiWidth;

                        followViewportPos.x = Mathf.Lerp(followViewportPos.x, fixedX, t);
                    }
                    if (outsideScreenFixedY.isFixed)
                    {
                        float fixedY = outsideScreenFixedY.viewportPos;
                        fixedY += outsideScreenFixedY.pixelOffset / guiHeight;

                        followViewportPos.y = Mathf.Lerp(followViewportPos.y, fixedY, t);
                    }
                    // Lerp the gui offset to zero based on outisde screen distance for cached position
                    offset = Vector3.Lerp(offset, Vector3.zero, t);
                }
            }
        }

        // Convert to gui world position
        Vector3 guiPos = guiCamera.ViewportToWorldPoint(followViewportPos);
        // The viewport z is replaced so the object sits depth units from the UI camera's z. The
        // offset is added after this step, in UI world units.
        guiPos.z = guiCamera.transform.position.z + depth;

        transform.position = guiPos + offset;
    }
}
