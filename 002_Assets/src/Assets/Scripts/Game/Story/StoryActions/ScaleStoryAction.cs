/*
 * Scales the actor's localScale toward a goal over scaleTime, shaped by scaleCurve, in LateUpdate.
 * In additive mode the goal is targetScale multiplied into a running currentScale. That value is
 * recorded from the actor on the first, non-repeated initialization. Repeated runs therefore
 * compound: starting at (1,1,1) with target (2,2,2) gives 2, then 4.
 */
using UnityEngine;

public class ScaleStoryAction : StoryAction
{
    public bool actorIsPlayer;
    public Transform actor;
    public Vector3 targetScale = Vector3.one;
    public float scaleTime = 1.0f;
    public AnimationCurve scaleCurve = AnimationCurve.EaseInOut(0,0,1,1);

    [SerializeField]
    private bool additiveScaling = false;
    private bool startScaling = false;
    private bool scalingDone = false;
    private float timer = 0;

    private Vector3 startScale = Vector3.zero;
    private Vector3 currentScale = Vector3.zero;

    public override void InitializeAction(bool repeated)
    {
        startScaling = false;
        scalingDone = false;
        if (actorIsPlayer) {
            PlayerManager.SpawnedCharacterInfo playerInfo = GlobalFarmManagers.instance.playerManager.GetCurrentActiveCharacter();
            actor = playerInfo != null ? playerInfo.characterObject.transform : null;
        }

        if (actor == null) {
            Debug.LogWarning("ScaleStoryAction doesn't have an actor to scale.", this);
        } else if (!repeated) {
            // The scale is only captured when the action is not repeated. Repeats build on the
            // last goal, not on a fresh reading of the actor.
            currentScale = actor.localScale;
        }
    }

    public override void ExecuteAction()
    {
        startScaling = true;
        timer = 0;
        // With zero or negative time, targetScale is applied at once as given, whatever
        // additiveScaling says.
        if (scaleTime <= 0.0f) {
            scalingDone = true;
            actor.localScale = targetScale;
        } else {
            scalingDone = false;
            // The lerp starts from the actor's scale at execution time, wherever it ended up.
            startScale = actor.localScale;
            if (additiveScaling) {
                currentScale = Vector3.Scale(currentScale, targetScale);
            } else {
                currentScale = targetScale;
            }
        }
    }

    protected void LateUpdate()
    {
        if (ActionActive && startScaling && !scalingDone) 
        {
            timer += Time.deltaTime;
            scalingDone = timer >= scaleTime;

            if (!scalingDone) {                
                float percent = timer / scaleTime;
                actor.localScale = Vector3.Lerp(startScale, currentScale, scaleCurve.Evaluate(percent));
            }
            else 
            {
                // The last frame evaluates the curve at 1 instead of overshooting. With the
                // default EaseInOut(0,0,1,1), the actor lands exactly on currentScale.
                actor.localScale = Vector3.Lerp(startScale, currentScale, scaleCurve.Evaluate(1.0f));
            }       
        }
    }

    public override bool IsActionDone()
    {
        return startScaling && scalingDone;
    }

    public override void DeinitializeAction(bool reset = false)
    {
        startScaling = false;
        scalingDone = false;
        timer = 0;
        base.DeinitializeAction(reset);
    }
}
