/// <summary>
/// Makes Action Area able to automatically move forward to next action.
/// </summary>
public class ActivateAutoForwardStoryAction : SimpleStoryAction
{
    private bool couldAutoForward;

    public override void ExecuteAction()
    {
        base.ExecuteAction();

        // Remember the previous flag so DeinitializeAction restores it instead of leaving
        // auto-forward switched on.
        couldAutoForward = parentActionArea.canAutoForward;
        parentActionArea.canAutoForward = true;
    }

    public override void DeinitializeAction(bool reset = false)
    {
        // If this runs without a prior ExecuteAction, the stored default of false is written back.
        parentActionArea.canAutoForward = couldAutoForward;
        
        base.DeinitializeAction(reset);
    }
}
