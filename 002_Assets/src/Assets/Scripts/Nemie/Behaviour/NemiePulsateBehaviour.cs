/*
 * Adds a scale pulse and optional particles to the base dance. StartDancing records the current
 * scale as the rest size. Each update lerps between that size and size times pulsateAmount along a
 * sine curve: t is 0 at the start, reaches 1 when DanceT·pulsatePeriod hits 0.5, and repeats every
 * whole step. StopDancing restores the rest scale.
 */
using UnityEngine;

public class NemiePulsateBehaviour : NemieDanceBehaviour 
{
	private bool isPulsating = false;
	public float pulsateAmount = 0.2f;
	public float pulsatePeriod = 1f;
	public bool pulsate = true;
	public bool particles = true;
	
	private Vector3 standardScale = Vector3.zero;
	
	protected override void StartDancing()
	{
		base.StartDancing();
		isPulsating = pulsate;
		standardScale = transform.localScale;
        
        if(particles)
        {
            me.NemieParticles(true);
        }
	}
	
	protected override void StopDancing()
	{
        if(particles)
        {
		    me.NemieParticles(false);
        }

        isPulsating = false;
		
		transform.localScale = standardScale;

        base.StopDancing();
	}

    protected override void UpdateBehaviour(float dt)
    {
		base.UpdateBehaviour(dt);

		if(isPulsating)
		{
			float t = Mathf.Sin(DanceT*pulsatePeriod*2*Mathf.PI + (1.5f * Mathf.PI)) * 0.5f + 0.5f;
			
			transform.localScale = Vector3.Lerp(standardScale, standardScale * pulsateAmount, t);
		}
    }
}
