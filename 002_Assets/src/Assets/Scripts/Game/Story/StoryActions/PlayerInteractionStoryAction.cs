/*
 * On execution, adds the configured BoolStoryConditions to the interactionActivates list of the
 * active character's FarmPlayer. On deinitialization, it removes them again from the same
 * FarmPlayer.
 */
using UnityEngine;
using System.Collections.Generic;
public class PlayerInteractionStoryAction : SimpleStoryAction
{
    public BoolStoryCondition[] conditions;

    private FarmPlayer farmPlayer;

    public override void ExecuteAction() 
    {
        if (conditions != null && conditions.Length > 0)
        {
            PlayerManager.SpawnedCharacterInfo playerInfo = GlobalFarmManagers.instance.playerManager.GetCurrentActiveCharacter();
            farmPlayer = (playerInfo != null && playerInfo.characterObject != null) ? playerInfo.characterObject.GetComponent<FarmPlayer>() : null;
            if (farmPlayer != null) {
                farmPlayer.interactionActivates.AddRange(conditions);
            }
            else {
                Debug.LogWarning("Unable to find farm player in PlayerInteractionStoryAction.", this);
            }
        }

        base.ExecuteAction();
    }

    public override void DeinitializeAction(bool reset = false)
    {
        // farmPlayer is only set by ExecuteAction when conditions is non-empty. If execution found
        // no player, nothing is removed here.
        if (farmPlayer != null) {
            foreach (BoolStoryCondition condition in conditions) {
                farmPlayer.interactionActivates.Remove(condition);
            }
        }
        base.DeinitializeAction(reset);
    }
}
