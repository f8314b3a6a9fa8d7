/*
 * Stores the character name of the configured toy type as a text parameter when executed.
 * Initialization warns when the type is undefined.
 */
using UnityEngine;

public class SetToyTextParamStoryAction : SimpleStoryAction {

	public int parameterIndex;
	public Toys.ToyType toyType;

	public override void InitializeAction(bool repeated)
	{
		base.InitializeAction (repeated);

		if (toyType == Toys.ToyType.undefined) {
			Debug.LogWarning("SetToyTextParamStoryAction has undefined toy type.", this);
		}
	}

	public override void ExecuteAction()
	{
		string toyName = ToyHelper.GetCharacterName (toyType);
		DisplayTextStoryAction.SetStoryParameter (parameterIndex, toyName);
		base.ExecuteAction ();
	}

}
