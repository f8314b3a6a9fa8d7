using UnityEngine;
using System.Collections;
using Storytime;

/// <summary>
/// A player transition area. Where the player goes on a pre-set path.
/// </summary>
public class PlayerTransitionArea : PlayerActionArea
{
	[Tooltip("The camera.")]
	public FarmCamera Camera;

	[Tooltip("The track that the player will follow.")]
	public Track TransitionAreaPath;

	[Tooltip("The track that the camera will follow.")]
	public Track CameraPath;

	[Tooltip("The audio played when transitioning forwards.")]
	public AudioClip audioForward;

	[Tooltip("The audio played when transitioning backwards.")]
	public AudioClip audioBackward;

    private FarmPlayer playerInArea = null;
    private bool transitionStarted = false;
    public bool slide = false;
    private bool transitionForward = true;

    /// <summary>
    /// If this transition is currently being transitioned by the player.
    /// </summary>
    public bool IsInTransition { get { return transitionStarted; } }

    /// <summary>
    /// If the transition is going forward or not.
    /// </summary>
    public bool IsTransitionForward { get { return transitionForward; } set { transitionForward = value; } }

	/// <summary>
	/// Starts the transition with the given player.
	/// </summary>
	/// <param name="player">Player.</param>
	/// <param name="transitionForward">If transitioning forward.</param>
	public void StartTransition(FarmPlayer player, bool transitionForward)
	{
		playerInArea = player;
		if (TransitionAreaPath != null)
		{
			// Replaces any existing camera targets with this player only.
			Camera.Targets = new FarmCamera.CameraTarget[1];
            Camera.Targets[0] = new FarmCamera.CameraTarget(player.transform, 1f, true);

            player.SetPath(TransitionAreaPath, transitionForward, CameraPath, slide);

            // If this is a cinema transition area, then track camera motion along the given path
            // If it's a regular transition area, just use a rail camera to follow player
            if (CameraPath != null)
            {
                GameSettings.CameraSetting = GameSettings.CameraMode.TRACK;
                Camera.currentTrackPosition = 0f;
                Camera.currentTrack = CameraPath;
                Camera.ResetSmoothingParameters();              
            }
            else
            {
                GameSettings.CameraSetting = GameSettings.CameraMode.RAIL;                
            }

            // Mark transition flags
            transitionStarted = true;
            this.transitionForward = transitionForward;
        }

        // The audio plays whether or not a path was assigned.
        if (transitionForward)
		{
			if (audioForward != null)
            {
                GlobalCustomSound.Play2DClip(audioForward, Vector3.zero, 1f, "global");
            }
		}
		else
		{
			if (audioBackward != null)
            {
				GlobalCustomSound.Play2DClip(audioBackward, Vector3.zero, 1f, "global");
            }
		}
	}

    /// <summary>
    /// Enters the area. Negates the smoothing of teh camera if teleported.
    /// </summary>
    /// <param name="teleported">If the player teleported in.</param>
    public override void EnterArea(bool teleported)
    {
        // base.EnterArea has already started the transition and set the track. The snap below
        // overrides any smoothing toward that start.
        base.EnterArea(teleported);            

        // If teleporting, player camera should also teleport to the way back, and not smooth out
        if (teleported)
        {
            FarmCamera cam = GlobalFarmManagers.instance.farmCamera;
            cam.ResetSmoothingParameters();            

            // Position the camera as well
            if (CameraPath != null)
            {
                // Places the camera at the start of the camera path (index 0), whatever the travel
                // direction.
                cam.transform.position = CameraPath.GetWorldPositionAtIndex(0f);
                cam.transform.rotation = CameraPath.GetWorldRotationAtIndex(0f);
            }
        }
    }

