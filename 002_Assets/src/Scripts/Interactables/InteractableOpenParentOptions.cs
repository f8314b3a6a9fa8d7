using UnityEngine;

public class InteractableOpenParentOptions : InteractibleObject
{
    /// <summary>
    /// A challenge starts only when the lock window is not already open. A tap while it is open
    /// does nothing but still returns true.
    /// </summary>
    public override bool OnPlayerInteraction(GameObject playerObject, Vector3 interactPos)
    {
        // trigger the parent lock challenge
        if (!StorytimeGUIController.instance.ParentLock.isOpen)
        {
            ParentLockWindow.ParentPromptChallenge promptType = ParentLockWindow.RandomChallenge();
            StorytimeGUIController.instance.ParentLock.DisplayParentPrompt(promptType, OpenParentOptionsCallback);
        }

        return true;
    }

    /// <summary>
    /// Passed to the parent prompt as its callback.
    /// </summary>
    void OpenParentOptionsCallback()
    {
        // tell the parent gui to open back into the Options screen
        StorytimeGUIController.instance.Parents.parentOptions.DisplayWindow();
    }
}
