/*
 * Moves an actor along a Track by configuring its TrackFollower, which performs the motion; this
 * action sets it up, watches it and decides when it is done. Start fills in the follower, track
 * and rotation transform from children when they are unassigned. ExecuteAction picks an animation
 * driver, copies speed, direction and acceleration settings into the follower and sends it to the
 * track's beginning. Update measures the actor's real displacement to rotate a transform and scale
 * animation, and re-asserts the follower's enabled state and speed. IsActionDone finishes once the
 * follower stops, changes track or reaches the end, then returns animation and ground snapping to
 * their earlier state.
 */
using UnityEngine;

public class MovementStoryAction : StoryAction {
    [Tooltip("Actor with TrackFollower script to be moved.")]
    public TrackFollower actorTrackFollower;
    [Tooltip("The track to be followed.")]
    public Track trackToFollow;
    [Tooltip("Speed that the actor will move along the track.")]
    public float MovementSpeed = 1f;
    [Tooltip("The minimum speed to move when using acceleration.")]
    public float minSpeed = 0.1f;
    [Tooltip("If true, the actor will move along the track the opposite order of the nodes, from the last node to the first.")]
    public bool backwards;
    [Tooltip("Toggle between the actor moving in constant units per sec or in a percentage of distance between nodes per sec.")]
    public bool constantSpeed = true;
    [Tooltip("How quickly the actors reaches it's desired movement speed.")]
    public float acceleration = 1f;
    [Tooltip("How quickly the actor's speed moves towards 0 when stopping.")]
    public float deacceleration = 1f;

    [Tooltip("Rotate the actor towards the directiion of it's movement.")]
    public bool rotateWithMovement;
    [Tooltip("How quickly the actors rotation follows the direction it's moving in.")]
    public Vector3 rotationPerMovement = Vector3.zero;
    [Tooltip("The transform to be rotated with movement.")]
    public Transform rotationTransform;

    [Tooltip("Replaces the normal walking animation in the actor with running.")]
    public bool useRunning;
    [Tooltip("Checks if the actor currently is running.")]
    public bool isRunning;
    [Tooltip("Animation speed multiplier.")]
    public float baseAnimationVelocity = 1.6f;
    [Tooltip("Name of the running state in the actor's animator.")]
    public string animBoolParamName;
    [Tooltip("Toggle if the animation speed of the actor should be impacted by it's movement speed.")]
    public bool animationSpeedByMovement;

    [Tooltip("Disables the actor snapping to the ground when following the track.")]
    public bool skipSnapToGround;
    [Tooltip("Forces this action to take place, even if it's following another track.")]
    public bool forceEnabledWhenRunning = true;
    [Tooltip("Teleports the actor to the start of the track.")]
    public bool teleportToStart;
    [Tooltip("Ignores if another movement story action is already active.")]
    public bool ignoreAlreadyRunning;

	/// <summary>
	/// Set by ExecuteAction. IsActionDone reports done only when both this and hasFinished are
	/// true, so an action that has not executed never counts as done.
	/// </summary>
	bool startMoving;
    bool hasFinished;
    /// <summary>
    /// Actor position at the previous Update, used to derive the distance and speed moved each
    /// frame.
    /// </summary>
    Vector3 lastPosition = Vector3.zero;
    Animator animator;
    PlayerAnimationControl playerAnim;
    /// <summary>
    /// True only when this action turned the follower's snapToGround off, so IsActionDone turns it
    /// back on only in that case.
    /// </summary>
    bool resetSnapToGround;

    public override Color SchemeColor {
        get {
            return Color.green;
        }
    }

    private void Start() {
        // A follower found here is parked at the start of its track with zero speed; missing
        // components are only logged.
        if (actorTrackFollower == null) {
            actorTrackFollower = this.gameObject.GetComponentInChildren<TrackFollower>();
            if (actorTrackFollower != null) {
                actorTrackFollower.SetS(0f);
                actorTrackFollower.speed = 0f;
            } else {
                Debug.LogError("MovementAction actor need TrackFollower component.", this);
            }
        }
        if (trackToFollow == null) {
            trackToFollow = this.gameObject.GetComponentInChildren<Track>();
            if (trackToFollow == null) {
                Debug.LogError("MovementAction require track to follow.", this);
            }
        }

        if (rotationTransform == null && actorTrackFollower != null) {
            rotationTransform = actorTrackFollower.transform;
        }
	}

