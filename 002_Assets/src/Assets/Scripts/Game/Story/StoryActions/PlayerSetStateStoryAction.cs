/*
 * Switches the active character's FarmPlayer state machine to an empty or idle state, chosen by
 * playerState. The action counts as done as soon as ExecuteAction has run.
 */
using UnityEngine;
public class PlayerSetStateStoryAction : StoryAction
{
    public enum States 
    {
        Empty,
        Idle
    }

    public States playerState = States.Idle;

    private bool isTriggered = false;

    private FarmPlayer playerCharacter;

    public override void InitializeAction(bool repeated) 
    {
        PlayerManager.SpawnedCharacterInfo playerInfo = GlobalFarmManagers.instance.playerManager.GetCurrentActiveCharacter();
        if (playerInfo != null && playerInfo.characterObject != null) {
            playerCharacter = playerInfo.characterObject.GetComponentInChildren<FarmPlayer>();
        }

        isTriggered = false;
    }

    public override void ExecuteAction() 
    {
        if (playerCharacter != null) {
            switch (playerState) {
                case States.Empty:
                    playerCharacter.stateMachine.SetNewState(new FarmPlayerEmpty());
                    break;
                case States.Idle:
                    playerCharacter.stateMachine.SetNewState(new FarmPlayerIdle(null));
                    break;
            }
        }

        // The flag is set even when no FarmPlayer was found. A missing player never blocks the
        // story; the state change is just skipped.
        isTriggered = true;
    }

    public override bool IsActionDone() 
    {
        return isTriggered;
    }

    public override void DeinitializeAction(bool reset = false)
    {
        isTriggered = false;
        base.DeinitializeAction(reset);
    }
}
