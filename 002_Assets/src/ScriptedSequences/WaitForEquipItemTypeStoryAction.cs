using UnityEngine;

// A story action that waits equipment to be equipped on the actor. It
// expects a specified amount of items to be equipped on the actor to be
// considered complete.
public class WaitForEquipItemTypeStoryAction : StoryAction
{
    public bool checkPlayer;
    
    // The equipment type to wait for.
    public string equipmentType = string.Empty;
    // CharacterEquip script.
    public CharacterEquip equipment;

    // How many equipments are expected for this action to complete.
    public int equipmentCount = 1;
    
    // If this action should reset any currently equipped items of this type
    // when deinitialized.
    public bool resetEquipment = false;

    private bool checkConditions = false;
    private bool conditionsMet = false;

    public override void InitializeAction(bool repeated)
    {
        if (checkPlayer)
        {
            PlayerManager.SpawnedCharacterInfo characterInfo =
                GlobalFarmManagers.instance.playerManager.GetCurrentActiveCharacter();
            // Assumes an active character exists. Otherwise equipment stays as assigned in the
            // inspector.
            GameObject connectActor = characterInfo.characterObject;
            
            if (connectActor != null)
            {
                equipment = connectActor.GetComponentInChildren<CharacterEquip>();
            }
        }

        conditionsMet = false;
        checkConditions = false;
        
        // Reset all the equipments of this type first to make sure we are
        // expecting the right amount.
        if (equipment != null && equipment.ToyCustomize != null)
        {
            // Items of this type are cleared first, so the count in Update starts from what the
            // player equips during this action.
            equipment.ToyCustomize.UnequipItemsWithType(equipmentType, equipmentCount);
            equipment.Reload();
        }
    }
    
    public override bool IsActionDone()
    {
        return conditionsMet;
    }
    
    public override void ExecuteAction()
    {
        // Polling in Update only begins after execution, so equipment present before then is not
        // counted until the action runs.
        checkConditions = true;
    }
    
    public override void DeinitializeAction(bool reset = false)
    {
        // Un-equip anything equipped when we're done with this action.
        if (resetEquipment && equipment != null && equipment.ToyCustomize != null)
        {
            equipment.ToyCustomize.UnequipItemsWithType(equipmentType, equipmentCount);
            equipment.Reload();
        }

        conditionsMet = false;
        checkConditions = false;

        base.DeinitializeAction(reset);
    }

    private void Update()
    {
        if (checkConditions && equipment != null && equipment.ToyCustomize != null)
        {
            int count = equipment.ToyCustomize.GetItemCountOfType(equipmentType);
            // Re-evaluated every frame, so unequipping can turn it false again. For example, with
            // equipmentCount 2, one item gives false and two or three give true. A count of 0 is
            // met on the first frame after execution.
            conditionsMet = count >= equipmentCount;
        }
    }
}
