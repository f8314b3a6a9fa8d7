using UnityEngine;

/// <summary>
/// Story action for jumping one game object to another game object.
/// </summary>
public class ActorJumpStoryAction : StoryAction
{
    #region Variables

    /// <summary>
    /// The type of interpolation the jump will have.
    /// </summary>
    public enum InterpolationTypes
    {
        Linear,
        Spline
    }

    /// <summary>
    /// The jump animations available for jump.
    /// </summary>
    public enum JumpCurves
    {
        LateHigh,
        EarlyHigh,
        SmoothCurve
    }

    /// <summary>
    /// The type of interpolation the jump will have.
    /// </summary>
    [Tooltip("The interpolation type of the jump.")]
    public InterpolationTypes interpolationType = InterpolationTypes.Spline;

    /// <summary>
    /// The time to jump.
    /// </summary>
    [Tooltip("The time to jump.")]
    public float jumpTime = 1.0f;

    /// <summary>
    /// The height to jump.
    /// </summary>
    [Tooltip("The height to jump.")]
    public float jumpHeight = 5.0f;

    /// <summary>
    /// The player emote to perform during the jump.
    /// </summary>
    [Tooltip("The player emote to perform during the jump.")]
    public EmoteIDs playerEmote = EmoteIDs.Undefined;

    /// <summary>
    /// The animation speed to use during the jump.
    /// </summary>
    [Tooltip("The animation speed to use during the jump.")]
    public float animSpeed = 1.0f;

    /// <summary>
    /// If the player is to jump.
    /// </summary>
    [Tooltip("If the player is to jump.")]
    public bool actorIsPlayer;

    /// <summary>
    /// The transform of the actor to jump.
    /// </summary>
    [Tooltip("The transform of the actor to jump.")]
    public Transform actor;

    /// <summary>
    /// If we are to jump to the player.
    /// </summary>
    [Tooltip("If we are to jump to the player.")]
    public bool jumpToIsPlayer;

    /// <summary>
    /// The transform to jump to.
    /// </summary>
    [Tooltip("The transform to jump to.")]
    public Transform jumpTo;

    /// <summary>
    /// The name of the child to jump to.
    /// </summary>
    [Tooltip("The name of the child to jump to.")]
    public string jumpToChildName = string.Empty;

    /// <summary>
    /// The offset of the target position.
    /// </summary>
    [Tooltip("The offset of the target position.")]
    public Vector3 targetOffset = Vector3.zero;

    /// <summary>
    /// The curve shape of the jump.
    /// </summary>
    [Tooltip("If we are to attach the player.")]
    public JumpCurves jumpCurve;

    /// <summary>
    /// The animation trigger name for the jump.
    /// </summary>
    [Tooltip("The animation trigger name for the jump.")]
    public string animTriggerName;

    /// <summary>
    /// The animation bool parameter name for the jump.
    /// </summary>
    [Tooltip("The animation bool parameter name for the jump.")]
    public string animBoolParamName;

    /// <summary>
    /// If the actor is to be snapped to the ground at the start of the jump.
    /// </summary>
    [Tooltip("If the actor is to be snapped to the ground at the start of the jump.")]
    public bool snapToGroundStart = true;

    /// <summary>
    /// If the actor is to snap to the ground in the end of the jump.
    /// </summary>
    [Tooltip("If the actor is to snap to the ground in the end of the jump.")]
    public bool snapToGround;

    /// <summary>
    /// The distance of the snapping.
    /// </summary>
    [Tooltip("The distance of the snapping.")]
    public float snappingDistance = 3.0f;

    /// <summary>
    /// The snapping mask.
    /// </summary>
    [Tooltip("The snapping mask.")]
    public LayerMask snappingMask = -1;

    /// <summary>
    /// Tracks if we are jumping.
    /// </summary>
    private bool hasJumped;

    /// <summary>
    /// The start position of the animation.
    /// </summary>
    private Vector3 startPosition = Vector3.zero;

    /// <summary>
    /// The start rotation of the animation.
    /// </summary>
    private Quaternion startRotation = Quaternion.identity;

    /// <summary>
    /// The jump child transform.
    /// </summary>
    private Transform jumpToChild;

    /// <summary>
    /// The interpolation timer that tracks how much of the jump has been done.
    /// </summary>
    private float interpolationTimer;

    /// <summary>
    /// The spline used for jump animation.
    /// </summary>
    private Spline spline;

