using UnityEngine;

public class HideGameStoryAction : StoryAction
{
	public bool hideObjectIsPlayer;
	public Transform hideObject;

	public bool useHideVariable;
	public IntStoryVariable hideIndexVariable;
	public Transform[] hideLocations;

	private bool isHiding;

	/// <summary>
	/// Virtual function to invoke explicit zero (or more)
	/// times, all actable components on the instances
	/// and their respective descendants (rather than just one).
	/// Typical imaginable use cases include initializing actions
	/// multiple times based on some certain conditions and so on.
	/// 
	/// NOTE: Currently, don't know which parameters to apply for
	/// virtual interface.
	/// </summary>
	public override void InitializeAction(bool repeated)
	{
		isHiding = false;
		
		// The player is resolved again on each initialize. With no active character, hideObject
		// becomes null and the error below is logged.
		if (hideObjectIsPlayer) {
			PlayerManager.SpawnedCharacterInfo current;
			
			current = GlobalFarmManagers.instance.playerManager.GetCurrentActiveCharacter();
			hideObject = current != null ? current.characterObject.transform : null;
		}
		
		if (hideObject == null) {
			Debug.LogError("HideGameStoryAction doesn't have an actor to hide.", this);
		}
		// A missing variable is only a warning. A random index still works but isn't stored, and
		// with useHideVariable the index stays 0.
		if (hideIndexVariable == null) {
			Debug.LogWarning("HideGameStoryAction doesn't have a hide index variable set.", this);
		}
		// These checks only log; ExecuteAction still runs afterwards.
		if (hideLocations.Length == 0) {
			Debug.LogError("HideGameStoryAction does not have any hide locations set!", this);
		} else {
			for (int i = 0; i < hideLocations.Length; ++i) {
				if (hideLocations[i] == null) {
					Debug.LogError("HideGameStoryAction has hide location that is null at index " + i + "!", this);
				}
			}
		}
	}

	/// <summary>
	/// Virtual function to invoke explicitly one (or more)
	/// times all actable components on the instances and their
	/// respective descendants (rather than just one), in order
	/// to execute their own action routines.
	/// </summary>
	public override void ExecuteAction()
	{
		isHiding = true;
		// This default of the first location is used when the variable is meant to be read but
		// isn't set.
		int hideIndex = 0;
		
		if (useHideVariable == true) {
			if (hideIndexVariable != null) {
				hideIndex = hideIndexVariable.value;
			}
		} else {
			// Hide the selected character at random
			hideIndex = Random.Range(0, hideLocations.Length);
			if (hideIndexVariable != null) {
				// Store the hide location so that we might reference it later
				hideIndexVariable.value = hideIndex;
			}
		}
		
		// Only hide if we have a valid hide object
		if (hideObject != null) {
			// Try to disable the track follower
			TrackFollower follower = hideObject.GetComponent<TrackFollower>();
			if (follower != null) {
				// The follower is turned off before the move and is never re-enabled by this
				// action.
				follower.enabled = false;
			}
			
			// Move the hide object to the correct hide location
			Transform hideLocation = hideLocations[hideIndex];
			if (hideLocation != null) {
				hideObject.position = hideLocation.position;
				hideObject.rotation = hideLocation.rotation;
			}
		}
	}
	/// <summary>
	/// Determines whether this <see cref="T:HideGameStoryAction"/> is
	/// action done.
	/// </summary>
	/// <returns><c>true</c> if this instance is action done; otherwise,
	/// <c>false</c>.</returns>
	public override bool IsActionDone()
	{
		// The move happens at once, so the action is done as soon as ExecuteAction has run.
		return isHiding;
	}

	/// <summary>
	/// Virtual function to invoke explicitly one (or more)
	/// times all actable components on the instances and the
	/// respective descendants (rather than just one, for each
	/// instance), in order to reset their action status to the
	/// standby state.
	/// </summary>
	/// <param name="reset">If set to <c>true</c> reset.</param>
	public override void DeinitializeAction(bool reset = false)
	{
		isHiding = false;
		
		base.DeinitializeAction(reset);
	}
}
