/*
 * Moves the active character along a Track by putting its FarmPlayer state machine into a
 * FarmPlayerTrack state built from the inspector settings. Initialization finds the FarmPlayer
 * and, if no track is assigned, looks for a Track among this object's children. IsActionDone only
 * reports trackCompleted. ExecuteAction sets it at once when there is no player, and
 * TrackCompleted sets it when given the player this action moves.
 */
using UnityEngine;

public class PlayerMovementStoryAction : StoryAction
{
    public Track followTrack;
    public float movementSpeed = 1.0f;
    public bool movementControlledAnimations = true;
    public bool movementControlledRotation = true;
    public bool constantSpeed = false;
    public bool snapToGround = true;
    public float snappingDistance = 3.0f;
    public bool startWithRunning = false;

    private FarmPlayer playerCharacter;

    private bool trackCompleted = false;

    public override void InitializeAction(bool repeated) 
    {
        PlayerManager.SpawnedCharacterInfo playerInfo = GlobalFarmManagers.instance.playerManager.GetCurrentActiveCharacter();
        if (playerInfo != null && playerInfo.characterObject != null) {
            playerCharacter = playerInfo.characterObject.GetComponentInChildren<FarmPlayer>();
        }

        // The child search only runs while the field is null. A track found once stays assigned
        // for later runs.
        if (followTrack == null) {
            followTrack = gameObject.GetComponentInChildren<Track>();

            if (followTrack == null) {
                Debug.LogError("PlayerMovementStoryAction require track to follow.", this);
            }
        }
        trackCompleted = false;
    }

    public override void ExecuteAction()
    {
        trackCompleted = false;
        // With no player the action marks itself complete, so the story does not wait on a track
        // that never starts.
        if (playerCharacter == null) {
            Debug.LogError("PlayerMovementStoryAction has no active FarmPlayer to move.", this);
            trackCompleted = true;
            return;
        }
        playerCharacter.stateMachine.SetNewState(new FarmPlayerTrack(followTrack, 
            gameObject,
            movementSpeed, 
            movementControlledAnimations, 
            movementControlledRotation, 
            constantSpeed, 
            snapToGround, 
            snappingDistance, 
            startWithRunning));
    }

    public override bool IsActionDone() 
    {
        return trackCompleted;
    }

    private void TrackCompleted(FarmPlayer player) 
    {
        // Completions reported for any other FarmPlayer are ignored. Repeat reports for this
        // player change nothing.
        if (playerCharacter == player && !trackCompleted) {
            trackCompleted = true;
        }
    }

    public override void DeinitializeAction(bool reset = false)
    {
        base.DeinitializeAction(reset);
    }
}
