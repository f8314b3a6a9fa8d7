using UnityEngine;

/// <summary>
/// Triggers an interaction on the given interactable.
/// </summary>
public class ActivateInteractableStoryAction : SimpleStoryAction
{
    public InteractibleObject interactable;
    
    public override void ExecuteAction()
    {
        base.ExecuteAction();
        
        // A null interactable is skipped without a warning.
        if (interactable != null)
        {
            interactable.FakeInteraction();
        }
    }
}
