/*
 * On execution, passes the configured sound groups to BackgroundSounds under groupName.
 */
using UnityEngine;

public class SetActiveSoundsStoryAction : SimpleStoryAction 
{

	[Tooltip("The sounds to set to active.")]
	public SoundGroup[] sounds;

	[Tooltip("The name of the sound group.")]
	public string groupName = "ambience";

	public override void ExecuteAction()
	{
		base.ExecuteAction ();
		BackgroundSounds.SetActiveAudios (groupName, sounds);
	}

}
