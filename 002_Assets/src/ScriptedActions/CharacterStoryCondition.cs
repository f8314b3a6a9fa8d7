/*
 * Records once, at initialization, whether the player's active character is characterType (or,
 * with anythingBut, is not), and reports that stored answer until deinitialized.
 */
using UnityEngine;

// A story condition that checks the player's active character type when it
// is initialized.
public class CharacterStoryCondition : StoryCondition
{
    public Toys.ToyType characterType;
    public bool anythingBut;
    
    private bool isTrue;

    public override void InitializeCondition()
    {
        base.InitializeCondition();

        // Stays false when there is no player manager or no active character, so the condition
        // fails in both modes, even with anythingBut set.
        isTrue = false;
        
        PlayerManager playerManager = GlobalFarmManagers.instance.playerManager;
        if (playerManager != null)
        {
            PlayerManager.SpawnedCharacterInfo characterInfo = playerManager.GetCurrentActiveCharacter();
            if (characterInfo != null)
            {
                if (anythingBut)
                {
                    isTrue = (characterInfo.characterType != characterType);
                }
                else
                {
                    isTrue = (characterInfo.characterType == characterType);
                }
            }
        }
    }
    
    public override bool IsConditionMet()
    {
        return isTrue;
    }

    public override void DeinitializeCondition()
    {
        isTrue = false;
        base.DeinitializeCondition();
    }
}
