/*
 * Performs an equip dance and, when the dance starts, puts the other Nemies passed in to sleep for
 * sleepTime. Each sleeper's behaviour gets this behaviour's particle and ground settings.
 */
using UnityEngine;

public class NemieLullabyBehaviour : NemieEquipDanceBehaviour
{
	public GameObject othersSleepingParticles;
	public float distanceFromGround;

	public float sleepTime = 4.0f;
	public bool othersFallToGround = true;
	public LayerMask groundLayers = Physics.DefaultRaycastLayers;

	protected override bool RequireOtherNemie
	{
		get
		{
			return false;
		}
	}
	
	Nemie[] nemiesToSleep;
	
	public override void Initialize(Nemie nemie, Nemie[] nemies)
	{
		// Covers moving out and back, the dance, and half a second of slack; for example,
		// movementTime 1 and danceTime 3 give 5.5 s.
		activeTime = movementTime * 2.0f + danceTime + 0.5f;
		
		Initialize(nemie, null, activeTime);

		nemiesToSleep = nemies;
	}
	
	protected override void StartDancing()
	{
		base.StartDancing();

		for (int i = 0; i < nemiesToSleep.Length; i++)
		{
			// Null entries and busy Nemies are skipped.
			if (nemiesToSleep[i] != null && !nemiesToSleep[i].IsBusy)
			{	
				NemieSleepBehaviour nb = nemiesToSleep[i].GetOrAddComponent<NemieSleepBehaviour>();
				nb.sleepingParticles = othersSleepingParticles;
				nb.fallToGround = othersFallToGround;
				nb.groundLayers = groundLayers;
				nb.distanceFromGround = distanceFromGround;
				nb.Initialize(nemiesToSleep[i], me, sleepTime);
			}
		}
	}
	
	protected override void StopDancing()
	{
		// Drops the group so a later run does not reuse it.
		nemiesToSleep = null;
		
		base.StopDancing();
	}
}
