using UnityEngine;

/// <summary>
/// Actions to run an emote on a player (activates the emote bubble).
/// </summary>
public class EmoteStoryAction : StoryAction
{
	public MCEmoteIDs emoteID;
	public bool disableAfterTime;
	public float disableTime;
	public bool playerIsParent;
	public GameObject parent;

	private float disableTimer;
	private bool doneDisplaying;
	private bool executedEmote;
	/// <summary>
	/// Virtual function to invoke explicitl zero (or more)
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
		doneDisplaying = false;
		executedEmote = false;
		
		// When the player is the parent, the parent is looked up again on every initialize so it
		// follows the character active at that moment. If no character is active, the previously
		// assigned parent is kept.
		if (playerIsParent) {
			PlayerManager.SpawnedCharacterInfo current;
			
			current = GlobalFarmManagers.instance.playerManager.GetCurrentActiveCharacter();
			if (current != null) {
				parent = current.characterObject;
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
		CharacterEmote emoteHandler;
		
		if (parent != null) {
			emoteHandler = parent.GetComponentInChildren<CharacterEmote>();
			if (emoteHandler != null) {
				// Undefined works as a clear request: it hides the bubble instead of showing an
				// emote.
				if (emoteID != MCEmoteIDs.Undefined) {
					emoteHandler.ActivateEmoteIcon();
					emoteHandler.SetEmote(emoteID);
				} else {
					emoteHandler.DeactivateEmoteIcon();
				}
			}
		}
		// The countdown restarts on every execute, so executing again shows the emote for the full
		// disableTime again.
		doneDisplaying = false;
		disableTimer = 0;
		executedEmote = true;
	}

	void Update()
	{
		// The countdown runs only after an execute and only when auto-hide is on. Once
		// doneDisplaying is set it stops until the next execute.
		if (executedEmote && disableAfterTime && !doneDisplaying) {
			disableTimer += Time.deltaTime;
			if (disableTimer >= disableTime) {
				if (parent != null) {
					CharacterEmote emoteHandler;
					emoteHandler = parent.GetComponentInChildren<CharacterEmote>();
					if (emoteHandler != null) {
						emoteHandler.DeactivateEmoteIcon();
					}
				}
				doneDisplaying = true;
			}
		}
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
		if (parent != null) {
			// Passing true also searches inactive children, so the icon is destroyed even when its
			// object has been deactivated.
			CharacterEmote emote = parent.GetComponentInChildren<CharacterEmote>(true);
			if (emote != null) emote.DestroyEmoteIcon();
		}
		doneDisplaying = false;
		executedEmote = false;
		disableTimer = 0f;
		base.DeinitializeAction(reset);
	}
	/// <summary>
	/// Determines whether this <see cref="T:EmoteStoryAction"/> is
	/// action done.
	/// </summary>
	/// <returns><c>true</c> if this instance is action done; otherwise,
	/// <c>false</c>.</returns>
	public override bool IsActionDone()
	{
		// Without auto-hide the action is done right after execute. With it, the action is done
		// only once Update has counted past disableTime.
		return executedEmote && (doneDisplaying || !disableAfterTime);
	}

	/// <summary>
	/// Virtual function to invoke explicitly resetting the
	/// one (or more) times all actable components on the
	/// instances and respective descendants (rather than
	/// just one), in order to reset their action status to
	/// beginning standby (or perform other reset procedures)
	/// of the action routine.
	/// </summary>
	public override void ResetExecute()
	{
		if (parent != null) {
			CharacterEmote emote = parent.GetComponentInChildren<CharacterEmote>(true);
			if (emote != null) emote.DeactivateEmoteIcon();
		}
		
		base.ResetExecute();
	}
}
