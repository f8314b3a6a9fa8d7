/*
 * Plays a particle system and its children when the behaviour starts, and stops it on Abort unless
 * stopAtAbort is off.
 */
using UnityEngine;

public class NemieParticlesBehaviour : NemieDanceBehaviour
{
	public ParticleSystem particleSystem;
	public bool stopAtAbort = true;

	public override void Initialize(Nemie me, Nemie other, float activeTime)
	{
		base.Initialize(me, other, activeTime);
		
		particleSystem.Play(true);
	}

	public override void Abort()
	{
		if (stopAtAbort)
			particleSystem.Stop();
			
		base.Abort();
	}
}