    /// <summary>
    /// The spline points used for the spline based jump animation.
    /// </summary>
    private Vector3[] splinePoints;

    /// <summary>
    /// The animator used for jump animation.
    /// </summary>
    private Animator animator;

    #endregion

    /// <summary>
    /// Gets the color used in the story scheme.
    /// </summary>
    public override Color SchemeColor
    {
        get { return new Color(0.11f, 1f, 0.73f); }
    }

    /// <summary>
    /// Initializes story action, currently called when the parent state gets initialized.
    /// </summary>
    /// <param name="repeated">If this action is a repeated one or not.</param>
    public override void InitializeAction(bool repeated)
    {
        // resolve the player for transforms
        if (actorIsPlayer)
        {
            PlayerManager.SpawnedCharacterInfo character = GlobalFarmManagers.instance.playerManager.GetCurrentActiveCharacter();
            // The player must have an active character at initialization. It replaces any actor
            // assigned in the inspector.
            actor = character.characterObject.transform;
        }

        if (jumpToIsPlayer)
        {
            PlayerManager.SpawnedCharacterInfo character = GlobalFarmManagers.instance.playerManager.GetCurrentActiveCharacter();
            // Jumping to the player overrides any jumpTo assigned in the inspector.
            jumpTo = character.characterObject.transform;
        }

        // verify we have transform setup
        if (actor == null)
        {
            Debug.LogWarning("ActorJumpStoryAction doesn't have an actor to jump with.", this);
        }

        if (jumpTo != null)
        {
            // get the transform we are to jump to
            if (!string.IsNullOrEmpty(jumpToChildName))
            {
                // A child that is not spawned yet is looked up again in ExecuteAction.
                jumpToChild = jumpTo.Search(jumpToChildName);
            }
        }
        else
        {
            Debug.LogWarning("ActorJumpStoryAction doesn't have a transform to jump to.", this);
        }

        // reset timer
        interpolationTimer = 0.0f;
    }

    /// <summary>
    /// Called when this action should be executed.
    /// </summary>
    public override void ExecuteAction()
    {
        // get animator if needed
        if (actor != null)
        {
            if (!string.IsNullOrEmpty(animTriggerName) || !string.IsNullOrEmpty(animBoolParamName))
            {
                // Passing true also finds an animator on inactive children.
                animator = actor.GetComponentInChildren<Animator>(true);
                if (animator == null)
                {
                    Debug.LogError("ActorJumpStoryAction actor needs Animator component to perform animation.", this);
                }
            }
        }

        // verify jumping to child
        if (jumpTo != null)
        {
            if (jumpToChild == null && !string.IsNullOrEmpty(jumpToChildName))
            {
                jumpToChild = jumpTo.Search(jumpToChildName);
                if (jumpToChild == null)
                {
                    Debug.LogWarning("ActorJumpStoryAction could not find child with name: " + jumpToChildName, this);
                }
            }
        }

        // check valid start
        if (actor != null && jumpTo != null)
        {
            // ensure we disable the actor's track follow since it's typically updated on late update
            TrackFollower follower = actor.GetComponent<TrackFollower>();
            if (follower != null && follower.enabled)
            {
                Debug.Log("Actor had track follower enabled when executing jump action.", this);
                // The follower is not re-enabled when the jump ends.
                follower.enabled = false;
            }

            // get start pos and rot
            startPosition = actor.position;
            startRotation = actor.rotation;

            // Snapping the start needs both flags, so snapToGroundStart alone has no effect.
            if (snapToGround && snapToGroundStart)
            {
                startPosition = GetGroundPosition(startPosition);
            }

            // create spline if we're to lerp between them
            if (interpolationType == InterpolationTypes.Spline)
            {
                // Only the start point is set here. Points 1 to 3 are filled each frame in Update
                // before the spline is sampled.
                splinePoints = new Vector3[4];
                splinePoints[0] = startPosition;
                spline = new Spline(splinePoints, false);
            }

            // restore jump settings
            hasJumped = false;
            interpolationTimer = 0.0f;

            // start jump body animation params if needed
            if (animator != null && !string.IsNullOrEmpty(animBoolParamName))
            {
                animator.SetBool(animBoolParamName, true);
            }
        }
        else
        {
            // With no actor or no target, the jump counts as done at once, so the story does not
            // wait on it.
            hasJumped = true;
        }

        // start player emote
        if (actor != null && playerEmote != EmoteIDs.Undefined)
        {
            PlayerAnimationControl control = actor.GetComponentInChildren<PlayerAnimationControl>(true);
            if (control != null)
            {
                // If the control has no animator, it receives the jump animator. That may be null
                // when no animation parameter names are set.
                if (control.animator == null)
                {
                    // set the player emote animator
                    control.animator = animator;
                }
                else
                {
                    // set the jump animator to the player emote one, since we override that anyway
                    animator = control.animator;
                }
                control.PerformEmote(playerEmote);
            }
            else
            {
                Debug.LogError("Unable to find player animation control for jump story action emote!", this);
            }
        }

        // start the jump animation
        if (animator != null)
        {
            // Update sets the speed back to 1 when the jump ends, not to the speed the animator
            // had before.
            animator.speed = animSpeed;
            if (!string.IsNullOrEmpty(animTriggerName))
            {
                animator.SetTrigger(animTriggerName);
            }
        }
    }

