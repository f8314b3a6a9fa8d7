/*
 * A condition met only while the configured key is held down; initializing it logs an error.
 */
using UnityEngine;

public class DebugWaitKeyCondition : StoryCondition
{
	public KeyCode keyCode;

	public override void InitializeCondition()
	{
		Debug.LogError("DebugWaitKeyCondition is still being used!", this);

		base.InitializeCondition();
	}

	public override bool IsConditionMet()
	{
		return Input.GetKey(this.keyCode);
	}
}
