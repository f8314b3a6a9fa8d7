/*
 * Makes a Nemie chase another through the air by easing its rigidbody toward a point just short of
 * the target while turning to face it. The array overload picks a random target and, depending on
 * otherFleeState, gives that target a flee behaviour aimed back at the hunter. Within
 * CatchedDistance, CatchedOther runs once per hunt and each behaviour in behavioursWhenCloseing is
 * started once with the target. Collisions between the pair are off until Abort.
 */
using UnityEngine;

public class NemieHuntBehaviour : NemieBehaviour
{
	public enum OtherNemieState
	{
		Nothing,
		Flee,
		RandomFlee,
	}

	public NemieBehaviour[] behavioursWhenCloseing;
	public bool nemieTrailActive = false;

	protected NemieBehaviour otherFleeing;
	public OtherNemieState otherFleeState = OtherNemieState.RandomFlee;
	
	private const float MinHuntDistance = 0.5f;
	private const float RotationSpeed = 200.0f;
	private const float HuntSmoothTime = 0.5f;
	private const float CatchedDistance = 1.5f;

	private bool alreadyCatched;
	private bool isClosed;

	/// <summary>
	/// Holds SmoothDamp state between frames. Initialize resets it so a new hunt does not inherit
	/// the last one's speed.
	/// </summary>
	private Vector3 smoothVel = Vector3.zero;

	public override void Initialize(Nemie nemie, Nemie[] nemies)
	{
		Nemie other = nemies.Random();
		
		Initialize(nemie, other, activeTime);
		
		otherFleeing = null;
		
		switch (otherFleeState)
		{
			case OtherNemieState.Flee:
				otherFleeing = other.gameObject.GetOrAddComponent<NemieFleeBehaviour>();
				break;
				
			case OtherNemieState.RandomFlee:
				otherFleeing = other.gameObject.GetOrAddComponent<NemieRandomFleeBehaviour>();
				break;
		}

		if (otherFleeing != null)
		{
			otherFleeing.Initialize(other, nemie, activeTime);
		}
	}
	
	public override void Initialize(Nemie me, Nemie other, float activeTime)
	{
		base.Initialize(me, other, activeTime);
		
		me.NemieTrail(nemieTrailActive);
		
		alreadyCatched = false;
		isClosed = false;
		smoothVel = Vector3.zero;
		
		me.IgnoreCollision(other);
		other.IgnoreCollision(me);
	}

	public override void Abort()
	{
		me.NemieTrail(false);
		me.CollideWith(other);
		other.CollideWith(me);
		
		base.Abort();
	}
	
	protected override void UpdateBehaviour(float dt)
	{
		Vector3 dir = other.transform.position - me.transform.position;
		
		float distance = dir.magnitude;

		// A zero distance leaves dir as the zero vector.
		if (distance != 0.0f)
		{
			dir /= distance;
		}

		if ((other.transform.position - me.transform.position).sqrMagnitude <= (CatchedDistance * CatchedDistance) && !alreadyCatched)
		{
			CatchedOther();
			alreadyCatched = true;
		}
		
		// The aim point sits 0.5 units before the target along the line to it, so the hunter stops
		// short instead of overlapping.
		Vector3 pos = other.transform.position - dir * MinHuntDistance;
		Quaternion rot = Quaternion.LookRotation(dir);

		rigidbody.angularVelocity = Vector3.zero;
		rigidbody.velocity = Vector3.zero;
		// Velocities are cleared and motion goes through MovePosition, so only the smoothed step
		// moves the body.
		rigidbody.MovePosition(Vector3.SmoothDamp(rigidbody.position, pos, ref smoothVel, HuntSmoothTime));
		rigidbody.MoveRotation(Quaternion.RotateTowards(rigidbody.rotation, rot, RotationSpeed * dt));

		// Run behaviour when distance enough
		if (!isClosed && Vector3.Distance(transform.position, other.transform.position) < CatchedDistance)
		{
			isClosed = true;
			
			foreach (var behaviour in behavioursWhenCloseing)
			{
				behaviour.Initialize(me, new [] { other });
			}
		}
	}

	/// <summary>
	/// Hook for subclasses, run once per hunt when the target first comes within CatchedDistance.
	/// It is empty here.
	/// </summary>
	protected virtual void CatchedOther()
	{
	}
}