    /// <summary>
    /// Update is called once per frame
    /// </summary>
    private void Update()
    {
        if (ActionActive && !hasJumped)
        {
            // advance the jump timer
            interpolationTimer += Time.deltaTime;
            // Done is decided before moving, and t is clamped, so the final frame still places the
            // actor at t = 1.
            hasJumped = interpolationTimer >= jumpTime;

            // actor to jump to
            Transform jumpTarget = (jumpToChild != null) ? jumpToChild : jumpTo;

            // The target is read every frame, so a moving target is tracked. targetOffset is in
            // the target's local space, so it rotates and scales with the target.
            if (actor != null && jumpTarget != null)
            {
                // jump the object
                float t = Mathf.Clamp01(interpolationTimer / jumpTime);

                // ensure the target is in right space
                Vector3 targetPos = jumpTarget.TransformPoint(targetOffset);

                // ensure we have ground placement
                if (snapToGround)
                {
                    // The end point is snapped again every frame from the current target position.
                    targetPos = GetGroundPosition(targetPos);
                }

                // start jump to position
                switch (interpolationType)
                {
                    case InterpolationTypes.Linear:

                        // move in a linear line
                        actor.position = Vector3.Lerp(startPosition, targetPos, t);
                        break;

                    case InterpolationTypes.Spline:

                        // move in a spline line
                        // update jump curve for current target position
                        UpdateJumpCurve(splinePoints, startPosition, targetPos, jumpHeight, jumpCurve);
                        // The end point is written after the curve. The spline is then sampled
                        // with t scaled by 3 (point count minus one), so t = 0.5 samples 1.5.
                        splinePoints[3] = targetPos;

                        // update position
                        actor.position = spline.GetPosition(t * (splinePoints.Length - 1));
                        break;
                }

                // update actor's rotation too
                actor.rotation = Quaternion.Lerp(startRotation, jumpTarget.rotation, t);
            }

            // leave animation body
            if (hasJumped && animator != null)
            {
                // Speed and the body bool are reset only once, on the frame the jump finishes.
                animator.speed = 1f;
                if (!string.IsNullOrEmpty(animBoolParamName))
                {
                    animator.SetBool(animBoolParamName, false);
                }
            }
        }
    }

