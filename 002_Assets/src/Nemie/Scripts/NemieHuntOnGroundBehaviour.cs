/*
 * Makes a Nemie chase another along the ground. It first visits every HuntWaypoint-tagged object
 * within 15 units, in the order FindGameObjectsWithTag returns them, then runs at the target. Each
 * step moves the rigidbody horizontally toward the goal, dropped onto the ground by a raycast, at
 * a speed that ramps up to huntSpeed. Target choice, the partner flee behaviour and collision
 * handling match the flying hunt, and CaughtOther runs once on reaching CatchDistance.
 */
using UnityEngine;

public class NemieHuntOnGroundBehaviour : NemieBehaviour
{
	public enum OtherNemieState
	{
		Nothing,
		Flee,
		RandomFlee,
	}
	
	protected const float MinHuntDistance = 0.5f;
	protected const float RotationSpeed = 200.0f;
	protected const float CatchDistance = 1.5f;
	protected const float WaypointDistance = 0.2f;
	private const float MaxRangeAway = 15.0f;

	public float huntSpeed = 3.0f;
	public float huntAcceleration = 3.0f;
	public float raycastDistance = 20.0f;
	public LayerMask groundLayers = Physics.DefaultRaycastLayers;

	public override bool IsOnGround
	{
		get { return true; }
	}
	
	protected NemieBehaviour otherFleeing;
	public OtherNemieState otherFleeState = OtherNemieState.RandomFlee;

	private Transform[] waypoints;
	private float velocity;
	private int currentWaypoint;
	protected bool alreadyCaught;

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
		
		alreadyCaught = false;
		velocity = 0.0f;
		currentWaypoint = 0;
		
		me.IgnoreCollision(other);
		other.IgnoreCollision(me);
		
		// Get waypoints
		var waypointObjects = GameObject.FindGameObjectsWithTag("HuntWaypoint");
		var waypoints = new System.Collections.Generic.List<Transform>();

		for (int i = 0; i < waypointObjects.Length; i++)
		{
			if ((waypointObjects[i].transform.position - me.transform.position).sqrMagnitude <= (MaxRangeAway * MaxRangeAway))
			{
				waypoints.Add(waypointObjects[i].transform);
			}
		}

		this.waypoints = waypoints.ToArray();
	}
	
	public override void Abort()
	{
		me.CollideWith(other);
		other.CollideWith(me);
		
		alreadyCaught = false;
		
		base.Abort();
	}
	
	protected override void UpdateBehaviour(float dt)
	{
		// The speed climbs by huntAcceleration per second and is not reset between waypoints. With
		// the defaults of 3 and 3, full speed is reached after 1 s.
		velocity += huntAcceleration * dt;
		
		if (velocity > huntSpeed)
		{
			velocity = huntSpeed;
		}
		
		if (currentWaypoint < waypoints.Length)
		{
			// A waypoint counts as reached within 0.2 units, which moves on to the next. After the
			// last waypoint the target itself is chased.
			if (MoveTo(waypoints[currentWaypoint].position, WaypointDistance, 0.0f, dt))
			{
				currentWaypoint += 1;
			}
		}
		else
		{
			if (MoveTo(other.transform.position, CatchDistance, MinHuntDistance, dt) && !alreadyCaught)
			{
				CaughtOther();
				alreadyCaught = true;
			}
		}
	}
	
	/// <summary>
	/// Moves toward a point held offsetRange short of destination along the horizontal direction
	/// and dropped onto the ground. Returns true when the squared distance to that point is within
	/// destRange squared. For example, with CatchDistance 1.5 it is true once the body is within
	/// 1.5 units of the spot 0.5 before the target.
	/// </summary>
	bool MoveTo(Vector3 destination, float destRange, float offsetRange, float dt)
	{
		Vector3 dir = destination - me.transform.position;
		// Y is zeroed so that facing and offset stay horizontal; height comes from the ground ray.
		dir.y = 0.0f;
	
		float distance = dir.magnitude;

		if (distance != 0.0f)
		{
			dir /= distance;
		}

		Vector3 dest = destination - dir * offsetRange;
		dest = GetGroundPosition(dest);

		Quaternion rot = Quaternion.LookRotation(dir);

		rigidbody.MovePosition(Vector3.MoveTowards(rigidbody.position, dest, velocity * dt));
		rigidbody.MoveRotation(Quaternion.RotateTowards(rigidbody.rotation, rot, RotationSpeed * dt));

		rigidbody.angularVelocity = Vector3.zero;
		rigidbody.velocity = Vector3.zero;
		
		distance = (dest - rigidbody.position).sqrMagnitude;

		return distance <= (destRange * destRange);
	}
	
	Vector3 GetGroundPosition(Vector3 position)
	{
		RaycastHit hit;
		
		// Casts down from half the ray length above the point across the full length, so with the
		// default 20 it finds ground up to 10 units above or below. On a miss the point is used
		// unchanged.
		if (Physics.Raycast(position + new Vector3(0.0f, raycastDistance * 0.5f, 0.0f), Vector3.down, out hit, raycastDistance, groundLayers))
		{
			return hit.point;
		}
		
		return position;
	}
	
	protected virtual void CaughtOther()
	{
	}
}
