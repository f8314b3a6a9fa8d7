using UnityEngine;

/// <summary>
/// Story actions for enabling player dragging command to an actor and move it again to the drag destination when done.
/// </summary>
public class ActorDragStoryAction : StoryAction
{
    #region Variables

    /// <summary>
    /// If the actor is player, if other actor it's not player.
    /// </summary>
    public bool actorIsPlayer;

    /// <summary>
    /// The dragged actor's GameObject.
    /// </summary>
    public GameObject actor;

    /// <summary>
    /// Drag destination Transform component.
    /// </summary>
    public Transform dragDestination;

    /// <summary>
    /// If we're to snap the drag destination position to the ground.
    /// </summary>
    public bool snapDestToGround = true;

    /// <summary>
    /// The mask of ground layers for the snap action.
    /// </summary>
    public LayerMask groundLayers = -1; // default to all, typically should be set to only ground

    /// <summary>
    /// The distance to snap to the ground for the destination.
    /// </summary>
    public float snapDistance = 6.0f;

    /// <summary>
    /// Drag acceptance range. How far in either direction drag should be done to be considered complete.
    /// </summary>
    public float dragAcceptRange = 5.0f;

    /// <summary>
    /// If we're to automatically complete the action once drag is done and actor is in the acceptance range.
    /// </summary>
    public bool autoCompleteInRange = true;

    /// <summary>
    /// The drag interpolation time.
    /// </summary>
    public float dragInterpolateTime = 0.5f;

    /// <summary>
    /// The snapping interpolation time.
    /// </summary>
    public float snapInterpolateTime = 0.5f;

    /// <summary>
    /// How fast the actor should return after drag.
    /// </summary>
    public float resetDistPerSec = 5.0f;

    /// <summary>
    /// If disable dragging while in air
    /// </summary>
    public bool keepAboveGround = true;

    /// <summary>
    /// Minimum height that can be dragged
    /// </summary>
    public float aboveGroundHeight = 1f;

    /// <summary>
    /// If only the currently dwisplayed drag plane offset of the drag destination position is used for dragging or if we use both z and x
    ///  axis plane movement. (2D sidescroller game or 3D game).
    /// </summary>
    public bool dragAlongScreenAxis = true;

    /// <summary>
    /// If dragging an actor on the Y axis is allowed or not.
    /// </summary>
    public bool dragYAllowed = true;

    /// <summary>
    /// Drag axis multiplier, use to disabled drag on certain axis by setting that axis to 0.
    /// </summary>
    public Vector3 dragAxis = Vector3.zero;

    /// <summary>
    /// Drag animation parameter name. The animation should be triggered once the actor gets dragged alongside of the axis
    ///  and depending on the dragged axis direction.
    /// </summary>
    public string dragAnimParamName = string.Empty;

    /// <summary>
    /// Tracks if this action is completed.
    /// </summary>
    private bool isDone;

    /// <summary>
    /// The draggable actor component.
    /// </summary>
    private DraggableActor draggable;

    /// <summary>
    /// The start position of the actor.
    /// </summary>
    private Vector3 startPosition = Vector3.zero;

    /// <summary>
    /// The start rotation of the actor.
    /// </summary>
    private Quaternion startRotation = Quaternion.identity;

    /// <summary>
    /// Tracks if we're attempting to move to the final destination.
    /// </summary>
    private bool isMovingToDestination;

    /// <summary>
    /// A timer.
    /// </summary>
    private float timer;

    /// <summary>
    /// The original position of the drag destination.
    /// </summary>
    private Vector3 dragDestDefPos = Vector3.zero;

    #endregion

    /// <summary>
    /// Initializes story action, currently called when the parent state gets initialized.
    /// </summary>
    /// <param name="repeated">If this action is a repeated one or not.</param>
    public override void InitializeAction(bool repeated)
    {
        // start the action
        isDone = false;
        isMovingToDestination = false;
        // All phase state is cleared so a repeated state starts from waiting for the drag.
        timer = 0.0f;

        // get the actor info
        if (actorIsPlayer)
        {
            PlayerManager.SpawnedCharacterInfo character = GlobalFarmManagers.instance.playerManager.GetCurrentActiveCharacter();
            // The player must have an active character at initialization. It replaces any actor
            // assigned in the inspector.
            actor = character.characterObject;
        }

        // evaluate that we have actor and destination to drag
        if (actor == null)
        {
            Debug.LogError("ActorDragStoryAction doesn't have an actor to drag.", this);
        }

        if (dragDestination == null)
        {
            Debug.LogError("ActorDragStoryAction doesn't have a destination to drag to.", this);
        }
        else if (snapDestToGround)
        {
            // store default position
            dragDestDefPos = dragDestination.position;

            // adjust the end position until it's on the ground
            Vector3 start = dragDestination.position + new Vector3(0, snapDistance * 0.5f, 0);
            RaycastHit hit;
            // The ray starts half of snapDistance above the destination and travels the full
            // snapDistance. With 6, that covers from 3 above to 3 below. On a miss the destination
            // is left as it is.
            if (Physics.Raycast(start, Vector3.down, out hit, snapDistance, groundLayers))
            {
                Vector3 nw = dragDestination.position;
                nw.y = hit.point.y;
                // Only the y value changes. The scene transform is moved here and restored from
                // dragDestDefPos in DeinitializeAction.
                dragDestination.position = nw;
            }
        }

        // get the actor's Drag component
        if (actor != null && (draggable == null || draggable.gameObject != actor))
        {
            // The component is fetched again only when none is cached or the actor changed, for
            // example when the player character was swapped. It is looked up on the actor itself,
            // not on its children.
            draggable = actor.GetComponent<DraggableActor>();

            // ensure the draggable actor are actually not enabled at the beginning
            if (draggable != null && draggable.enabled)
            {
                // Dragging stays off until ExecuteAction enables it, so the actor cannot be
                // dragged before the action runs.
                draggable.enabled = false;
                Debug.LogWarning("ActorDragStoryAction found enabled DraggableActor component, disabling it.", this);
            }
        }
    }

