/*
 * Story action that finishes as soon as it runs. IsActionDone is true once ExecuteAction has been
 * called, and false again after initialize or deinitialize.
 */
using UnityEngine;

public abstract class SimpleStoryAction : StoryAction
{
    private bool hasExecuted = false;

    public override void InitializeAction(bool repeated)
    {
        // Nothing special for the simple story actions..
        hasExecuted = false;
    }

    public override void ExecuteAction()
    {
        hasExecuted = true;
    }

    public override bool IsActionDone()
    {
        return hasExecuted;
    }

    public override void DeinitializeAction(bool reset = false)
    {
        hasExecuted = false;
        base.DeinitializeAction(reset);
    }
}
