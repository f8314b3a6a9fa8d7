/*
 * Met while none of the listed actions is both active and unfinished, so it is false whenever any
 * of them is running. Null entries are skipped by the check, warned about at initialization, and
 * reported as errors by EvaluateErrors.
 */
using UnityEngine;

public class NotWhenActionsRunStoryCondition : StoryCondition
{
	public StoryAction[] actions;

	public override void InitializeCondition()
	{
		base.InitializeCondition();

		for (int i = 0; i < this.actions.Length; i++)
		{
			if (this.actions[i] == null)
			{
				Debug.LogWarning("BeforeActionsStoryCondition has action at index " + i + " set to null!", this);
			}
		}
	}

	public override bool IsConditionMet()
	{
		for (int i = 0; i < this.actions.Length; i++)
		{
			if (this.actions[i] != null && this.actions[i].ActionActive && !this.actions[i].IsActionDone())
			{
				return false;
			}
		}

		return true;
	}

	public override bool EvaluateErrors()
	{
		for (int i = 0; i < this.actions.Length; i++)
		{
			if (this.actions[i] == null)
			{
				return true;
			}
		}

		return base.EvaluateErrors();
	}
}
