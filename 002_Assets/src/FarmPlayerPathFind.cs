/*
 * Walks the player to a fixed point using the NavMesh agent, then hands control to a follow-up
 * state or an idle state, and can also run a callback. Begin configures and enables the agent and
 * sets the destination. Each Update checks for arrival, drives run or walk animation from the
 * agent's velocity, and eases the player onto the ground. End disables the agent so that later
 * states can move the transform directly.
 */
using UnityEngine;
using UnityEngine.AI;
using RenvoVex;
using System;

public class FarmPlayerPathFind : PlayerState
{
    private NavMeshAgent playerNavAgent;
    private Vector3 destination = Vector3.zero;
    private bool onlyRunning;
    private PlayerState nextState;
    private Action callback;

    public FarmPlayerPathFind(Vector3 destination, bool onlyRunning)
    {
        this.destination = destination;
        this.onlyRunning = onlyRunning;
        nextState = null;
        callback = null;
    }

    public FarmPlayerPathFind(Vector3 destination, PlayerState nextState, bool onlyRunning)
    {
        this.destination = destination;
        this.onlyRunning = onlyRunning;
        this.nextState = nextState;
        callback = null;
    }

    public FarmPlayerPathFind(Vector3 destination, Action callback, bool onlyRunning)
    {
        this.destination = destination;
        this.onlyRunning = onlyRunning;
        this.nextState = null;
        this.callback = callback;
    }

    protected override void Begin()
    {
        playerNavAgent = player.GetComponent<NavMeshAgent>();
        playerNavAgent.enabled = true;
        playerNavAgent.autoBraking = true;
        playerNavAgent.autoRepath = true;
        
        PlayerSettings s = player.settings;
        if (s != null)
        {
            playerNavAgent.speed = s.walkSpeed;
            playerNavAgent.angularSpeed = s.rotationSpeed;
            playerNavAgent.stoppingDistance = s.pathFindingStopDistance;
        }

        player.animationController.Idle();
        playerNavAgent.updateRotation = true;
        playerNavAgent.updatePosition = true;

        // GetAreaFromName returns an area index, so shifting 1 by it gives that area's bit; OR-ing
        // the two bits lets the path cross the spawn room as well as ordinary walkable ground.
        var spawnRoomLayer = 1 << NavMesh.GetAreaFromName ("SpawnRoomLayer");
        var walkableLayer = 1 << NavMesh.GetAreaFromName("Walkable");
        player.navMeshAgent.areaMask = (spawnRoomLayer | walkableLayer);

        playerNavAgent.SetDestination (destination);

        SnapPlayerToGround();
    }

    protected override void End()
    {
        playerNavAgent.updatePosition = false;
        playerNavAgent.updateRotation = false;
        playerNavAgent.enabled = false;

        SnapPlayerToGround();
    }

    public override void Update(float dt)
    {
        // Arrival counts when any of these holds, but only once no path computation is pending:
        // the player is inside the stopping distance with a path, the path is partial and cannot
        // reach the target, there is no path, or the path is stale.
        bool closeEnough = playerNavAgent.remainingDistance <= playerNavAgent.stoppingDistance && playerNavAgent.hasPath;
        bool unreachableDestination = playerNavAgent.pathStatus == NavMeshPathStatus.PathPartial;
        bool pathCompleted = (unreachableDestination || closeEnough || !playerNavAgent.hasPath || playerNavAgent.isPathStale) && !playerNavAgent.pathPending;
        if (pathCompleted)
        {
            // Transition only succeeds while this state is still the current one, so a state set
            // from elsewhere is not overridden; the callback runs whether or not the transition
            // happened.
            if (nextState != null)
            {
                player.Transition<FarmPlayerPathFind>(nextState);
            }
            else
            {
                player.Transition<FarmPlayerPathFind>(new FarmPlayerIdle(null));
            }

            if (callback != null)
                callback();
        }

        
        float currentSpeed = playerNavAgent.velocity.magnitude;
        if (onlyRunning)
        {
            player.animationController.Run();
            player.animationController.UpdateAnimScaleBySpeed(currentSpeed);
        }
        else
        {
            player.animationController.Moving(currentSpeed, dt);
        }

        // Transition stops this state and sets stopped, so on the frame that ends the walk the
        // final ground snap is skipped.
        if (!stopped)
                SnapPlayerToGround(interpolate: true);
    }
}
