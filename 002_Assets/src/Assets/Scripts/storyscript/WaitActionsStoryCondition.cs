using UnityEngine;

public class WaitActionsStoryCondition : StoryCondition
{
	public StoryAction[] actions;
	public int waitForCount = 1;

	public override Color SchemeColor
	{
		get
		{
			return new Color(0.7f, 1.0f, 0.11f);
		}
	}

	/// <summary>
	/// waitForCount is clamped to the action count so it stays reachable; 5 with 3 actions becomes
	/// 3. The clamp writes back to the serialized field.
	/// </summary>
	public override void InitializeCondition()
	{
		// Make sure we don't wait for weird stuff
		this.waitForCount = Mathf.Clamp(this.waitForCount, 0, this.actions.Length);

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
		// A waitForCount of 0 still needs one done action, because the count is only checked after
		// an increment. Empty or all-null actions never meet it.
		int doneCount = 0;

		for (int i = 0; i < this.actions.Length; i++)
		{
			// Check if this one is done
			if (this.actions[i] != null && this.actions[i].IsActionDone())
			{
				doneCount++;

				// We waited for all the actions we needed to wait for, so we're done
				if (doneCount >= this.waitForCount)
				{
					return true;
				}
			}
		}

		return false;
	}

	public override bool EvaluateErrors()
	{
		// We don't even wait for any actions
		if (this.waitForCount <= 0)
		{
			return true;
		}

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
