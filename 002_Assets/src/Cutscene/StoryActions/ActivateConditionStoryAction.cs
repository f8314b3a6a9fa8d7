using UnityEngine;

public class ActivateConditionStoryAction : StoryAction
{

    public BoolStoryCondition condition;
    public bool isForced = true;
    private bool isActivated;

    public override void InitializeAction(bool repeated)
    {
        // Reset on every initialization so that a repeated run waits for ExecuteAction again.
        isActivated = false;
        if (condition == null)
        {
            Debug.LogWarning("ActivateConditionStoryAction needs a condition set!", this);
        }
    }

    public override void ExecuteAction()
    {
        if (condition != null)
        {
            if (!condition.Activate(isForced))
            {
                Debug.LogWarning("Failed to set condition to true!", this);
            }
        }
        // The action completes on this call even when the condition is null or Activate fails;
        // failures are only logged.
        isActivated = true;
    }

    public override bool IsActionDone()
    {
        return isActivated;
    }

    public override void DeinitializeAction(bool reset = false)
    {
        isActivated = false;
        base.DeinitializeAction(reset);
    }

    public override bool EvaluateErrors()
    {
        if (condition == null)
        {
            // We don't know for sure if the error is in this or the parent class, but 99.9% of the situations the
            // parent never returns true so for performance sake we're doing it this way
            return true;
        }
        return base.EvaluateErrors();
    }

}