    /// <summary>
    /// Updates the jump spline based on the provided from and to position, and jump height.
    /// </summary>
    /// <param name="points">The spline points to update.</param>
    /// <param name="from">Start position of the jump.</param>
    /// <param name="to">End position of the jump.</param>
    /// <param name="height">Jump height.</param>
    /// <param name="curveType">The type of the jump curve.</param>
    public static void UpdateJumpCurve(Vector3[] points, Vector3 from, Vector3 to, float height, JumpCurves curveType)
    {
        // A value outside these cases leaves points 1 and 2 unchanged.
        switch (curveType)
        {
            case JumpCurves.LateHigh:
                // From (0,0,0) to (10,0,0) with height 5, this gives p1 = (4,3.5,0) and p2 =
                // (8,5,0). The peak comes late.
                points[1] = new Vector3(from.x * 0.6f + to.x * 0.4f, (from.y + to.y) * 0.5f + height * 0.7f, from.z * 0.6f + to.z * 0.4f);
                points[2] = new Vector3(from.x * 0.2f + to.x * 0.8f, (from.y + to.y) * 0.5f + height, from.z * 0.2f + to.z * 0.8f);
                break;

            case JumpCurves.EarlyHigh:
                // With the same inputs, the heights are swapped: p1 = (4,5,0) and p2 = (8,3.5,0).
                // The peak comes early.
                points[1] = new Vector3(from.x * 0.6f + to.x * 0.4f, (from.y + to.y) * 0.5f + height, from.z * 0.6f + to.z * 0.4f);
                points[2] = new Vector3(from.x * 0.2f + to.x * 0.8f, (from.y + to.y) * 0.5f + height * 0.7f, from.z * 0.2f + to.z * 0.8f);
                break;

            case JumpCurves.SmoothCurve:
                // Symmetric at 25% and 75% of the way, both at full height: p1 = (2.5,5,0) and p2
                // = (7.5,5,0).
                points[1] = new Vector3(from.x + (to.x - from.x) * 0.25f, (from.y + to.y) * 0.5f + height, from.z + (to.z - from.z) * 0.25f);
                points[2] = new Vector3(from.x + (to.x - from.x) * 0.75f, (from.y + to.y) * 0.5f + height, from.z + (to.z - from.z) * 0.75f);
                break;
        }
    }

    /// <summary>
    /// Gets the grounded position on the given position.
    /// </summary>
    /// <param name="position">The position to check.</param>
    /// <returns>The ground position at the specified position.</returns>
    private Vector3 GetGroundPosition(Vector3 position)
    {
        // The ray starts half of snappingDistance above and travels the full distance. With 3, it
        // covers from 1.5 above to 1.5 below. A miss returns the input unchanged.
        Vector3 start = position + Vector3.up * snappingDistance * 0.5f;
        float dist = snappingDistance;
        RaycastHit hit;

        if (Physics.Raycast(new Ray(start, Vector3.down), out hit, dist, snappingMask))
        {
            return hit.point;
        }

        return position;
    }

    /// <summary>
    /// Evaluates if this story action is done with it's task.
    /// </summary>
    /// <returns>True if this story action is done, false otherwise.</returns>
    public override bool IsActionDone()
    {
        return hasJumped;
    }

    /// <summary>
    /// Called when this story action should be reset and deinitialized to initial state.
    /// </summary>
    public override void DeinitializeAction(bool reset = false)
    {
        // start values
        hasJumped = false;
        interpolationTimer = 0;

        // reset values
        spline = null;
        // Clearing the spline makes the gizmo fall back to drawing a preview.
        splinePoints = null;
        // Cleared so the next initialization searches for the child again.
        jumpToChild = null;

        base.DeinitializeAction(reset);
    }

    /// <summary>
    /// Evaluetes the story action for possible errors.
    /// </summary>
    /// <returns>True if this story action has an error, false otherwise.</returns>
    public override bool EvaluateErrors()
    {
        // no actor, thus error
        if (!actorIsPlayer && actor == null)
        {
            // Player flags skip this check because those transforms are resolved at runtime.
            return true;
        }

        // no jump to, thus error
        if (!jumpToIsPlayer && jumpTo == null)
        {
            return true;
        }

        return base.EvaluateErrors();
    }

    /// <summary>
    /// Called from unity when in editor gizmos mode.
    /// </summary>
    private void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.yellow;

        // actor to jump to
        Transform jumpTarget = (jumpToChild != null) ? jumpToChild : jumpTo;

        // draw specific curve to jump to
        if (spline != null)
        {
            // While a jump spline exists, it is drawn instead of the preview.
            spline.DrawGizmos(20);
        }
        else if (actor != null && jumpTarget != null)
        {
            Vector3 from = actor.position;
            Vector3 to = jumpTarget.position + targetOffset;

            if (snapToGround)
            {
                to = GetGroundPosition(to);
            }

            switch (interpolationType)
            {
                case InterpolationTypes.Linear:
                    Gizmos.DrawSphere(from, 0.2f);
                    Gizmos.DrawLine(from, to);
                    Gizmos.DrawSphere(to, 0.2f);
                    break;

                case InterpolationTypes.Spline:
                    Vector3[] points = new Vector3[4];
                    Spline previewSpline = new Spline(points, false);

                    points[0] = from;
                    UpdateJumpCurve(points, from, to, jumpHeight, jumpCurve);
                    points[3] = to;

                    previewSpline.DrawGizmos(20);
                    break;
            }
        }
    }
}
