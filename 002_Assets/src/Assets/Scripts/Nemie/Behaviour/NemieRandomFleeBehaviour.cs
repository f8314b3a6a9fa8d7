/*
 * Moves the nemie directly toward random points inside nearby FleeSphere colliders, and can make
 * the group chase it. Initialize gathers tagged spheres within 15 units, picks the first target
 * and turns off collisions with the partner. Each update accelerates toward the target, picks a
 * new one on arrival, and slows down when Stop is set. The position is written on the transform
 * directly while the rigidbody's velocities are zeroed.
 */
using UnityEngine;
using System.Collections.Generic;

public class NemieRandomFleeBehaviour : NemieBehaviour
{
	private const float FleeSpeed = 5f;
	private const float FleeMaxSpeed = 8f;
	private const float FleeAcceleration = 10f;
	private const float FleeDeacceleration = 10f;
	private const float FleeRotationSpeed = 200f;
	
	private const float MaxRangeAway = 15f;

	private Vector3 currentVelocity = Vector3.zero;
	private Vector3 currentFleeTarget = Vector3.zero;

	[HideInInspector]
	public bool Stop = false;

	public bool othersHunt;

	private List<SphereCollider> fleeSpheres = new List<SphereCollider>();

	public override void Initialize (Nemie nemie, Nemie[] nemies)
	{
		// The first nemie in the array becomes the partner, so the array needs at least one entry.
		Initialize(nemie, nemies[0], activeTime);

		if(othersHunt)
		{
			for(int i = 0; i < nemies.Length; i++)
			{
				NemieHuntBehaviour hunt = nemies[i].gameObject.GetOrAddComponent<NemieHuntBehaviour>();
				
				// Builds a chase chain: nemies[0] hunts the fleeing nemie, and each later one
				// hunts the one before it.
				hunt.Initialize(nemies[i], i == 0 ? nemie : nemies[i-1], activeTime);
			}
		}
	}

	public override void Initialize (Nemie me, Nemie other, float activeTime)
	{
		base.Initialize(me, other, activeTime);
		fleeSpheres.Clear();
		Stop = false;
		
		GameObject[] foundObjects = GameObject.FindGameObjectsWithTag("FleeSphere");
		for(int i = 0; i < foundObjects.Length; i++)
		{
			SphereCollider sphere = foundObjects[i].GetComponent<SphereCollider>();
			
			if(sphere != null)
			{
				// The check compares squared distances, so 15 units becomes 225 and no square root
				// is needed.
				if((sphere.transform.position - me.transform.position).sqrMagnitude <= (MaxRangeAway * MaxRangeAway))
				{
					fleeSpheres.Add(sphere);
				}
			}
		}
		
		currentFleeTarget = FindNewTarget();

		me.IgnoreCollision(other);
		other.IgnoreCollision(me);
	}
	
	protected override void UpdateBehaviour (float dt)
	{
		Vector3 currentPosition = me.transform.position;
		Vector3 toTarget = currentFleeTarget - currentPosition;
		
		if(!Stop)
		{
			// Arrival means within 0.05 units; the speed drops by one deceleration step and a new
			// target is picked.
			if (toTarget.sqrMagnitude <= (0.05f * 0.05f))
			{
				//decelerate
				if (currentVelocity.magnitude > 0.1f)
				{
					currentVelocity -= currentVelocity.normalized * FleeDeacceleration * Time.deltaTime;
				}
				
				currentFleeTarget = FindNewTarget();
			}
			else if (currentVelocity.sqrMagnitude < FleeMaxSpeed * FleeMaxSpeed)
			{
				//accelerate
				currentVelocity += toTarget.normalized * FleeAcceleration * Time.deltaTime;
				// Acceleration is 10 units/s² with a cap of 8 units/s, so from rest the nemie
				// reaches full speed in about 0.8 seconds.
				currentVelocity = Vector3.ClampMagnitude(currentVelocity, FleeMaxSpeed);
			}
			else if (currentVelocity.sqrMagnitude > FleeMaxSpeed * FleeMaxSpeed) //bounced off something extremely fast
			{
				//decelerate
				currentVelocity -= currentVelocity.normalized * FleeDeacceleration * Time.deltaTime;
				
				// Once the speed drops below the cap it snaps to exactly 8, keeping the direction.
				if (currentVelocity.sqrMagnitude < FleeMaxSpeed * FleeMaxSpeed)
				{
					currentVelocity = currentVelocity.normalized * FleeMaxSpeed;
				}
			}
		}
		else //decelerate
		{
			if (currentVelocity.magnitude > 0.1f)
			{
				currentVelocity -= currentVelocity.normalized * FleeDeacceleration * Time.deltaTime;
			}
		}
		
		Quaternion toRotation = Quaternion.LookRotation(currentVelocity.normalized);
		// Turns at most 100 degrees per second toward the direction of travel.
		me.transform.rotation = Quaternion.RotateTowards(me.transform.rotation, toRotation, 100f * dt);
		
		me.transform.position += currentVelocity * Time.deltaTime;
        
        rigidbody.angularVelocity = Vector3.zero;
        rigidbody.velocity = Vector3.zero;
	}

	public override bool OnCollidedWith (Nemie nemie, Vector3 relativeVelocity)
	{
		return false;
	}
		
	private Vector3 FindNewTarget()
	{
		Vector3 newTarget = Vector3.zero;
		
		SphereCollider randomSphere = Utility.Random(fleeSpheres);
				
		if(randomSphere != null)
		{
			Vector3 randomDir = Random.insideUnitSphere;
			newTarget = randomSphere.transform.position + randomDir * randomSphere.radius;
		}
		else //failsafe
		{
			// Without a sphere the target is the current position, so the next update counts as an
			// arrival and picks again.
			newTarget = me.transform.position;
		}
		
		return newTarget;
	}
}
