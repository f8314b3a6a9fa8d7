/*
 * Stores a localized string as a DisplayTextStoryAction parameter. The string is picked by the
 * index in indexVariable, or is the only string when no variable is set. An out-of-range index
 * stores "NOT_FOUND" and logs a warning.
 */
using UnityEngine;

public class SetTextParamStoryAction : SimpleStoryAction
{
    public int parameterIndex;
    public string[] strings;
    public IntStoryVariable indexVariable;

    public override void InitializeAction(bool repeated)
    {
        base.InitializeAction(repeated);

        if (indexVariable == null && strings.Length > 1) {
            Debug.LogWarning("SetOtherParamStoryAction requires an index variable.", this);
        }
    }

    public override void ExecuteAction()
    {
        if (indexVariable != null) {
            int index = indexVariable.value;
            if (index >= 0 && index < strings.Length) {
                string text = Localization.LT(strings[index]);
                DisplayTextStoryAction.SetStoryParameter(parameterIndex, text);
            }
            else {
                DisplayTextStoryAction.SetStoryParameter(parameterIndex, "NOT_FOUND");
                Debug.LogWarning("Index " + index + " was out of range of strings!", this);
            }
        }
        else if (strings.Length == 1) {
            // Without an index variable, only a one-string list sets the parameter. With zero or
            // several strings, nothing is stored.
            string text = Localization.LT(strings[0]);
            DisplayTextStoryAction.SetStoryParameter(parameterIndex, text);
        }

        base.ExecuteAction();
    }
}
