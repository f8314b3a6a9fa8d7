/*
 * Pushes a Nemie toward a random group member by adding velocity along the direction to it each
 * frame while turning to face it. With knockEachOther set, the target gets a hunt behaviour aimed
 * back at this Nemie.
 */
using UnityEngine;

public class NemieKnockBehaviour : NemieBehaviour
{
	private const float Acceleration = 35.0f;
	private const float RotationSpeed = 200.0f;

	public bool knockEachOther = false;

	public override void Initialize(Nemie nemie, Nemie[] nemies)
	{
		Nemie other = nemies.Random();
		Initialize(nemie, other, activeTime);
	
		if (knockEachOther)
		{
			NemieHuntBehaviour nh = other.GetOrAddComponentInChildren<NemieHuntBehaviour>();
			nh.Initialize(other, nemie, activeTime);
		}
	}

	protected override void UpdateBehaviour(float dt)
	{
		Vector3 pos = other.transform.position - me.transform.position;
		pos.Normalize();

		Quaternion rot = Quaternion.LookRotation(pos);
		
		// Velocity grows by 35 units per second each second, and nothing here caps it.
		rigidbody.velocity += pos * Acceleration * dt;
		rigidbody.MoveRotation(Quaternion.RotateTowards(rigidbody.rotation, rot, RotationSpeed * dt));
		
		rigidbody.angularVelocity = Vector3.zero;
	}
}
