using UnityEngine;

public class HideTextStoryAction : StoryAction
{
	private bool isTriggered;

	/// <summary>
	/// Virtual function to invoke explicit zero (or more)
	/// times, all actable components on the instances
	/// and their respective descendants (rather than just one).
	/// Typical imaginable use cases include initializing actions
	/// multiple times based on some certain conditions and so on.
	/// 
	/// NOTE: Currently, don't know which parameters to apply for
	/// virtual interface.
	/// </summary>
	public override void InitializeAction(bool repeated)
	{
		// This is cleared on every initialize so a repeated run isn't reported done before it
		// executes.
		isTriggered = false;
	}

	/// <summary>
	/// Virtual function to invoke explicitly one (or more)
	/// times all actable components on the instances and their
	/// respective descendants (rather than just one), in order
	/// to execute their own action routines.
	/// </summary>
	public override void ExecuteAction()
	{
		// All texts are hidden through the shared StoryTextController instance, so the action
		// finishes in this call.
		isTriggered = true;
		//Hide all the texts
		StoryTextController.instance.HideAll();
	}
	/// <summary>
	/// Determines whether this <see cref="T:HideTextStoryAction"/> is
	/// action done.
	/// </summary>
	/// <returns><c>true</c> if this instance is action done; otherwise,
	/// <c>false</c>.</returns>
	public override bool IsActionDone()
	{
		// This stays true from execute until deinitialize.
		return isTriggered;
	}

	/// <summary>
	/// Virtual function to invoke explicitly one (or more)
	/// times all actable components on the instances and the
	/// respective descendants (rather than just one, for each
	/// instance), in order to reset their action status to the
	/// standby state.
	/// </summary>
	/// <param name="reset">If set to <c>true</c> reset.</param>
	public override void DeinitializeAction(bool reset = false)
	{
		isTriggered = false;
		
		base.DeinitializeAction(reset);
	}
}
