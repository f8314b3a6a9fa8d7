/*
 * Combines other conditions with a logical OR: IsConditionMet returns true at the first non-null
 * sub-condition that is met, so an empty list is never met. Null entries are skipped there and
 * warned about at initialization. A null entry or an empty list makes EvaluateErrors report a
 * setup error.
 */
using UnityEngine;

public class OrElseStoryCondition : StoryCondition
{
	[Tooltip("Any of these conditions returning true will generate a true value on this condition.")]
	public StoryCondition[] conditions;

	public override void InitializeCondition()
	{
		base.InitializeCondition();

		// Control for missing or null conditions
		for (int i = 0; i < this.conditions.Length; i++)
		{
			if (this.conditions[i] == null)
			{
				Debug.LogWarning("OrElseStoryCondition has condition that is null on index " + i, this);
			}
		}
	}

	public override bool IsConditionMet()
	{
		for (int i = 0; i < this.conditions.Length; i++)
		{
			if (this.conditions[i] != null && this.conditions[i].IsConditionMet())
			{
				return true;
			}
		}

		return false;
	}

	public override bool EvaluateErrors()
	{
		if (base.EvaluateErrors())
		{
			return true;
		}

		// We don't have enough conditions
		if (this.conditions.Length == 0)
		{
			return true;
		}

		// One of the conditions is null
		for (int i = 0; i < this.conditions.Length; i++)
		{
			if (this.conditions[i] == null)
			{
				return true;
			}
		}

		return false;
	}
}
