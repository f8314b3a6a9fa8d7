/*
 * Switches the global camera setting to free mode when executed.
 */
using UnityEngine;

public class SetCameraFollowModeStoryAction : SimpleStoryAction {

	public override void ExecuteAction ()
	{
		GameSettings.CameraSetting = GameSettings.CameraMode.FREE;
		base.ExecuteAction ();
	}

}
