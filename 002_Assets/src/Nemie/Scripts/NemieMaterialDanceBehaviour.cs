/*
 * Adds a material change to a dance. When dancing starts, it plays the optional sound and starts
 * the helper's change with the configured method and delay. When dancing stops, it aborts the
 * change before the base dance cleanup.
 */
using UnityEngine;

public class NemieMaterialDanceBehaviour : NemieDanceBehaviour
{
	public ChangeMaterialHelper changeMaterialHelper;
	public ChangeMaterialHelper.ChangeMethod changeMethod = ChangeMaterialHelper.ChangeMethod.OneShot;
	public float changeMaterialDelay;
	public AudioClip changeAudio;

	protected override void StartDancing()
	{
		base.StartDancing();

		if (changeAudio != null)
 		{
			GlobalCustomSound.PlayClipAtPoint(changeAudio, me.transform.position, 1, 10, 250, 93);
		}

		changeMaterialHelper.changeMethod = changeMethod;
		changeMaterialHelper.changeTime = changeMaterialDelay;
		changeMaterialHelper.ChangeMaterial();
	}
	
	protected override void StopDancing()
	{
		changeMaterialHelper.AbortChanging();

		base.StopDancing();
	}
}
