/*
 * Sets an animator trigger, a bool, or both, and reports not done for waitTime seconds, after
 * which Update clears the bool. With waitTime 0 it becomes done on the next Update; with waitTime
 * 2 it holds back an InteractableTrigger interaction for about two seconds.
 */
using UnityEngine;

public class TriggerPlayAnimation : BaseTrigger
{
    public Animator animator;
    public string animatorTriggerName = string.Empty;
    public string animatorBoolName = string.Empty;
    public float waitTime = 0f;

    bool isPlaying = false;
    float waitTimer = 0f;

    protected override void OnTriggered()
    {
        // trigger the animation?
        if (animator != null)
        {
            if (!string.IsNullOrEmpty(animatorTriggerName))
            {
                animator.SetTrigger(animatorTriggerName);
            }

            if (!string.IsNullOrEmpty(animatorBoolName))
            {
                animator.SetBool(animatorBoolName, true);
            }
        }

        // isPlaying is set even without an animator, so the wait still applies.
        isPlaying = true;
        waitTimer = waitTime;
    }

    void Update()
    {
        if (isPlaying)
        {
            waitTimer -= Time.deltaTime;

            if (waitTimer <= 0f)
            {
                isPlaying = false;

                // turn off the animation?
                if (animator != null && !string.IsNullOrEmpty(animatorBoolName))
                {
                    animator.SetBool(animatorBoolName, false);
                }
            }
        }
    }

    public override bool IsTriggerDone()
    {
        return !isPlaying;
    }
}
