/*
 * Opens or closes the current player character's eyes through its PlayerAnimationControl when
 * executed, and reopens them when deinitialized. If no player object is assigned, the active
 * character from the player manager is used. Once found, that object stays in the field for later
 * runs. The animation control is looked up at initialization, and again at execution if it was
 * still missing.
 */
using UnityEngine;
public class PlayerEyesStoryAction : SimpleStoryAction
{
    public GameObject playerObject;
    public bool eyesOpen = true;

    private PlayerAnimationControl playerAnim;

    public override void InitializeAction(bool repeated)
    {
        if (playerObject == null) 
        {
            PlayerManager.SpawnedCharacterInfo playerInfo = GlobalFarmManagers.instance.playerManager.GetCurrentActiveCharacter();
            if (playerInfo != null) playerObject = playerInfo.characterObject;
        }

        if (playerObject != null) {
            playerAnim = playerObject.GetComponentInChildren<PlayerAnimationControl>();
        }

        base.InitializeAction(repeated);
    }

    public override void ExecuteAction() 
    {
        if (playerAnim == null && playerObject != null) {
            playerAnim = playerObject.GetComponentInChildren<PlayerAnimationControl>();
        }

        if (playerAnim != null) {
            if (eyesOpen) playerAnim.OpenEyes();
            else playerAnim.CloseEyes();
        }
        else {
            Debug.LogWarning("Unable to find player animation control on player object!", this);
        }

        base.ExecuteAction();
    }

    public override void DeinitializeAction(bool reset = false)
    {
        // Eyes are reopened whether eyesOpen was true or false, so a closed-eyes state does not
        // outlast the action.
        if (playerAnim != null) {
            playerAnim.OpenEyes();
        }
        base.DeinitializeAction(reset);
    }
}