	/// <summary>
	/// Called when the player enters this area.
	/// </summary>
	/// <param name="fromPrevious">If set to <c>true</c> the player is entering from the previous area (true by default).</param>
	/// <param name="fastForward">If the area is restoring from the game, was pressed while busy with a scene, this functions as to immediately end certain things, like dialog and correct answers, and just proceed to advance the story clock.</param>
    protected override void OnEnterArea(bool fromPrevious, bool fastForward)
	{
        // Move the player to the entry position
        PlayerManager.SpawnedCharacterInfo player = GlobalFarmManagers.instance.playerManager.GetCurrentActiveCharacter();
        if (player == null)
        {
            return;
        }

        FarmPlayer farmController = player.characterObject.GetComponent<FarmPlayer>();
        if (farmController != null)
        {            
            // Entering from the previous area means travelling forward along the path, so
            // fromPrevious becomes the direction.
            StartTransition(farmController, fromPrevious);
        }
    }

	/// <summary>
	/// Called when the player exits this area going to the next or the previous one.
	/// </summary>
	/// <param name="toNext">If set to <c>true</c> to next, otherwise to previous.</param>
	protected override IEnumerator OnExitArea(bool toNext)
	{
        // Check if the player is still stuck in the track
		if (playerInArea != null && transitionStarted && !playerInArea.CurrentPathDone() && !GlobalFarmManagers.instance.map.IsTeleporting)
		{
			if (TransitionAreaPath != null)
			{
				Vector3 endPosition = toNext ? TransitionAreaPath.path[TransitionAreaPath.path.Length - 1].position : TransitionAreaPath.path[0].position;

				RaycastHit hit;
				// The ray starts 3 units above the path end and reaches 6 units down, so it finds
				// ground within 3 units above or below that point.
				if (Physics.Raycast(endPosition + new Vector3(0f, 3f, 0f), Vector3.down, out hit, 6f, GameSettings.GroundMask))
				{
					// Fade player
					while (!ScreenFade.FadeOut())
					{
						yield return null;
					}
					while (!ScreenFade.IsFaded)
					{
						yield return null;
					}

					// Set player position	
					playerInArea.transform.position = hit.point;
                    // The fade-in runs as its own coroutine, so the exit finishes without waiting
                    // the 0.2 seconds.
                    StartCoroutine(FadeInScreen(0.2f));
                }
            }
            // Forces idle even when no ground was hit, so the player is released from the path.
            playerInArea.stateMachine.SetNewState(new FarmPlayerIdle(null));
        }

		// Clearing these stops Update from triggering another area change.
		playerInArea = null;
		transitionStarted = false;
        transitionForward = true;
	}

    private IEnumerator FadeInScreen(float waitTime)
    {
        yield return new WaitForSeconds(waitTime);
        ScreenFade.FadeIn();
    }

	/// <summary>
	/// Update.
	/// </summary>
    private void Update()
    {
        // Fires every frame once the path is done. Repeat calls are ignored while IsExiting is
        // set, and OnExitArea clears the state.
        if (playerInArea != null && transitionStarted && playerInArea.CurrentPathDone())
        {
            if (transitionForward)
            {
                EnterNextArea();
            }
            else
            {
                EnterPreviousArea();
            }         
        }     
    }    

    /// <summary>
    /// Gets the beginning or ending position if needed.
    /// </summary>
    /// <param name="start">True to get the position of the starting position, false to get the position of the ending position.</param>
    /// <param name="position">Out. position</param>
    /// <param name="rotation">Out. rotation</param>
    /// <returns>True if set in the out variable position/rotation, false if not possible to determine (no path or no track)</returns>
    public override bool GetEndPosition(bool start, out Vector3 position, out Quaternion rotation)
    {
        if (TransitionAreaPath != null && TransitionAreaPath.path != null && TransitionAreaPath.path.Length > 0)
        {
            // Start gives the first node, otherwise the last. With 5 nodes the end index is 4.
            int index = start ? 0 : TransitionAreaPath.path.Length - 1;
            Transform t = TransitionAreaPath.path[index];
            position = t.position;
            rotation = t.rotation;
            return true;
        }

        position = Vector3.zero;
        rotation = Quaternion.identity;
        return false;
    }
}
