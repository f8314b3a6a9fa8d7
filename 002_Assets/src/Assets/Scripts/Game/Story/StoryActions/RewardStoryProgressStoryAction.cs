/*
 * When executed, adds one unit of the dino-food resource and saves resources. The action then
 * reports done once rewardTime seconds have passed while it is active.
 */
using UnityEngine;
public class RewardStoryProgressStoryAction : StoryAction
{
    private const string DinoFoodResource = "dino-food";

    public float rewardTime = 2.0f;
    private bool hasRewarded = false;
    private float rewardTimer = 0.0f;

    public override void InitializeAction(bool repeated)
    {
        hasRewarded = false;
    }

    public override void ExecuteAction()
    {
        hasRewarded = false;
        rewardTimer= 0.0f;

        GameResources.AddResource (DinoFoodResource, 1, int.MinValue, int.MaxValue);
        GameResources.SaveResources ();
    }

    public override bool IsActionDone()
    {
        return hasRewarded;
    }

    public override void DeinitializeAction(bool reset = false)
    {
        hasRewarded = false;
        base.DeinitializeAction(reset);
    }

    void Update()
    {
        if (ActionActive && !hasRewarded) {
            rewardTimer += Time.deltaTime;
            // The comparison is strict. With the default 2.0, the action finishes on the first
            // frame after more than 2 seconds have built up.
            if (rewardTimer > rewardTime) {
                hasRewarded = true;
            }
        }
    }
}