    public override void ResetExecute() {
    }

    public override void InitializeAction(bool repeated) {
        // The follower is touched only when it already follows this action's track, so preparing
        // this action does not halt an actor moving on another track.
        if (actorTrackFollower != null && actorTrackFollower.track == trackToFollow) {
            actorTrackFollower.speed = 0f;
            if (!repeated) {
                actorTrackFollower.TeleportToBeginning();
            }
        }
        startMoving = false;
        hasFinished = false;
        resetSnapToGround = false;
        if (!repeated) {
            // animator is assigned only in ExecuteAction, so before the first execution this reset
            // does nothing. Animator warnings are switched off just for its duration.
            if (animator != null) {
                animator.logWarnings = false;
            }
            SetRunningState(false);
            if (animator != null) {
                animator.logWarnings = true;
            }
        }
    }

    public override void ExecuteAction() {
        startMoving = true;
        hasFinished = false;
        resetSnapToGround = false;
        if (actorTrackFollower != null) {
            // Animation components are looked up only when a bool parameter or speed-scaled
            // animation is wanted.
            if (!string.IsNullOrEmpty(animBoolParamName) || animationSpeedByMovement) {
                animator = actorTrackFollower.GetComponentInChildren<Animator>(true);
                if (animator != null) {
                    playerAnim = actorTrackFollower.GetComponentInChildren<PlayerAnimationControl>(true);
                    if (playerAnim != null) {
                        // Only one driver is kept. If the PlayerAnimationControl wraps this same
                        // Animator, animation goes through the control and the bare Animator is
                        // dropped, so SetRunningState then does nothing. Otherwise the Animator is
                        // used directly and the control is ignored.
                        if (playerAnim.animator == animator) {
                            animator = null;
                        } else {
                            playerAnim = null;
                        }
                    }
                } else {
                    Debug.LogError("MovementStoryAction actor needs Animator component to perform animation.", this);
                }
            }
        }
        if (actorTrackFollower != null) {
            lastPosition = actorTrackFollower.transform.position;
            // A disabled follower is switched on. An enabled one that is still moving with
            // positive speed and has not reached its end is only warned about, then overridden by
            // the settings below.
            if (!actorTrackFollower.enabled) {
                Debug.Log("Track Follower wasn't enabled on Actor!", this);
                actorTrackFollower.enabled = true;
            } else if (actorTrackFollower.track != null && actorTrackFollower.speed > 0f &&
                       !actorTrackFollower.ReachedEnd && !ignoreAlreadyRunning) {
                Debug.LogWarning("Two MovementStoryAction seems to be running on the same actor at the same time.", this);
            }
            actorTrackFollower.constantSpeed = constantSpeed;
            actorTrackFollower.speed = MovementSpeed;
            actorTrackFollower.backwards = backwards;
            actorTrackFollower.track = trackToFollow;
            // Current speed starts at zero so the follower accelerates from rest.
            actorTrackFollower.CurrentSpeed = 0f;
            actorTrackFollower.minSpeed = minSpeed;
            actorTrackFollower.acceleration = acceleration;
            actorTrackFollower.deacceleration = deacceleration;
            if (teleportToStart) {
                actorTrackFollower.TeleportToBeginning();
            } else {
                actorTrackFollower.SetToBeginning();
            }
            // Snapping is turned off only if it was on, and the flag records that it must be
            // restored.
            if (skipSnapToGround && actorTrackFollower.snapToGround) {
                resetSnapToGround = true;
                actorTrackFollower.snapToGround = false;
            }
            if (animationSpeedByMovement) {
                AnimationSettings animSettings = actorTrackFollower.GetComponentInChildren<AnimationSettings>();
                float overrideVelocity = 0f;
                // An AnimationSettings component can supply the base velocity for this parameter
                // name. The value replaces the inspector field and stays there for later
                // executions.
                if (animSettings != null && animSettings.GetBaseAnimationVelocity(animBoolParamName, out overrideVelocity)) {
                    baseAnimationVelocity = overrideVelocity;
                }
            }
        }
        SetRunningState(true);
    }

