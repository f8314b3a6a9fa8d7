/*
 * Lets touch input drag an actor. StartDrag saves the pose to return to and pauses path following,
 * UpdateDrag feeds the latest screen position, and StopDrag either drops the actor in place or
 * starts a timed glide back. Update then moves the actor each frame, following the touch while
 * held and interpolating back to the saved pose while resetting. An attached FarmPlayer's
 * isDragged flag is kept in step throughout.
 */
using UnityEngine;

public class DraggableActor : MonoBehaviour
{
    public bool dragAlongScreenAxis = true;
    public bool dragYAllowed = true;
    public Vector3 dragAxis = Vector3.zero;
    public string dragAnimParamName = string.Empty;
    public bool keepAboveGround = true;
    public LayerMask groundLayer = ~0;
    public float aboveGroundHeight = 1.0f;
    public float interpolationTime = 0.5f;
    /// <summary>
    /// The return takes the distance divided by this value, in seconds.
    /// </summary>
    public float resetDistPerSec = 5.0f;

    public bool IsDragged { get { return isDragged; } }

    public bool IsResetting { get { return isResetting; } }

    private bool isDragged = false;
    private Vector3 dragScreenPos = Vector3.zero;
    private float dragHeightVelocity = 0;

    private bool isResetting = false;

    private float resetTimer = 0.0f;
    /// <summary>
    /// The pose saved at the first StartDrag of a drag-and-return cycle; a grab during a return
    /// keeps it.
    /// </summary>
    private Vector3 resetPos = Vector3.zero;
    private Quaternion resetRot = Quaternion.identity;
    private Vector3 resetStartPos = Vector3.zero;
    private Quaternion resetStartRot = Quaternion.identity;
    private float resetTime = 0.0f;

    private TrackFollower trackFollower;
    /// <summary>
    /// Lets the return re-enable the TrackFollower only if it was on before the drag.
    /// </summary>
    private bool trackFollowerWasEnabled = false;

    private bool wasRunning = false;

    private FarmPlayer player;
    private PlayerAnimationControl playerAnim;
    private Animator animator;

    private void Start()
    {
        player = GetComponent<FarmPlayer>();
        if (player != null)
        {
            playerAnim = player.animationController;
        }
    }

