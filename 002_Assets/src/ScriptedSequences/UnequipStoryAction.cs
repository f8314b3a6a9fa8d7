using UnityEngine;

// A story action that atttempts to unequip an actor's current character.
public class UnequipStoryAction : SimpleStoryAction
{
    public bool playerEquipment;
    public bool unequipAll = true;

    // A CharacterEquip script that performs the actual equipping.
    public CharacterEquip equipment;
    // Alternative method of finding the CharacterEquip script. Attempts to
    // find the CharacterEquip script on the actor.
    public GameObject actor;
    // List of equipment slots to un-equip all.
    public string[] unequipSlots;

    //
    // Functions
    //

    public override void InitializeAction(bool repeated)
    {
        base.InitializeAction(repeated);

        // Player equipment takes priority. The actor search below is only a fallback when nothing
        // was found.
        if (playerEquipment)
        {
            PlayerManager.SpawnedCharacterInfo characterInfo =
             GlobalFarmManagers.instance.playerManager.GetCurrentActiveCharacter();
            if (characterInfo != null)
            {
                equipment = characterInfo.characterObject.GetComponentInChildren<CharacterEquip>();
            }
        }

        if (equipment == null && actor != null)
        {
            equipment = actor.GetComponentInChildren<CharacterEquip>();
        }
        // This warns only when both are missing. An actor without a CharacterEquip is reported
        // later, in ExecuteAction.
        if (equipment == null && actor == null)
        {
            Debug.LogWarning("UnequipStoryAction requires equipment set up!", this);
        }

        // unequipSlots must be non-null whenever unequipAll is false.
        if (!unequipAll && unequipSlots.Length == 0)
        {
            Debug.LogWarning("UnequipStoryAction doesn't unequip anything right now.", this);
        }
    }

    public override void ExecuteAction()
    {
        base.ExecuteAction();

        // The lookup is retried at execution in case the component appeared after initialization.
        if (equipment == null && actor != null)
        {
            equipment = actor.GetComponentInChildren<CharacterEquip>();
            if (equipment == null)
            {
                Debug.LogWarning("Unable to find CharacterEquip component on actor!", this);
            }
        }

        if (equipment != null && equipment.ToyCustomize != null)
        {
            if (unequipAll)
            {
                equipment.ToyCustomize.UnequipAll();
                // Reload follows every customization change so the character reflects the new
                // equipment.
                equipment.Reload();
            }
            else
            {
                // Un-equip the list of slots.
                for (int i = 0; i < unequipSlots.Length; i++)
                {
                    // Each entry is processed separately, so a type listed twice is unequipped
                    // twice.
                    equipment.ToyCustomize.UnequipItemsWithType(unequipSlots[i], 1);
                }

                equipment.Reload();
            }
        }
    }
}
