/*
 * Keeps the player standing on the ground with the navmesh agent off, and each frame turns it
 * toward either a fixed rotation or a target's horizontal position. Which of the two is used is
 * fixed when the state is built; if neither is set, only the ground snapping runs.
 */
using UnityEngine;
using RenvoVex;

public class FarmPlayerIdle : PlayerState
{
    private Transform rotateTarget;
    private bool destRotationSet;
    private const float RotationSpeed = 0.1f;
    private Quaternion destRotation = Quaternion.identity;


    public FarmPlayerIdle(Transform rotateTowards)
    {
        destRotationSet = false;
        rotateTarget = rotateTowards;
    }

    public FarmPlayerIdle(Quaternion destinationRotation)
    {
        destRotationSet = true;
        destRotation = destinationRotation;
    }

    protected override void Begin()
    {
        player.navMeshAgent.enabled = false;
        player.navMeshAgent.updatePosition = false;
        player.navMeshAgent.updateRotation = false;

        player.animationController.StopSitting();
        player.animationController.StopFlying();
        player.animationController.Idle();

        SnapPlayerToGround();
    }

    protected override void End()
    {

    }

    public override void Update(float dt)
    {
        if (destRotationSet)
        {
            // The Lerp factor is a fixed 0.1 per frame and is not scaled by dt, so each frame
            // covers about a tenth of the remaining turn and the turning speed depends on the
            // frame rate.
            player.transform.rotation = Quaternion.Lerp(player.transform.rotation, destRotation, RotationSpeed);
        }
        else if (rotateTarget != null)
        {
            Vector3 targetDir = rotateTarget.position - player.transform.position;
            // Zeroing the height difference keeps the turn to yaw only, so a target above or below
            // the player does not tilt it.
            targetDir.y = 0;
            Quaternion lookRot = Quaternion.LookRotation(targetDir);
            player.transform.rotation = Quaternion.Lerp(player.transform.rotation, lookRot, RotationSpeed);
        }

        SnapPlayerToGround ();
    }
}
