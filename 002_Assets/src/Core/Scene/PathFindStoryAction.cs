/*
 * Walks a NavMeshAgent to a target transform. InitializeAction resolves the agent, using the
 * active player's character when agentIsPlayer is set, and parks it disabled with position and
 * rotation updates off. ExecuteAction enables it, sets the destination, switches off any
 * TrackFollower on the same object and starts the walk animation. Update measures real
 * displacement to drive animation speed, keeps the agent enabled and can snap it to the ground by
 * raycast. IsActionDone decides from the agent's path state whether it has arrived, then parks the
 * agent again and restores animation.
 */
using UnityEngine;
using UnityEngine.AI;

public class PathFindStoryAction : StoryAction {
    public bool agentIsPlayer;
    public NavMeshAgent agent;
    public Transform pathFindTo;
    public bool useRunning;
    public bool isRunning;
    public string animBoolParamName;
    public bool animationSpeedByMovement;
    public bool snapToGround = true;
    /// <summary>
    /// ~0 sets every bit, so by default the ground raycast hits all layers.
    /// </summary>
    public LayerMask groundLayers = ~0;
    public float snapDistance = 3f;
    public float baseAnimationVelocity = 1.6f;
    public bool exitAnimationWhenFinished = true;
    
    bool startMoving;
    bool hasFinished;
    Vector3 lastPosition = Vector3.zero;
    Animator animator;
    PlayerAnimationControl playerAnim;

	public override void InitializeAction (bool repeated) {
        startMoving = false;
        hasFinished = false;
        if (agentIsPlayer) {
            var currentActiveCharacter = GlobalFarmManagers.instance.playerManager.GetCurrentActiveCharacter();
            agent = currentActiveCharacter.characterObject.GetComponent<NavMeshAgent>();
            playerAnim = agent.GetComponentInChildren<PlayerAnimationControl>();
        }
        if (agent != null) {
            // Parking the agent here lets ExecuteAction detect another running pathfind action,
            // which shows as the agent already enabled and updating position.
            agent.enabled = false;
            agent.updatePosition = false;
            agent.updateRotation = false;
        } else {
            Debug.LogWarning("PathFindStoryAction doesn't have an agent to path find with.", this);
        }
        if (pathFindTo == null) {
            Debug.LogWarning("PathFindStoryAction doesn't have a transform to path find to.", this);
        }
        if (agent != null && playerAnim == null && !string.IsNullOrEmpty(animBoolParamName)) {
            animator = agent.GetComponentInChildren<Animator>(true);
            if (animator == null) {
                Debug.LogError("PathFindStoryAction actor needs Animator component to perform animation.", this);
            }
        }
    }

    public override void ExecuteAction() {
        startMoving = true;
        hasFinished = false;
        if (agent != null) {
            // Lookup happens only if InitializeAction found neither driver. A
            // PlayerAnimationControl found here also supplies the animator, which then skips the
            // bool setup below.
            if (animator == null && playerAnim == null) {
                playerAnim = agent.GetComponentInChildren<PlayerAnimationControl>();
                if (playerAnim != null) {
                    animator = playerAnim.animator;
                } else {
                    animator = agent.GetComponentInChildren<Animator>();
                }
            }
            lastPosition = agent.transform.position;
            if (agent.enabled && agent.updatePosition) {
                Debug.LogWarning("There seems to be more than one PathFindStoryAction running at the same time.", this);
            }
            agent.enabled = true;
            agent.updatePosition = true;
            agent.updateRotation = true;
            if (pathFindTo != null) {
                agent.SetDestination(pathFindTo.position);
            }
            // The TrackFollower is switched off so only the agent moves the object. This action
            // does not turn it back on.
            TrackFollower followScript = agent.GetComponent<TrackFollower>();
            if (followScript != null && followScript.enabled) {
                Debug.Log("The track follower was disabled for PathFindStoryAction.", this);
                followScript.enabled = false;
            }
            if (snapToGround) {
                SnapAgentToGround();
            }
        }
        if (playerAnim == null && !string.IsNullOrEmpty(animBoolParamName) && animator != null) {
            if (useRunning) {
                animator.SetBool("isRunning", isRunning);
            }
            animator.SetBool(animBoolParamName, true);
        }
    }

    protected void Update () {
        if (ActionActive && startMoving && !hasFinished && agent != null) {
            if (animationSpeedByMovement) {
                Vector3 newPos = agent.transform.position;
                Vector3 moveVec = newPos - lastPosition;
                float movementSpeed = moveVec.magnitude / Time.deltaTime;
                lastPosition = newPos;
                if (playerAnim != null) {
                    playerAnim.Moving(movementSpeed, Time.deltaTime);
                } else if (animator != null) {
                    float animSpeed = movementSpeed / baseAnimationVelocity;
                    animator.speed = animSpeed;
                }
            }
            if (!agent.enabled) {
                Debug.LogWarning("Nav Mesh Agent was disabled while PathFindStoryAction was still active!", this);
                agent.enabled = true;
            }
            if (snapToGround) {
                SnapAgentToGround();
            }
        }
    }

    void SnapAgentToGround() {
        RaycastHit hit;
        // The ray starts half of snapDistance above the agent and reaches snapDistance down, so
        // ground from 1.5 above to 1.5 below is found with the default 3. Only the Y coordinate is
        // replaced.
        var adjStart = agent.transform.position + (Vector3.up * (snapDistance * 0.5f));
        if (Physics.Raycast(new Ray(adjStart, Vector3.down), out hit, snapDistance, groundLayers)) {
            float height = hit.point.y;
            agent.transform.position = new Vector3(agent.transform.position.x, height, agent.transform.position.z);
        }
    }

    public override bool IsActionDone () {
        if (startMoving && !hasFinished) {
            hasFinished = true;
            if (agent != null) {
                // Arrival requires a path. A missing, invalid or stale path also ends the action,
                // but only once no path computation is pending, and a disabled agent ends it at
                // once.
                var arrived = agent.hasPath && agent.remainingDistance <= agent.stoppingDistance;
                var invalid = agent.pathStatus == NavMeshPathStatus.PathInvalid;
                hasFinished = !agent.enabled || ((invalid || arrived || !agent.hasPath || agent.isPathStale) && !agent.pathPending);
                if (hasFinished) {
                    // The agent is parked again so it stops moving the object and the next
                    // execution's check starts clean.
                    agent.enabled = false;
                    agent.updatePosition = false;
                    agent.updateRotation = false;
                    if (snapToGround) {
                        SnapAgentToGround();
                    }
                    if (playerAnim != null) {
                        playerAnim.animationScale = 1f;
                        if (exitAnimationWhenFinished) {
                            playerAnim.Idle();
                        }
                    } else if (animator != null) {
                        animator.speed = 1f;
                        if (exitAnimationWhenFinished && !string.IsNullOrEmpty(animBoolParamName) && animator != null) {
                            animator.SetBool(animBoolParamName, false);
                        }
                    }
                }
            }
        }
		return (hasFinished && startMoving);
	}

	public override void DeinitializeAction (bool reset = false) {
        startMoving = false;
        hasFinished = false;
        base.DeinitializeAction(reset);
	}
}
