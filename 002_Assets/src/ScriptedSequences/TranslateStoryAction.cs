/*
 * Snaps an actor's position and rotation onto a target transform, or a named child of it, when the
 * action executes. InitializeAction settles the actor, replacing it with the active player
 * character when actorIsPlayer is set, and looks up the child once. ExecuteAction then copies
 * either world or local values.
 */
using UnityEngine;

// A story action that translates an actor instantly to a new location. Can
// be used to simulate locomotion.
public class TranslateStoryAction : SimpleStoryAction
{
    [Tooltip("If we are to translate the player.")]
    public bool actorIsPlayer = false;
	[Tooltip("The transform of the actor to translate.")]
	public Transform actor;
	[Tooltip("The transform to translate to.")]
	public Transform translateTo;
    [Tooltip("The name of the child to translate to.")]
    public string translateToChildName = string.Empty;
    [Tooltip("If we are to locate the local transform rather than world transform.")]
    public bool localTranslate;
    /// <summary>
    /// Filled only at initialization, when a child name is given; ExecuteAction prefers it over
    /// translateTo.
    /// </summary>
    private Transform translateToChild;

    //
    // Functions
    //

    public override void InitializeAction(bool repeated)
    {
        base.InitializeAction(repeated);

        if (actorIsPlayer)
        {
            PlayerManager.SpawnedCharacterInfo characterInfo =
             GlobalFarmManagers.instance.playerManager.GetCurrentActiveCharacter();
            actor = characterInfo.characterObject.transform;
        }

        if (actor == null)
        {
            Debug.LogWarning("TranslateAction does not have an actor to translate.", this);
        }
        
        if (translateTo != null)
        {
            if (!string.IsNullOrEmpty(translateToChildName))
            {
                translateToChild = translateTo.Search(translateToChildName);
            }
        }
        else
        {
            Debug.LogWarning("TranslateAction does not have a transform to translate to.", this);
        }
    }

    public override void ExecuteAction()
    {
        base.ExecuteAction();

        if (actor != null && translateTo != null)
        {
            // A TrackFollower on the actor is switched off before the move and is not switched
            // back on here.
            TrackFollower tf = actor.GetComponent<TrackFollower>();
            if (tf != null && tf.enabled)
            {
                tf.enabled = false;
                Debug.Log("Automatically disabled track follower in TranslateStoryAction.", this);
            }

            Transform translatedTransform = translateToChild != null ? translateToChild : translateTo;
            // Local mode copies localPosition and localRotation as raw values, so the result
            // matches the target's world pose only when both share the same parent space.
            if (localTranslate)
            {
                actor.localPosition = translatedTransform.localPosition;
                actor.localRotation = translatedTransform.localRotation;
            }
            else
            {
                actor.position = translatedTransform.position;
                actor.rotation = translatedTransform.rotation;
            }
        }
    }
}
