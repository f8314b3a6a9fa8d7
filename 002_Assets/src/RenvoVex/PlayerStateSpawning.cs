/*
 * Walks a newly spawned player to a given destination with the NavMeshAgent. Begin copies speed,
 * turning and stopping distance from the player settings and allows both the SpawnRoomLayer and
 * Walkable areas. Update switches to a new FarmPlayerFree state once the walk ends and picks Run
 * or Idle from agent speed.
 */
using UnityEngine;
using UnityEngine.AI;
using RenvoVex;

public class PlayerStateSpawning : PlayerState
{
    private NavMeshAgent playerNavAgent;
    private Vector3 destination = Vector3.zero;

    public PlayerStateSpawning(Vector3 destination)
    {
        this.destination = destination;
    }

    protected override void Begin()
    {
        playerNavAgent = player.GetComponent<NavMeshAgent>();
        playerNavAgent.enabled = true;
        playerNavAgent.autoBraking = true;
        playerNavAgent.autoRepath = true;

        PlayerSettings settings = player.settings;
        if (settings != null)
        {
            playerNavAgent.speed = settings.walkSpeed;
            playerNavAgent.angularSpeed = settings.rotationSpeed;
            playerNavAgent.stoppingDistance = settings.pathFindingStopDistance;
        }

        player.animationController.Idle();

        // In this state the agent turns the player itself, unlike the free state.
        playerNavAgent.updateRotation = true;
        playerNavAgent.updatePosition = true;

        int areaMask = (1 << NavMesh.GetAreaFromName("SpawnRoomLayer")) | (1 << NavMesh.GetAreaFromName("Walkable"));
        player.navMeshAgent.areaMask = areaMask;

        playerNavAgent.SetDestination(destination);
    }

    protected override void End()
    {
        
    }

    public override void Update(float dt)
    {
        // Requiring hasPath keeps a remainingDistance of zero without any path from counting as
        // arrival.
        bool reachedDestination = (playerNavAgent.remainingDistance <= playerNavAgent.stoppingDistance) && playerNavAgent.hasPath;
        bool pathComplete = (playerNavAgent.pathStatus == NavMeshPathStatus.PathComplete);
        // The state ends on arrival, or on a lost or stale path, but never while a path is still
        // being computed.
        bool shouldRefreshPath = (reachedDestination || !playerNavAgent.hasPath || playerNavAgent.isPathStale) && !playerNavAgent.pathPending;

        if (shouldRefreshPath)
        {
            player.Transition<PlayerStateSpawning>(new FarmPlayerFree());
        }


        var velocity = playerNavAgent.velocity.magnitude;

        // Speeds above 0.2 play Run.
        if (velocity > 0.2f)
        {
            player.animationController.Run();
        }
        else
        {
            player.animationController.Idle();
        }
    }
}
