/*
 * Checks an IntStoryVariable assignment's setup at initialization and applies it on execution.
 */
using UnityEngine;

public class SetVariableStoryAction : SimpleStoryAction {

	public IntStoryVariable.Assignment varAssignment;

	public override void InitializeAction(bool repeated)
	{
		base.InitializeAction (repeated);
		varAssignment.VerifySetup (this);
	}

	public override void ExecuteAction()
	{
		base.ExecuteAction ();
		varAssignment.Assign ();
	}

    /// <summary>
    /// A fixed color that this action type reports through SchemeColor.
    /// </summary>
    public override Color SchemeColor {
        get {
            return new Color(0.7f, 0.11f, 1.0f);
        }
    }

}
