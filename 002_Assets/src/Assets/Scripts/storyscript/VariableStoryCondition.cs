/*
 * Wraps one IntStoryVariable.Condition as a story condition and warns at initialization when its
 * variable is unset; in that case it is never met.
 */
using UnityEngine;

public class VariableStoryCondition : StoryCondition
{
	public IntStoryVariable.Condition condition;

	public override Color SchemeColor
	{
		get
		{
			return new Color(1.0f, 0.7f, 0.11f);
		}
	}

	public override void InitializeCondition()
	{
		base.InitializeCondition();

		// Setup check
		if (!this.condition.VerifySetup())
		{
			Debug.LogWarning("The VariableStoryCondition is not correctly setup!", this);
		}
	}

	public override bool IsConditionMet()
	{
		return this.condition.IsTrue();
	}
}
