/*
 * Sets the active player character's animation in one step. InitializeAction finds the FarmPlayer
 * under the current active character and caches its PlayerAnimationControl and that control's
 * Animator. ExecuteAction first applies the chosen base state. It then performs an emote, fires an
 * animator trigger or cancels an emote, and the action is done immediately.
 */
using UnityEngine;

public class PlayerAnimateStoryAction : StoryAction {
    public string animationTriggerName = string.Empty;
    public EmoteIDs emoteID = EmoteIDs.Undefined;
    public bool emoteLoop = false;
    /// <summary>
    /// UNDEFINED matches no switch case, so with it only the emote or trigger step runs.
    /// </summary>
    public enum PlayerAnimationState { SITTING, IDLE, WALKING, RUNNING, SLIDING, SLIDING_NOSMOKE, UNDEFINED };
    public PlayerAnimationState AnimationState = PlayerAnimationState.UNDEFINED;
    Animator playerAnimator;
    PlayerAnimationControl playerAnimationControl;
    bool triggered;

    public override Color SchemeColor {
        get {
            return new Color(0.84f, 0.11f, 1);
        }
    }

    public override void InitializeAction(bool repeated) {
        FarmPlayer player = null;
        PlayerManager.SpawnedCharacterInfo currentActiveCharacter = GlobalFarmManagers.instance.playerManager.GetCurrentActiveCharacter();
        if (currentActiveCharacter != null) {
            GameObject playerObject = currentActiveCharacter.characterObject;
            if (playerObject != null) {
                player = playerObject.GetComponentInChildren<FarmPlayer>();
            }
        }
        if (player != null) {
            playerAnimationControl = player.animationController;
            if (playerAnimationControl == null) {
                Debug.LogError("PlayerAnimateAction player need PlayerAnimationControl component");
                // Returning here leaves playerAnimator unset, so ExecuteAction skips the emote and
                // trigger step.
                return;
            }
            playerAnimator = playerAnimationControl.animator;
        } else {
            Debug.LogError("Couldn't find player object");
        }
    }

    public override void ExecuteAction() {
        switch(AnimationState) {
            case PlayerAnimationState.IDLE:
                playerAnimationControl.Idle();
                break;
            case PlayerAnimationState.SITTING:
                playerAnimationControl.Sit();
                break;
            case PlayerAnimationState.WALKING:
                playerAnimationControl.Walk();
                break;
            case PlayerAnimationState.RUNNING:
                playerAnimationControl.Run();
                break;
            case PlayerAnimationState.SLIDING:
                playerAnimationControl.Slide(true);
                break; 
            case PlayerAnimationState.SLIDING_NOSMOKE:
                playerAnimationControl.Slide(false);
                break;
        }
        // A defined emote takes priority over the trigger name, and with neither, any running
        // emote is cancelled. This whole step requires the cached animator.
        if (playerAnimator != null) {
            if (emoteID != EmoteIDs.Undefined) {
                playerAnimationControl.PerformEmote(emoteID, emoteLoop);
            } else if (animationTriggerName.Length > 0) {
                playerAnimator.SetTrigger(animationTriggerName);
            } else {
                playerAnimationControl.CancelEmote();
            }
        }
        // The action counts as done right after execution; it does not wait for the animation to
        // play.
        triggered = true;
    }

    public override bool IsActionDone() {
        return triggered;
    }

    public override void DeinitializeAction(bool reset = false) {
		triggered = false;
        base.DeinitializeAction(reset);
	}
}
