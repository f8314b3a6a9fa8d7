using UnityEngine;

/// <summary>
/// Story action for setting the interaction events of an actor.
/// </summary>
public class ActorInteractStoryAction : StoryAction
{
    #region Variables

    /// <summary>
    /// The events which we are to set for the interaction.
    /// </summary>
    public UnitInteraction.InteractEvent[] events = new UnitInteraction.InteractEvent[1];

    /// <summary>
    /// If the player is the actor to set interaction for.
    /// </summary>
    public bool actorIsPlayer;

    /// <summary>
    /// The transform of the actor to set interaction for.
    /// </summary>
    public GameObject actor;

    /// <summary>
    /// The actor interaction component to set.
    /// </summary>
    public UnitInteraction actorInteraction;

    /// <summary>
    /// Tracks if the ation has been executed or not, for IsActionDone method.
    /// </summary>
    private bool hasExecuted;
    #endregion

    /// <summary>
    /// Initializes story action, currently called when the parent state gets initialized.
    /// </summary>
    /// <param name="repeated">If this action is a repeated one or not.</param>
    public override void InitializeAction(bool repeated)
    {
        // The flag is cleared on every initialization, so a repeated state must execute again
        // before the action reports done.
        hasExecuted = false;

        // get the local player
        if (actorIsPlayer)
        {
            PlayerManager.SpawnedCharacterInfo character = GlobalFarmManagers.instance.playerManager.GetCurrentActiveCharacter();
            // If there is no active character, the actor stays null and the warning below is
            // logged instead of throwing.
            actor = character != null ? character.characterObject : null;
            // The cached component is dropped so it is looked up again on the current character,
            // which may differ from the last run.
            actorInteraction = null;
        }

        // get interaction component
        if (actorInteraction == null)
        {
            if (actor != null)
            {
                // Searches the actor and all its descendants, and the first match is used.
                actorInteraction = actor.GetComponentInChildren<UnitInteraction>();
            }
            else
            {
                Debug.LogWarning("ActorInteractStoryAction doesn't have an actor or actor interaction assigned.", this);
            }
        }
    }

    /// <summary>
    /// Called when this action should be executed.
    /// </summary>
    public override void ExecuteAction()
    {
        hasExecuted = true;

        // get actor interaction if not yet set
        if (actorInteraction == null && actor != null)
        {
            // Covers an actor that was assigned after InitializeAction ran.
            actorInteraction = actor.GetComponentInChildren<UnitInteraction>();
        }

        // get the actor's interaction component in the child and set the actions
        if (actorInteraction != null)
        {
            // The action counts as done even when no component was found, because hasExecuted is
            // already set.
            actorInteraction.SetInteractionEvents(events);
        }
        else
        {
            Debug.LogWarning("The assigned actor does not have the unit interaction component in it's children.", this);
        }
    }

    /// <summary>
    /// Evaluates if this story action is done with it's task. Setting the events is instantaneous, so this is true once executed.
    /// </summary>
    /// <returns>True if this story action is done, false otherwise.</returns>
    public override bool IsActionDone()
    {
        return hasExecuted;
    }

    /// <summary>
    /// Called when this story action should be reset and deinitialized to initial state.
    /// </summary>
    public override void DeinitializeAction(bool reset = false)
    {
        hasExecuted = false;

        // remove interaction events
        if (actorInteraction != null)
        {
            // Passing null clears the events set in ExecuteAction. This also runs if ExecuteAction
            // never ran.
            actorInteraction.SetInteractionEvents(null);
        }

        base.DeinitializeAction(reset);
    }
}
