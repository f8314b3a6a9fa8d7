using UnityEngine;

// A story action that waits for a splash to be completed. This is useful for
// waiting until major changes has completed before moving onto the phase of
// the story.
public class WaitForSplashStoryAction : StoryAction
{
    // Internal state.
    private bool isExecuted = false;

    //
    // Functions
    //

    public override void InitializeAction(bool repeated)
    {
        isExecuted = false;
    }

    public override void ExecuteAction()
    {
        isExecuted = true;
    }

    public override bool IsActionDone()
    {
        // If a splash is active when the action executes, the action waits until that splash ends.
        return (isExecuted && !Splash.IsActive);
    }

    public override void DeinitializeAction(bool reset = false)
    {
        isExecuted = false;
        base.DeinitializeAction(reset);
    }
}
