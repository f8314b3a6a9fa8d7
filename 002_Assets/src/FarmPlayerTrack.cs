/*
 * Moves the player along a Track through a TrackFollower component, which this state configures
 * and enables in Begin and disables in End. Update measures how far the transform moved since the
 * last frame, uses that to turn the player toward its motion and to feed movement animation, and
 * watches the follower for the end of the track. When the end is reached, the player idles, the
 * follower's speed is set to 0, and the receiver object is sent a TrackCompleted message with the
 * player.
 */
using UnityEngine;

public class FarmPlayerTrack : RenvoVex.PlayerState
{
    private Track followTrack;
    private TrackFollower playerTrackFollower;
    private bool reachedEnd;
    public GameObject completedTrackEventReciever;
    private Vector3 lastPosition = Vector3.zero;
    private float movementSpeed = 1f;
    private bool movementControlledAnimations = true;
    private bool movementControlledRotation = true;
    private bool snapToGround = true;
    private float snapToGroundDistance = 3f;
    private bool startRunning = false;
    private bool constantSpeed = false;


    public FarmPlayerTrack(Track followTrack, GameObject completedTrackEventRecv, float movementSpeed, 
        bool movementControlledAnimations, bool movementControlledRotations, bool constantSpeed,  bool snapToGround, float snappingDistance, bool startRunning)
    {
        this.movementSpeed = movementSpeed;
        this.followTrack = followTrack;
        this.completedTrackEventReciever = completedTrackEventRecv;
        this.movementControlledAnimations = movementControlledAnimations;
        this.movementControlledRotation = movementControlledRotations;
        this.constantSpeed = constantSpeed;
        this.snapToGround = snapToGround;
        this.snapToGroundDistance = snappingDistance;
        this.startRunning = startRunning;
    }

    protected override void Begin()
    {
        // An existing follower on the player is reused, and one is added only when missing; it
        // then starts at parameter 0 with this state's speed, snapping and mask settings.
        TrackFollower playerTrackFollower = player.gameObject.GetComponent<TrackFollower>();
        if (playerTrackFollower == null)
        {
            playerTrackFollower = player.gameObject.AddComponent<TrackFollower>();
        }
        this.playerTrackFollower = playerTrackFollower;
        playerTrackFollower.enabled = true;
        playerTrackFollower.track = followTrack;
        playerTrackFollower.speed = movementSpeed;
        playerTrackFollower.SetS(0);
        playerTrackFollower.snapToGround = snapToGround;
        playerTrackFollower.snappingDistance = snapToGroundDistance;
        playerTrackFollower.snappingMask = this.player.settings.MovementMask;
        playerTrackFollower.constantSpeed = constantSpeed;
        
        // Seeding lastPosition with the current position keeps the first frame's measured speed
        // from including the distance from the world origin.
        lastPosition = playerTrackFollower.gameObject.transform.position;
        player.animationController.SetMoveIsRunning(startRunning);

    }

    protected override void End()
    {
        playerTrackFollower.enabled = false;
        player.animationController.animationScale = 1f;
    }

    public override void Update(float dt)
    {        
        if (!reachedEnd)
        {
            if (movementControlledAnimations || movementControlledRotation)
            {
                Vector3 currentPosition = playerTrackFollower.gameObject.transform.position;
                Vector3 deltaPos = currentPosition - lastPosition;
                // Speed is in units per second; for example, 0.05 units moved in a 0.02 s frame
                // gives 2.5.
                float sp = deltaPos.magnitude / dt;
                lastPosition = currentPosition;

                if (movementControlledRotation && deltaPos.magnitude > 0f)
                {
                    Quaternion lookRotation = Quaternion.LookRotation(deltaPos.normalized);
                    // The settings' rotationSpeed caps the turn per second for RotateTowards and
                    // is scaled here by dt.
                    player.transform.rotation = Quaternion.RotateTowards (
                        player.transform.rotation, lookRotation, 
                        player.settings.rotationSpeed * dt);
                }

                if (movementControlledAnimations)
                {
                    player.animationController.Moving(sp, dt);
                }
            }

            if(playerTrackFollower.ReachedEnd)
            {
                player.animationController.animationScale = 1f;
                player.animationController.Idle();

                // The reachedEnd flag latches, so the message is sent only once and later frames
                // skip the tracking entirely; the receiver must be non-null when the end is
                // reached.
                reachedEnd = true;
                completedTrackEventReciever.SendMessage("TrackCompleted", player);
                playerTrackFollower.speed = 0;
            }
        }
        base.Update(dt);
    }

    public override void ProcessInput(TouchInfo touch)
    {
        base.ProcessInput(touch);
    }
}