    /// <summary>
    /// Called when this action should be executed.
    /// </summary>
    public override void ExecuteAction()
    {
        // start the action
        isDone = false;
        isMovingToDestination = false;
        timer = 0.0f;

        // get the actor's Drag component or create a new one
        if (draggable == null)
        {
            draggable = actor.GetComponent<DraggableActor>();
        }

        if (draggable == null)
        {
            Debug.Log("Debugabble actor does not exist, creating a new one!");
            // The added component is only disabled on deinitialization, never removed, so later
            // runs reuse it.
            draggable = actor.AddComponent<DraggableActor>();
        }
        else if (!draggable.enabled)
        {
            draggable.enabled = true;
        }

        // initialize Drag component
        draggable.groundLayer = groundLayers;
        // Settings are pushed on every execute, so each run uses the current inspector values.
        draggable.interpolationTime = dragInterpolateTime;
        draggable.keepAboveGround = keepAboveGround;
        draggable.aboveGroundHeight = aboveGroundHeight;
        draggable.dragAlongScreenAxis = dragAlongScreenAxis;
        draggable.dragYAllowed = dragYAllowed;
        draggable.dragAxis = dragAxis;
        draggable.resetDistPerSec = resetDistPerSec;
        draggable.dragAnimParamName = dragAnimParamName;
    }

    /// <summary>
    /// Called every frame if this action is still active.
    /// </summary>
    protected void LateUpdate()
    {
        if (ActionActive)
        {
            // Phase one waits until the actor is in range. With autoCompleteInRange off, the user
            // must also let go before completion.
            if (!isDone && !isMovingToDestination)
            {
                // update drag until actor is close enough to the destination
                if ((autoCompleteInRange || !draggable.IsDragged) && IsActorInRange())
                {
                    // stop dragging
                    draggable.StopDrag(false);
                    // Disabled together with StopDrag, so the actor cannot be grabbed again while
                    // it snaps.
                    draggable.enabled = false;

                    // start snapping
                    isMovingToDestination = true;
                    // The snap starts from wherever the drag left the actor.
                    startPosition = actor.transform.position;
                    startRotation = actor.transform.rotation;
                }
            }
            else if (isMovingToDestination)
            {
                // update timer
                timer += Time.deltaTime;

                // check if done
                isDone = timer >= snapInterpolateTime;

                // interpolate position
                if (!isDone)
                {
                    // t stays below 1 here. For example, timer 0.25 with snapInterpolateTime 0.5
                    // gives the halfway point. The destination is read each frame, so a moving
                    // destination is followed.
                    float t = timer / snapInterpolateTime;
                    actor.transform.position = Vector3.Lerp(startPosition, dragDestination.position, t);
                    actor.transform.rotation = Quaternion.Lerp(startRotation, dragDestination.rotation, t);
                }
                else
                {
                    isMovingToDestination = false;
                    // The last frame sets the exact pose, because the lerp above never reaches t =
                    // 1.
                    actor.transform.position = dragDestination.position;
                    actor.transform.rotation = dragDestination.rotation;
                }
            }
        }
    }

    /// <summary>
    /// Evaluates if the actor is in range of the destination target.
    /// </summary>
    /// <returns>If the actor is in range of the destination target.</returns>
    private bool IsActorInRange()
    {
        // while this is somewhat approximate, it can be done directly in the camera's local space
        Vector3 actorPos = Camera.main.transform.InverseTransformPoint(actor.transform.position);
        // Only the camera-space x difference is compared, and depth and height are ignored. With
        // dragAcceptRange 5, an actor 3 units to the side on screen counts as in range however far
        // behind it is. Camera.main must exist.
        Vector3 destPos = Camera.main.transform.InverseTransformPoint(dragDestination.position);
        float horizDelta = Mathf.Abs(actorPos.x - destPos.x);
        return horizDelta <= dragAcceptRange;
    }

    /// <summary>
    /// Evaluates if this story action is done with it's task.
    /// </summary>
    /// <returns>True if this story action is done, false otherwise.</returns>
    public override bool IsActionDone()
    {
        return isDone;
    }

    /// <summary>
    /// Called when this story action should be reset and deinitialized to initial state.
    /// </summary>
    public override void DeinitializeAction(bool reset = false)
    {
        isDone = false;

        // stop dragging
        if (draggable != null && draggable.enabled)
        {
            // Stops with the same argument as the completion path in LateUpdate.
            draggable.StopDrag(false);
            draggable.enabled = false;
        }

        // restore destination point
        if (snapDestToGround && dragDestination != null)
        {
            // dragDestDefPos is only stored when snapping is on, so it is only restored under the
            // same condition.
            dragDestination.position = dragDestDefPos;
        }

        base.DeinitializeAction(reset);
    }
}