    private void Update()
    {
        if (isDragged)
        {
            Camera cam = Camera.main;

            if (dragAlongScreenAxis)
            {
                // In screen-axis mode the axis follows the camera's right vector, so the actor
                // moves sideways on screen.
                dragAxis = cam.transform.right;
            }

            Ray dragRay = cam.ScreenPointToRay(dragScreenPos);

            Vector2 intersection = Vector2.zero;
            // The pick ray is intersected with a 100-unit segment along dragAxis centred on the
            // actor, and the result's two components become world x and z. With no intersection
            // the position stays put that frame, though the turn toward the camera still runs.
            if (MathUtils.LineIntersection(dragRay.origin, dragRay.origin + dragRay.direction * 1000.0f, transform.position - dragAxis * 50.0f, transform.position + dragAxis * 50.0f, out intersection))
            {
                float newHeight = transform.position.y;
                if (dragYAllowed)
                {
                    // Height comes from the pick ray at the actor's distance from the camera, so
                    // moving the touch up or down lifts or lowers the actor.
                    float dist = (transform.position - cam.transform.position).magnitude;
                    newHeight = dragRay.origin.y + dragRay.direction.y * dist;
                    if(keepAboveGround)
                    {
                        // The probe starts twice aboveGroundHeight above the new height and runs
                        // four times that distance down; with a height of 1 it covers 2 above to 2
                        // below. Ground found above the new height lifts the actor onto it.
                        Vector3 posRayStart = new Vector3(intersection.x, newHeight + aboveGroundHeight * 2.0f, intersection.y);
                        RaycastHit hit;
                        if (Physics.Raycast(posRayStart, Vector3.down, out hit, aboveGroundHeight * 4.0f, groundLayer))
                        {
                            if (hit.point.y > newHeight)
                            {
                                newHeight = hit.point.y;
                            }
                        }
                    }
                }
                else
                {
                    if(keepAboveGround)
                    {
                        // Without free height the actor hovers aboveGroundHeight over the ground
                        // below. The height change is smoothed over interpolationTime.
                        Vector3 posRayStart = new Vector3(intersection.x, newHeight + aboveGroundHeight * 2.0f, intersection.y);
                        RaycastHit hit;
                        if (Physics.Raycast(posRayStart, Vector3.down, out hit, aboveGroundHeight * 4.0f, groundLayer))
                        {
                            newHeight = hit.point.y + aboveGroundHeight;
                        }
                    }
                    newHeight = Mathf.SmoothDamp(transform.position.y, newHeight, ref dragHeightVelocity, interpolationTime);
                }
                transform.position = new Vector3(intersection.x, newHeight, intersection.y);
            }
            
            Vector3 tgtDir = cam.transform.position - transform.position;
            transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.LookRotation(tgtDir), 120.0f * Time.deltaTime);
        }
        else if (isResetting)
        {
            resetTimer += Time.deltaTime;
            // The return lasts resetTime seconds: a drop 10 units from the saved spot with
            // resetDistPerSec 5 takes 2 s. Dropping on the saved spot gives 0 s and snaps back on
            // the next frame.
            isResetting = (resetTimer < resetTime);

            if (isResetting)
            {
                float t = (resetTimer / resetTime);
                transform.position = Vector3.Lerp(resetStartPos, resetPos, t);
                transform.rotation = Quaternion.Lerp(resetStartRot, resetRot, t);
            }
            else
            {
                // The last frame sets the exact saved pose, restores path following and the run or
                // walk animation, and clears the player's drag flag.
                transform.position = resetPos;
                transform.rotation = resetRot;

                if (trackFollower != null && trackFollowerWasEnabled)
                {
                    trackFollowerWasEnabled = false;
                    trackFollower.enabled = true;
                    if (playerAnim != null)
                    {
                        if (wasRunning)
                        {
                            playerAnim.Run();
                        }
                        else
                        {
                            playerAnim.Walk();
                        }
                    }
                }
                if(player != null)
                {
                    player.isDragged = false;
                }
            }
        }
    }

    public bool StartDrag(Vector3 touchPos)
    {
        if (!isDragged)
        {
            // Grabbing during a return stops it but keeps the saved pose and track state from the
            // first grab.
            if (isResetting)
            {
                isResetting = false;
            }
            else
            {
                resetPos = transform.position;
                resetRot = transform.rotation;

                if (trackFollower == null)
                {
                    trackFollower = GetComponent<TrackFollower>();
                }
                if (trackFollower != null)
                {
                    trackFollowerWasEnabled = trackFollower.enabled;
                    trackFollower.enabled = false;
                }
            }

            if(player != null)
            {
                player.isDragged = true;
            }

            isDragged = true;
            dragScreenPos = touchPos;

            // PlayerAnimationControl is searched for only while neither animation path is cached;
            // once a plain Animator is found, this lookup stops running.
            if (playerAnim == null && animator == null)
            {
                playerAnim = GetComponentInChildren<PlayerAnimationControl>();
            }
            if (playerAnim != null)
            {
                wasRunning = playerAnim.running;
                playerAnim.Fly();
            }
            else if (!string.IsNullOrEmpty(dragAnimParamName))
            {
                if (animator == null)
                {
                    animator = GetComponentInChildren<Animator>();
                }
                if (animator != null)
                {
                    animator.SetBool(dragAnimParamName, true);
                }
                else
                {
                    Debug.LogWarning("Unable to find animator on actor!", this);
                }
            }
            return true;
        }
        return false;
    }

    public void UpdateDrag(Vector3 touchPos)
    {
        if (isDragged)
        {
            dragScreenPos = touchPos;
        }
    }

    public void StopDrag(bool reset = true)
    {
        if (isDragged)
        {
            // With reset, the player's flag stays set until the return finishes in Update. Without
            // reset, it is cleared now and the actor stays where it was dropped.
            if(player != null && !reset)
            {
                player.isDragged = false;
            }
            isDragged = false;
            isResetting = reset;

            resetTimer = 0.0f;
            resetStartPos = transform.position;
            resetStartRot = transform.rotation;
            resetTime = (resetStartPos - resetPos).magnitude / resetDistPerSec;

            if (playerAnim != null)
            {
                playerAnim.StopFlying();
            }
            else if (animator != null && !string.IsNullOrEmpty(dragAnimParamName))
            {
                animator.SetBool(dragAnimParamName, false);
            }
        }
    }
}
