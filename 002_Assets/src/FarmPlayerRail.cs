/*
 * Moves the player along a Track spline by its parameter, forward from 0 or backward from the
 * spline's length, at the settings' walk speed. Each Update advances the parameter in small steps
 * until the world-space move covers speed times dt, places the player, and then either moves the
 * camera along its own track or sets a camera override from the flattened heading. Rotation and
 * run/idle animation follow the actual move. In sliding mode the slide animation starts in Begin,
 * and it stops in End along with its particles and sound. Update never ends the state itself, so
 * callers poll IsPathDone.
 */
using UnityEngine;
using UnityEngine.AI;
using RenvoVex;

public class FarmPlayerRail : PlayerState
{
    public enum CharacterAnimationMode
    {
		WALKING, 
		SLIDING
    }

	private CharacterAnimationMode animationMode;
	/// <summary>
	/// Each loop pass advances the parameter by stepSize times dt, so this is a rate rather than a
	/// fixed distance along the spline.
	/// </summary>
	private float stepSize = 0.01f;
    private float playerMovementSpeed = 1.5f;

    private float currentPosition = 0;
    private Track currentPath;
    private Track cameraPath;
    private Vector3 currentVelocity = Vector3.zero;
    private Vector3 playerPosition = Vector3.zero;
    private Vector3 lastPlayerPosition = Vector3.zero;
    private bool forwardDirection = true;

    public FarmPlayerRail(Track movementPath, bool moveForward, CharacterAnimationMode animationMode = CharacterAnimationMode.WALKING, Track cameraPath = null)
    {
        currentPath = movementPath;
        this.cameraPath = cameraPath;
        this.forwardDirection = moveForward;

        if (moveForward)
            currentPosition = 0;
        else
            currentPosition = currentPath.splinePathLength;

        this.animationMode = animationMode;
            
    }

    /// <summary>
    /// Completion is checked against the end the player is heading toward: the spline's length when
    /// moving forward and zero when moving back. Flipping MoveForward also flips which end counts.
    /// </summary>
    public bool IsPathDone
    {
        get 
        {
            return forwardDirection ? currentPosition >= currentPath.splinePathLength : currentPosition <= 0f;
        }
    }

    public float CurrentS
    {
        get { return currentPosition; }
    }

    public bool MoveForward
    {
        get { return forwardDirection; }
        set { forwardDirection = value; }
    }

    protected override void Begin()
    {
        player.navMeshAgent.enabled = false;
        player.navMeshAgent.updateRotation = false;
        player.navMeshAgent.updatePosition = false;

        if (currentPath != null)
        {
            playerMovementSpeed = player.settings.walkSpeed;
        }

        // With a camera track, the camera switches to TRACK mode and starts at the player's
        // parameter; Update then keeps passing the player's parameter to it, so both tracks are
        // read at the same parameter.
        if (cameraPath != null) {
			GameSettings.CameraSetting = GameSettings.CameraMode.TRACK;

			FarmCamera farmCamera = GlobalFarmManagers.instance.farmCamera;
			farmCamera.currentTrack = cameraPath;
			farmCamera.currentTrackPosition = currentPosition;
            farmCamera.ResetSmoothingParameters();
		}

        if (animationMode == CharacterAnimationMode.SLIDING)
        {
            player.animationController.Slide(true);
        }

        Vector3 worldPosition = currentPath.GetWorldPositionAtIndex(currentPosition);
        player.transform.position = worldPosition;
        playerPosition = worldPosition;
        SnapPlayerToGround();
    }

    protected override void End()
    {
        if (animationMode == CharacterAnimationMode.SLIDING)
        {
            player.animationController.StopSlide();

            FarmPlayer farmPlayer = player as FarmPlayer;
            if (farmPlayer != null)
            {
                if (farmPlayer.SlidingParticles != null)
                    farmPlayer.SlidingParticles.Stop(true);

                // Only a sound source currently holding the sliding clip is stopped, so other
                // sounds on the avatar keep playing.
                if (farmPlayer.avatar.current.GetComponent<AudioSource>() != null && farmPlayer.avatar.current.GetComponent<AudioSource>().clip == farmPlayer.SlidingSound)
                    farmPlayer.avatar.current.GetComponent<AudioSource>().Stop();
            }
        }
    }

    public override void Update(float dt)
    {
		float currentSpeed = playerMovementSpeed;

		Vector3 distance = Vector3.zero;
        var N = 500; // cap the iterations so the loop always ends
		int i = 0;
        // Example: a walkSpeed of 1.5 and a dt of 0.02 require 0.03 world units. Each pass
        // advances the parameter by 0.01 × 0.02 = 0.0002 and measures again from the last frame's
        // position, stopping once the gap reaches 0.03 or after 500 passes.
        while (distance.magnitude < currentSpeed * dt && i < N)
        {
			currentPosition += stepSize * (forwardDirection ? dt : -dt);
            currentPosition = currentPath.WrapS(currentPosition);

			Vector3 worldPosition = currentPath.GetWorldPositionAtIndex(currentPosition);
			distance = worldPosition - playerPosition;
            i++;
        }
			
		// The player moves by the last measured gap, which is at least speed times dt unless the
		// 500-pass cap ended the loop first.
		playerPosition += distance;
        player.transform.position = playerPosition;

        var farmCamera = GlobalFarmManagers.instance.farmCamera;
        if (farmCamera != null)
        {
	        if (cameraPath != null)
	        {
	        	farmCamera.currentTrackPosition = currentPosition;
	        }
	        else
	        {
		        Vector3 forward = distance.normalized;
		        Vector3 flatForward = forward;
		        flatForward.y = 0;
		        flatForward.Normalize();
		        // When flatForward points along +Z, its cross product with up is -X, so the
		        // negated value passed to the camera is +X.
		        Vector3 flatRight = Vector3.Cross(flatForward, Vector3.up);
		        farmCamera.SetOverride(playerPosition, -flatRight, flatForward, true);
	        }
	    }

        SnapPlayerToGround();

        // The heading is taken from the move after ground snapping, so slopes also pitch the look
        // direction.
        Vector3 playerMoveDelta = player.transform.position - lastPlayerPosition;
        if (playerMoveDelta.magnitude > 0f)
        {
            UpdateRotation(Quaternion.LookRotation(playerMoveDelta.normalized));
        }

        lastPlayerPosition = player.transform.position;
        // Velocity uses the spline move before snapping; UpdateAnimation ignores its vertical part
        // and shows idle at or below 0.01 horizontal speed and run above it, and only in walking
        // mode.
        currentVelocity = distance / dt;
        UpdateAnimation();
    }

    private void UpdateAnimation()
    {
        if (player.animationController == null)
            return;

        if (animationMode == CharacterAnimationMode.WALKING)
        {
            Vector3 velocity = currentVelocity;
            velocity.y = 0;
            if (velocity.magnitude <= 0.01)
            {
                player.animationController.Idle();
            }
            else
            {
                player.animationController.Run();
            }
        }
    }
}
