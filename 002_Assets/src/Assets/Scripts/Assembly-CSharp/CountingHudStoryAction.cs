using UnityEngine;

public class CountingHudStoryAction : SimpleStoryAction
{
    //Number to show if a variable is not assigned.
    public int number;

    //Optional variable to get the number displayed from.
    public IntStoryVariable numberVariable;

    //Retrieved when the action is initialized.
    private CountingHudNumber countingHud;

    public override void InitializeAction(bool repeated)
    {
        countingHud = StorytimeGUIController.instance.CountingNumber;
        base.InitializeAction(repeated);
    }

    public override void ExecuteAction()
    {
        if (countingHud != null) {
            // The variable, when assigned, overrides the fixed number. Without a HUD nothing is
            // shown, but the action still executes.
            int num = numberVariable != null ? numberVariable.value : number;
            countingHud.ShowNumber(num);
        }

        base.ExecuteAction();
    }
}
