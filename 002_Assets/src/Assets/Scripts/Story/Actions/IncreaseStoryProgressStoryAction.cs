/*
 * Steps the storytime GUI progress bar once per execution.
 */
using UnityEngine;

public class IncreaseStoryProgressStoryAction : SimpleStoryAction
{
	public override void ExecuteAction()
	{
		base.ExecuteAction();
		StorytimeGUIController.instance.ProgressBar.IncreaseValue();
	}
}
