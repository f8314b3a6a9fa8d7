/*
 * Repeatedly triggers a material change through a ChangeMaterialHelper. Each update adds dt to a
 * timer. When the timer reaches playTime it resets, plays the optional sound at the nemie, and
 * pushes changeMethod and changeTime into the helper before calling ChangeMaterial. With a
 * playTime of 0 this happens every update. Abort stops the helper.
 */
using UnityEngine;

public class NemieQuicklyChangeMaterialBehaviour : NemieBehaviour 
{
	public ChangeMaterialHelper changeMaterialHelper;
	public ChangeMaterialHelper.ChangeMethod changeMethod = ChangeMaterialHelper.ChangeMethod.OneShot;
	public float changeTime = 0;
	public float playTime = 0;
	public AudioClip changeAudio;
	private float timer = 0;
	
	protected override bool RequireOtherNemie { get { return false; } }
			
	public override void Initialize (Nemie nemie, Nemie[] nemies)
	{
		Initialize(nemie, null, activeTime);
	}

	protected override void UpdateBehaviour (float dt)
	{
		timer += dt;
		if (timer >= playTime) {	
			timer = 0;
		if(changeAudio != null){
				GlobalCustomSound.PlayClipAtPoint(changeAudio, me.transform.position, 1f, 10f, 250f, 93, 1f, "global");
			}
			changeMaterialHelper.changeMethod = changeMethod;
			changeMaterialHelper.changeTime = changeTime;
			changeMaterialHelper.ChangeMaterial();
		}	
	}
	
	public override void Abort ()
	{
		changeMaterialHelper.AbortChanging();
		base.Abort();
	}
}
