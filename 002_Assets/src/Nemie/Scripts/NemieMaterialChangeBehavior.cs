/*
 * Changes a Nemie's material through a ChangeMaterialHelper as soon as the behaviour starts, with
 * an optional sound. On Abort it can stop the change and put back the skinned mesh's original
 * material. It needs no other Nemie and reports UsePhysics as false. The per-frame update is
 * empty, so all of the work happens in Initialize and Abort.
 */
using UnityEngine;

public class NemieMaterialChangeBehavior : NemieBehaviour
{
	public ChangeMaterialHelper changeMaterialHelper;
	public ChangeMaterialHelper.ChangeMethod changeMethod = ChangeMaterialHelper.ChangeMethod.OneShot;
	public float changeMaterialDelay;
	public bool abortChangingAtEnd;
	public AudioClip changeAudio;
	public bool isPassive;
	public bool changeBackToOriginal;
	private Material originalMaterial;
	
	protected override bool RequireOtherNemie
	{
		get
		{
			return false;
		}
	}

	protected override bool UsePhysics
	{
		get
		{
			return false;
		}
	}

	protected override bool PassiveBehaviour
	{
		get
		{
			return isPassive;
		}
	}

	public override void Initialize(Nemie nemie, Nemie[] nemies)
	{
		Initialize(nemie, null, activeTime);
	}
	
	public override void Initialize(Nemie me, Nemie other, float activeTime)
	{
		base.Initialize(me, other, activeTime);
	
		if (changeAudio != null)
 		{
			GlobalCustomSound.PlayClipAtPoint(changeAudio, me.transform.position, 1, 10, 250, 93);
		}
		
		if (changeBackToOriginal)
		{
			var skinnedMesh = me.GetComponentInChildren<SkinnedMeshRenderer>();
			
			// Captured before ChangeMaterial runs, so it holds the material in place when the
			// behaviour started.
			originalMaterial = skinnedMesh.material;
		}
		
		// Pushes this behaviour's method and delay onto the shared helper before each change.
		changeMaterialHelper.changeMethod = changeMethod;
		changeMaterialHelper.changeTime = changeMaterialDelay;
		changeMaterialHelper.ChangeMaterial();
	}

	public override void Abort()
	{
		if (abortChangingAtEnd)
			changeMaterialHelper.AbortChanging();
		
		if (changeBackToOriginal)
		{
			var skinnedMesh = me.GetComponentInChildren<SkinnedMeshRenderer>();
			
			skinnedMesh.material = originalMaterial;
		}
		
		base.Abort();
	}

	protected override void UpdateBehaviour(float dt)
	{
	}
}