    protected void Update() {
        if (ActionActive && startMoving && !hasFinished && actorTrackFollower != null) {
            // Speed is measured from actual displacement rather than the follower's configured
            // speed, so it reflects acceleration and the shape of the track.
            if (rotateWithMovement || animationSpeedByMovement || playerAnim != null) {
                Vector3 newPos = actorTrackFollower.transform.position;
                Vector3 moveVec = newPos - lastPosition;
                float movementMag = moveVec.magnitude;
                float movementSpeed = movementMag / Time.deltaTime;
                lastPosition = newPos;
                if (rotationTransform != null && rotateWithMovement) {
                    // Rotation is proportional to distance travelled. With rotationPerMovement (0,
                    // 90, 0) and 0.5 units moved, the transform turns 45 degrees about its local
                    // Y.
                    rotationTransform.Rotate(rotationPerMovement * movementMag, Space.Self);
                }
                if (playerAnim != null) {
                    playerAnim.Moving(movementSpeed, Time.deltaTime);
                } else if (animator != null && animationSpeedByMovement) {
                    // Measured speed divided by the base velocity: moving 3.2 units per second
                    // with the default 1.6 plays the animation at double speed.
                    float animSpeed = movementSpeed / baseAnimationVelocity;
                    animator.speed = animSpeed;
                }
            }
            if (forceEnabledWhenRunning && !actorTrackFollower.enabled) {
                Debug.LogWarning("Track follower was disabled while MovementStoryAction was still active!", this);
                actorTrackFollower.enabled = true;
            }
            // Any outside change to the follower's speed is reverted every frame while the action
            // runs.
            if (actorTrackFollower.speed != MovementSpeed) {
                Debug.LogWarning("Track follower had speed changed while MovementStoryAction was still active!", this);
                actorTrackFollower.speed = MovementSpeed;
            }
        }
    }

    public override bool IsActionDone() {
        // Completion is evaluated lazily here. hasFinished is set optimistically and recomputed
        // when a follower exists; without one the action finishes on the first call after
        // execution.
        if (startMoving && !hasFinished) {
            hasFinished = true;
            if (actorTrackFollower != null) {
                // Finished if the follower was switched off, was given a different track, or
                // reached the end.
                hasFinished = !actorTrackFollower.enabled || (actorTrackFollower.track != trackToFollow) || actorTrackFollower.ReachedEnd;
                if (hasFinished) {
                    // Animation is returned to idle when forced enabling is on or the follower is
                    // still enabled; otherwise the animation state is left unchanged.
                    if (forceEnabledWhenRunning || actorTrackFollower.enabled) {
                        if (playerAnim != null) {
                            playerAnim.Idle();
                        } else if (animator != null) {
                            animator.speed = 1;
                        }
                        SetRunningState(false);
                    }
                    if (resetSnapToGround) {
                        resetSnapToGround = false;
                        actorTrackFollower.snapToGround = true;
                    }
                }
            }
        }
        return (hasFinished && startMoving);
    }

    /// <summary>
    /// Does nothing without both a parameter name and a directly used Animator. The isRunning bool
    /// is written only when useRunning is set.
    /// </summary>
    private void SetRunningState(bool state) {
        if (!string.IsNullOrEmpty(animBoolParamName) && animator != null) {
            if (useRunning) {
                animator.SetBool("isRunning", state);
            }
            animator.SetBool(animBoolParamName, state);
        }
    }

    public override void DeinitializeAction(bool reset = false) {
        startMoving = false;
        hasFinished = false;
        base.DeinitializeAction(reset);
    }
}
