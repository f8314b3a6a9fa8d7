/*
 * Keeps playing randomly chosen animations on an actor until every finished condition is met.
 * Update counts a timer down. At zero it cancels the previous animation, picks another with
 * Utility.Random and waits for that animation's time plus waitBetweenAnimations. Each animation is
 * either an emote, played through PlayerAnimationControl, or an Animator parameter set as a bool
 * or trigger. The loop only stops when IsActionDone is polled and finds all conditions met. It
 * then cancels the running animation.
 */
using UnityEngine;
public class RepeatAnimationsStoryAction : StoryAction
{
    /// <summary>
    /// An emote is used when a PlayerAnimationControl exists and animEmote is not Undefined.
    /// Otherwise animParamName is set true as a bool, or fired as a trigger, and undone the same
    /// way on abort.
    /// </summary>
    [System.Serializable]
    public class Animation
    {
        public string animParamName;
        public bool animParamIsBool;
        public EmoteIDs animEmote;
        public float animTime;
    }

    public StoryCondition[] finishedConditions;
    public bool actorIsPlayer;
    public Animator actorAnimator;
    public GameObject actorObject;
    public Animation[] animations;

    public float waitBetweenAnimations = 1.0f;

    private bool hasExecuted = false;
    private bool isExecuting = false;
    private float animTimer = 0;
    private PlayerAnimationControl playerAnim;

    /// <summary>
    /// A value of -1 means nothing is playing, so AbortCurrentAnimation does nothing. The index is
    /// passed by reference to Utility.Random.
    /// </summary>
    private int currentAnimation = -1;

    public override void InitializeAction(bool repeated)
    {
        hasExecuted = false;
        isExecuting = false;

        if (actorIsPlayer) {
            PlayerManager.SpawnedCharacterInfo playerInfo = GlobalFarmManagers.instance.playerManager.GetCurrentActiveCharacter();
            if (playerInfo != null) {
                actorObject = playerInfo.characterObject;
                actorAnimator = actorObject.GetComponentInChildren<Animator>();
                playerAnim =  actorObject.GetComponentInChildren<PlayerAnimationControl>();
            }
        }

        if (actorAnimator == null && actorObject == null) {
            Debug.LogWarning("RepeatAnimationsStoryAction doesn't have an actor set up.", this);
        }

        // Null entries are only warned about. IsActionDone skips them, so they count as met.
        for (int i = 0; i < finishedConditions.Length; i++) {
            if (finishedConditions[i] == null) {
                Debug.LogWarning("RepeatAnimationsStoryAction has finished condition set to null at index "+i, this);
            }
        }
    }

    public override void ExecuteAction()
    {
        hasExecuted = true;
        isExecuting = true;
        // The timer starts at the full wait, so the first animation starts only after
        // waitBetweenAnimations, 1 second by default.
        animTimer = waitBetweenAnimations;
        currentAnimation = -1;

        if (playerAnim == null && actorObject != null) {
            playerAnim = actorObject.GetComponentInChildren<PlayerAnimationControl>();
        }

        if (actorAnimator == null && actorObject != null) {
            actorAnimator = actorObject.GetComponentInChildren<Animator>();
            if (actorAnimator == null) {
                Debug.LogWarning("RepeatAnimationsStoryAction couldn't find animator on actor object.", this);
            }
        }
    }

    protected void Update() {

        if (ActionActive && hasExecuted && isExecuting) {
            
            animTimer -= Time.deltaTime;
            
            if (animTimer <= 0) 
            {
                AbortCurrentAnimation();
                // The index left in currentAnimation is the one AbortCurrentAnimation cancels on
                // the next pass.
                Animation animation = Utility.Random(animations, ref currentAnimation);
                
                // For example, animTime 2 with the default wait of 1 gives 3 seconds before the
                // next pick.
                animTimer = animation.animTime + waitBetweenAnimations;

                if (playerAnim != null && animation.animEmote != EmoteIDs.Undefined) 
                {
                    // Only the Dancing emote is looped; other emotes play once.
                    bool loop = animation.animEmote == EmoteIDs.Dancing;

                    playerAnim.PerformEmote(animation.animEmote, loop);
                } 
                else if (actorAnimator != null) 
                {
                    // A bool parameter stays true until AbortCurrentAnimation sets it false. A
                    // trigger is reset there instead.
                    if (animation.animParamIsBool == true) {
                        actorAnimator.SetBool(animation.animParamName, true);
                    } 
                    else {
                        actorAnimator.SetTrigger(animation.animParamName);
                    }
                }
            }
        }
    }

    private void AbortCurrentAnimation() {
        if (currentAnimation != -1) {
            
            RepeatAnimationsStoryAction.Animation animation = animations[currentAnimation];
            if (playerAnim != null && animation.animEmote != EmoteIDs.Undefined) 
            {
                playerAnim.CancelEmote();
            } 
            else if (actorAnimator != null) 
            {
                if (animation.animParamIsBool == true) {
                    actorAnimator.SetBool(animation.animParamName, false);
                } 
                else {
                    actorAnimator.ResetTrigger(animation.animParamName);
                }
            }

        }
    }

    /// <summary>
    /// Polling has side effects: once all conditions hold, the loop stops and the current animation
    /// is cancelled. With an empty condition array, the first poll after execution already returns
    /// true.
    /// </summary>
    public override bool IsActionDone() 
    {
        if (hasExecuted) 
        {
            bool doneWaiting = true;

            for (int i = 0; i < finishedConditions.Length; i++) {
                if (finishedConditions[i] != null && !finishedConditions[i].IsConditionMet()) {
                    doneWaiting = false;
                    break;
                }
            }

            if (doneWaiting) {
                isExecuting = false;
                AbortCurrentAnimation();
                // The index is cleared so a later poll does not cancel the same animation again.
                currentAnimation = -1;
            }

            return doneWaiting;
        }

        //We haven't had the chance to execute yet.
        return false;
    }

    public override void DeinitializeAction(bool reset = false)
    {
        hasExecuted = false;
        isExecuting = false;
        base.DeinitializeAction(reset);
    }
}
