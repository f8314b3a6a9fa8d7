using UnityEngine;

/// <summary>
/// Story actions for attaching or taking of the player object for magic voodoo dolls etc.
/// </summary>
public class AttachTransformStoryAction : StoryAction
{
    #region Variables

    /// <summary>
    /// If we are to attach the player.
    /// </summary>
    [Tooltip("If we are to attach the player.")]
    public bool attachPlayer;

    /// <summary>
    /// The transform to attach.
    /// </summary>
    [Tooltip("The transform to attach.")]
    public Transform attachThis;

    /// <summary>
    /// If we are to attach to the player.
    /// </summary>
    [Tooltip("If we are to attach to the player.")]
    public bool attachToPlayer;

    /// <summary>
    /// The transform to attach to.
    /// </summary>
    [Tooltip("The transform to attach to.")]
    public Transform attachTo;

    /// <summary>
    /// The name of the child in the transform to attach to.
    /// </summary>
    [Tooltip("The name of the child in the transform to attach to.")]
    public string attachToChildName = string.Empty;

    /// <summary>
    /// If we are to attach a local offset. Snapping.
    /// </summary>
    [Tooltip("If we are to attach a local offset. Snapping.")]
    public bool attachOffset;

    /// <summary>
    /// The attachment local position.
    /// </summary>
    [Tooltip("The attachment local position.")]
    public Vector3 attachLocalPos = Vector3.zero;

    /// <summary>
    /// The attachment local rotation.
    /// </summary>
    [Tooltip("The attachment local rotation.")]
    public Vector3 attachLocalRot = Vector3.zero;

    /// <summary>
    /// Tracks if we're attached or not.
    /// </summary>
    private bool isAttached;

    /// <summary>
    /// The attach to child transform.
    /// </summary>
    private Transform attachToChild;

    #endregion

    /// <summary>
    /// Initializes story action, currently called when the parent state gets initialized.
    /// </summary>
    /// <param name="repeated">If this action is a repeated one or not.</param>
    public override void InitializeAction(bool repeated)
    {
        // resolve the player for transforms
        if (attachPlayer)
        {
            PlayerManager.SpawnedCharacterInfo character = GlobalFarmManagers.instance.playerManager.GetCurrentActiveCharacter();
            // The player must have an active character when the state initializes. It replaces any
            // transform assigned in the inspector.
            attachThis = character.characterObject.transform;
        }

        if (attachToPlayer)
        {
            PlayerManager.SpawnedCharacterInfo character = GlobalFarmManagers.instance.playerManager.GetCurrentActiveCharacter();
            // Attaching to the player overrides any attachTo assigned in the inspector.
            attachTo = character.characterObject.transform;
        }

        // verify we have transform setup
        if (attachThis == null)
        {
            Debug.LogWarning("AttachTransformStoryAction doesn't have a transform to attach.", this);
        }

        // get the transform we are to attach to
        if (attachTo != null && !string.IsNullOrEmpty(attachToChildName))
        {
            // A child that cannot be found yet is looked up again in ExecuteAction.
            attachToChild = attachTo.Search(attachToChildName);
        }
    }

    /// <summary>
    /// Called when this action should be executed.
    /// </summary>
    public override void ExecuteAction()
    {
        // get the transform we are to attach to if not set yet because object spawn order might be undefined
        if(attachTo != null && attachToChild == null && !string.IsNullOrEmpty(attachToChildName))
        {
            attachToChild = attachTo.Search(attachToChildName);
            if(attachToChild == null)
            {
                Debug.LogWarning("AttachTransformStoryAction could not find child with name: " + attachToChildName, this);
            }
        }

        // do the attach action
        if (attachThis != null)
        {
            // Falls back to attachTo itself when no child name is given or no child was found. If
            // attachTo is also null, the transform is moved to the scene root.
            Transform attachTarget = (attachToChild != null) ? attachToChild : attachTo;
            // Assigning parent keeps the world pose, so only the local values change unless
            // attachOffset applies them below.
            attachThis.parent = attachTarget;

            // attach local offset placement if needed
            if (attachOffset)
            {
                // The offset is applied after parenting, so it is relative to the new parent.
                attachThis.localPosition = attachLocalPos;
                attachThis.localRotation = Quaternion.Euler(attachLocalRot);
            }
        }

        // attached now
        isAttached = true;
    }

    /// <summary>
    /// Evaluates if this story action is done with it's task. The attach is instantaneous, so this should always be true.
    /// </summary>
    /// <returns>True if this story action is done, false otherwise.</returns>
    public override bool IsActionDone()
    {
        return isAttached;
    }

    /// <summary>
    /// Called when this story action should be reset and deinitialized to initial state.
    /// </summary>
    public override void DeinitializeAction(bool reset = false)
    {
        isAttached = false;
        // The cached child is cleared so the next run searches again. The transform itself is not
        // detached here.
        attachToChild = null;

        base.DeinitializeAction(reset);
    }
}
