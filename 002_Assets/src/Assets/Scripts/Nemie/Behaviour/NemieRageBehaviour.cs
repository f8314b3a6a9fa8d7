using UnityEngine;

/// <summary>
/// Grows the nemie by targetScale while it turns to the camera, holds for rageTime, then shrinks
/// back. It also blows nearby nemies away.
/// </summary>
public class NemieRageBehaviour : NemieBehaviour {
    private Vector3 originalScale = Vector3.one;
	
	public Vector3 targetScale = Vector3.one;
    public float scaleUpTime = 1.5f;
    public float rageTime = 4f;
    public float scaleDownTime = 1.5f;
    private float elapsedTime = 0f;
    private Quaternion startRotation = Quaternion.identity;
	public AudioClip roarAudio;
    private ChangeMaterialHelper chm = null;
	private Camera mainCamera;

	protected override bool RequireOtherNemie { 
		get { return false; }
	}

	public float rageForce = 50f;

    protected override bool UsePhysics { 
		get { return false; }
	}

	public override bool AbortedByCollision
    {
        get
        {
            return false;
        }
    }

	private Nemie[] blowAwayNemies;
	
	public override void Initialize (Nemie nemie, Nemie[] nemies)
	{
		// Stored before the call so the three-argument Initialize can see them.
		blowAwayNemies = nemies;
		// The active time covers all three phases. With the defaults, 1.5 + 4 + 1.5 = 7.
		Initialize(nemie, null, scaleUpTime + rageTime + scaleDownTime);
	}

	public override void Initialize (Nemie me, Nemie other, float activeTime)
	{
		base.Initialize(me, other, activeTime);

		me.PhysicsActive = false;
		
		originalScale = me.transform.localScale;
		
		//roar!
		if(roarAudio != null)
        {
            GlobalCustomSound.PlayClipAtPoint(roarAudio, me.transform.position, 1f, 10f, 250f, 93, 1f, "global");
        }
		
        chm = me.GetComponentInChildren<ChangeMaterialHelper>();
        
        if(chm != null)
        {
            chm.changeMethod = ChangeMaterialHelper.ChangeMethod.RandomOverTime;
            // The material keeps changing through the grow and hold phases.
            chm.changeTime = rageTime + scaleUpTime;
            chm.ChangeMaterial();
        }

		startRotation = me.transform.rotation;
		
		mainCamera = GlobalFarmManagers.instance.farmCamera.camera;
		
		elapsedTime = 0f;

		if(blowAwayNemies != null)
		{
			//for all objects add blow away behaviour
			for(int i = 0; i < blowAwayNemies.Length; i++)
			{
				// Nemies that are already busy are left alone.
				if(blowAwayNemies[i] != null && !blowAwayNemies[i].IsBusy)
				{
					NemieWindBlowAwayBehavior blowAway = blowAwayNemies[i].gameObject.GetOrAddComponent<NemieWindBlowAwayBehavior>();				
                
					blowAway.Initialize(blowAwayNemies[i], me, rageTime);
                
					Vector3 forceDir = blowAwayNemies[i].transform.position - me.transform.position;
					forceDir = forceDir.normalized;
					//raise towards top a bit so that nemies that are on the same level will still fly away
					forceDir.y += 0.5f;
					// Renormalized after the lift. A horizontal (1, 0, 0) becomes about (0.89,
					// 0.45, 0); times rageForce 50 that gives about (44.7, 22.4, 0).
					forceDir = forceDir.normalized;
					
					blowAway.windVector = forceDir * rageForce;
				}
			}
		}
	}
	

	
	protected override void UpdateBehaviour (float dt)
	{
		float totalTime = scaleUpTime + rageTime;
		
		elapsedTime += Time.deltaTime;
		
		// Between scaleUpTime and totalTime nothing changes, so the grown scale and rotation hold.
		if (elapsedTime < scaleUpTime)
		{	
			//We are still within the time to scale up
			float t = elapsedTime / scaleUpTime;
			
			// Make sure the time is between 0 and 1
			t = Mathf.Clamp(t, 0f, 1f);
			
			//Build up the target scale
			Vector3 scale = new Vector3(originalScale.x * targetScale.x, originalScale.y * targetScale.y, originalScale.z * targetScale.z);
			
			//Lerp it with the scale factor and our current time, then apply it to the object
			Vector3 newScale = Vector3.Lerp(originalScale, scale, t);
			// targetScale multiplies each axis. An original of (1, 1, 1) with targetScale (2, 3,
			// 2) grows to (2, 3, 2).
			me.transform.localScale = newScale; 
			
			//Look At!
			//Turn the object to look at the main camera as it grows
			
			
			Quaternion targetRotation = Quaternion.LookRotation(mainCamera.transform.position - transform.position);
			transform.rotation = Quaternion.Lerp(startRotation, targetRotation, t);
		}
		else if (elapsedTime > totalTime ) 
		{
			//Handle time outside of the window
			
			//Fish out how long we have been scaling DOWN
			float timeElapsedScaleDown = (elapsedTime - totalTime);
			
			//Get a ratio
			float t = timeElapsedScaleDown / scaleDownTime;
			
			//Build up the target scale
			Vector3 currentScale = new Vector3(originalScale.x * targetScale.x, originalScale.y * targetScale.y, originalScale.z * targetScale.z);
			
			
			//Lerp it with the scale factor and our current time, then apply it to the object
			Vector3 newScale = Vector3.Lerp( currentScale, originalScale, t);
			// t is not clamped here, but Vector3.Lerp clamps it, so after scaleDownTime the scale
			// stays at originalScale.
			me.transform.localScale = newScale; 
			
			//Turn the object to look at the main camera as it shrinks
			Quaternion targetRotation = Quaternion.LookRotation(mainCamera.transform.position - transform.position);
			transform.rotation = Quaternion.Lerp(targetRotation, startRotation, t);
		}
	}

	public override void Abort ()
	{
		me.PhysicsActive = true;
		// Restores the size even if the rage is cut short.
		me.transform.localScale = originalScale;
        base.Abort();
    }
}
