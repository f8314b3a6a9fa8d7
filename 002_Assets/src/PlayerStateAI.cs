/*
 * Lets the navmesh agent move the player over Walkable areas, toward tapped ground points or
 * toward a random nearby point after a teleport. Each Update first counts down a short busy period
 * that follows an emote. Outside that period, whenever the current path counts as finished and the
 * special-behaviour timer has run out, the player emotes and the timer is pushed back by 20
 * seconds. Run or idle animation follows the agent's speed, and the player's height is eased onto
 * the ground every frame.
 */
using UnityEngine;
using UnityEngine.AI;
using RenvoVex;

public class PlayerStateAI : PlayerState
{    
    private NavMeshAgent playerNavAgent;

    /// <summary>
    /// The timer starts at 0, so the first finished path while the player is not busy triggers an
    /// emote immediately.
    /// </summary>
    private float specialBehaviourTimer = 0f;
    private float specialBehaviourDelay = 20f;

    private float busyTimer;
    private bool busy;

    
    public PlayerStateAI()
    {
        
    }
        
    protected override void Begin()
    {
        playerNavAgent = player.GetComponent<NavMeshAgent>();
        playerNavAgent.enabled = true;
        playerNavAgent.autoBraking = true;
        playerNavAgent.autoRepath = true;
        playerNavAgent.updatePosition = true;

        PlayerSettings s = player.settings;
        if (s != null)
        {
            playerNavAgent.speed = s.walkSpeed;
            playerNavAgent.angularSpeed = s.rotationSpeed;
            playerNavAgent.stoppingDistance = s.pathFindingStopDistance;
        }

        player.animationController.Idle();
        player.navMeshAgent.updateRotation = true;
        var walkableLayer = 1 << NavMesh.GetAreaFromName("Walkable");
        // Masking to Walkable alone keeps this state's paths out of the spawn room area that the
        // path-finding state allows.
        player.navMeshAgent.areaMask = walkableLayer; // ignore spawn room layer
    }

    protected override void End()
    {        
        playerNavAgent = player.GetComponent<NavMeshAgent>();
        playerNavAgent.enabled = false;
        playerNavAgent.updatePosition = false;
    }

    public override void OnPlayerTeleported()
    {
        DecideNewPath();
    }

    public override void Update(float dt)
    {
        bool closeEnough = playerNavAgent.remainingDistance <= playerNavAgent.stoppingDistance && playerNavAgent.hasPath;
        bool unreachableDestination = playerNavAgent.pathStatus == NavMeshPathStatus.PathPartial;
        bool pathCompleted = (unreachableDestination || closeEnough || !playerNavAgent.hasPath || playerNavAgent.isPathStale) && !playerNavAgent.pathPending;


        // While busy, neither timer advances and the animation is not updated, so the emote plays
        // uninterrupted for busyTimer seconds.
        if (busy)
        {
            busyTimer -= dt;

            if (busyTimer <= 0f)
            {
                busy = false;
                busyTimer = 0;
            }
        }

        if (!busy)
        {
            bool isSpecialBehaviourTime = false;

            if (specialBehaviourTimer > 0f)
            {
                specialBehaviourTimer -= dt;
            }

            if (specialBehaviourTimer <= 0f)
            {
                isSpecialBehaviourTime = true;
            }

            if (pathCompleted && isSpecialBehaviourTime)
            {
                SpecialBehaviour();
                // Adding the delay instead of assigning it keeps any overshoot; for example, a
                // timer at -0.01 becomes 19.99.
                specialBehaviourTimer += specialBehaviourDelay;
            }

            float currentSpeed = playerNavAgent.velocity.magnitude;
            // Agent speeds above 0.2 units per second show the run animation, and anything slower
            // shows idle.
            if (currentSpeed > 0.2f)
            {
                player.animationController.Run();
            }
            else
            {
                player.animationController.Idle();
            }
        }


        SnapPlayerToGround(interpolate: true);
    }
        
    private void SpecialBehaviour()
    {
        Debug.Log("Did special behaviour");
        player.animationController.PerformEmote (EmoteIDs.Happy);
        busy = true;
        busyTimer = 2f; // seconds of special behaviour
    }

    private void DecideNewPath()
    {
        Vector3 destination = Vector3.zero;
        destination = GetRandomDestination();
        playerNavAgent.SetDestination(destination);
    }

    private Vector3 GetRandomDestination()
    {
        Vector3 playerPosition = player.transform.position;
        Vector2 direction = Random.insideUnitCircle;
        // Normalizing the random circle sample keeps only its direction; the distance is drawn
        // separately, from 2 to 15 units, in the horizontal plane.
        direction = direction.normalized;
        float distance = Random.Range(2f, 15f);

        Vector3 destination = playerPosition + new Vector3(direction.x, 0, direction.y) * distance;
        return destination;
    }

    public override void ProcessInput(TouchInfo touch)
    {
        if (touch.down)
        {
            Vector3 pos = touch.position;
            FarmCamera farmCamera = GlobalFarmManagers.instance.farmCamera;
            Ray ray = farmCamera.camera.ScreenPointToRay(pos);
            LayerMask mask = player.settings.MovementMask;
            RaycastHit hitInfo;
            // A tap hits ground within 100 units along the camera ray on the movement mask; a miss
            // leaves the current destination unchanged.
            if (Physics.Raycast(ray, out hitInfo, 100f, mask))
            {
                playerNavAgent.SetDestination(hitInfo.point);
            }
        }

        base.ProcessInput(touch);
    }
}
