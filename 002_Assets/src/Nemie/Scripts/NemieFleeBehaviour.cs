/*
 * Makes a Nemie run along tagged flee paths away from a pursuer. The array overload also sets up
 * the group to chase one another in a line. Initialize picks a random PathConnector within 50
 * units and a random path from it. UpdateBehaviour first walks the Nemie to that path's first
 * node, then advances pathPosition along the path at a speed that ramps toward FleeMaxSpeed and,
 * when the settings ask for it, slows near the end. At the end of a non-looping path the Nemie
 * hops to another path through a connector on the last node, and collision between the pair stays
 * off from Initialize until Abort.
 */
using UnityEngine;
using System.Collections.Generic;

public class NemieFleeBehaviour : NemieBehaviour
{
	private Nemie.Settings settings;
	
	private NemiePath currentPath;
	private float pathPosition = 0.0f;

	private float currentSpeed = 0.0f;
	private bool onNewPath = true;
	
	private const float FleeSpeed = 5.0f;
	private const float FleeMaxSpeed = 8.0f;
	private const float FleeAcceleration = 10.0f;
	private const float FleeDeacceleration = 10.0f;
	private const float FleeRotationSpeed = 200.0f;
	private const float MaxRangeAway = 50.0f;

	public override void Initialize(Nemie nemie, Nemie[] nemies)
	{
		// nemies[0] is the Nemie being fled from. Each array member then hunts the one before it,
		// and the first hunts this Nemie, which forms a chain.
		Initialize(nemie, nemies[0], activeTime);
		
		for (int i = 0; i < nemies.Length; i++)
		{
			var nh = nemies[i].GetOrAddComponent<NemieHuntBehaviour>();
			nh.Initialize(nemies[i], (i == 0) ? nemie : nemies[i - 1], activeTime);
		}
	}
	
	public override void Initialize(Nemie me, Nemie other, float activeTime)
	{
		base.Initialize(me, other, activeTime);

		settings = me.settings;
		
		// Randomly choose connected path
		var paths = GameObject.FindGameObjectsWithTag("FleePath");
		List<PathConnector> validPaths = new List<PathConnector>();
		
		for (int i = 0; i < paths.Length; i++)
		{
			PathConnector path = paths[i].GetComponent<PathConnector>();
			
			if (path != null)
			{
				// The radius is a literal 50, the same value as MaxRangeAway.
				if ((path.transform.position - me.transform.position).sqrMagnitude <= (50.0f * 50.0f))
				{
					validPaths.Add(path);
				}
			}
		}
		
		var fleePath = validPaths.Random();
		
		// If no connector is in range, or the chosen path is not a NemiePath, currentPath is null
		// and UpdateBehaviour does nothing.
		if (fleePath != null)
		{
			currentPath = fleePath.GetRandomPath() as NemiePath;
			pathPosition = 0.0f;
			currentSpeed = 0.0f;
			onNewPath = true;
		}
		else
		{
			currentPath = null;
			pathPosition = 0.0f;
			currentSpeed = 0.0f;
			onNewPath = true;
		}
		
		me.IgnoreCollision(other);
		other.IgnoreCollision(me);
	}
	
	public override void Abort()
	{
		me.CollideWith(other);
		other.CollideWith(me);
		
		base.Abort();
	}
	
	protected override void UpdateBehaviour(float dt)
	{
		if (currentPath != null)
		{
			rigidbody.angularVelocity = Vector3.zero;

			// Until the Nemie reaches within 0.001 of the path's first node, it walks there at
			// FleeSpeed and returns early, so path following always starts from that node.
			if (onNewPath)
			{
				Vector3 direction = currentPath.path[0].position - transform.position;
				float distance = direction.magnitude;
			
				if (distance > 0.001f)
				{
					transform.position = Vector3.MoveTowards(transform.position,
					                                         currentPath.path[0].position,
					                                         FleeSpeed * Time.deltaTime);

					Quaternion rotation = Quaternion.LookRotation(direction);
					transform.rotation = Quaternion.RotateTowards(transform.rotation, rotation, FleeRotationSpeed * Time.deltaTime);
					return;
				}

				onNewPath = false;
			}

			// With deaccelerateAtEnd off, nodesLeft is int.MaxValue, so the slow-down branch never
			// fires.
			int nodesLeft = (settings.deaccelerateAtEnd) ? currentPath.GetNodesLeft(pathPosition) : int.MaxValue;
			
			if (nodesLeft <= 1)
			{
				// On the last node the speed falls by 10 per second but never below
				// settings.minSpeed. Otherwise, starting from 0 it climbs by 10 per second to the
				// 8 cap, which takes 0.8 s.
				currentSpeed -= FleeDeacceleration * Time.deltaTime;
				
				if (currentSpeed < settings.minSpeed)
					currentSpeed = settings.minSpeed;
			}
			else if (currentSpeed > FleeMaxSpeed)
			{
				currentSpeed -= FleeDeacceleration * Time.deltaTime;
				
				if (currentSpeed < FleeMaxSpeed)
					currentSpeed = FleeMaxSpeed;
			}
			else if (currentSpeed < FleeMaxSpeed)
			{
				currentSpeed += FleeAcceleration * Time.deltaTime;
				
				if (currentSpeed > FleeMaxSpeed)
					currentSpeed = FleeMaxSpeed;
			}

			UpdatePosition();
			UpdateMoveRotation();
			
			// Position is set directly along the path, so velocities are zeroed to keep physics
			// from adding motion of its own.
			rigidbody.angularVelocity = Vector3.zero;
			rigidbody.velocity = Vector3.zero;

			if (!currentPath.loopable && currentPath.IsPathFinished(pathPosition))
			{
				if (currentPath.resetSpeedAtEnd)
					currentSpeed = 0.0f;
				
				// A PathConnector on the final node links to the next path. Without one, the Nemie
				// stays at the end of the finished path.
				var last = currentPath.path[currentPath.path.Length - 1];
				var node = last.GetComponent<PathConnector>();
				
				if (node != null)
				{
					currentPath = node.GetRandomPath() as NemiePath;
					pathPosition = 0.0f;
					onNewPath = true;
				}
			}
		}
	}
	
	/// <summary>
	/// Steps pathPosition by pathStepSize*dt at a time, up to 500 steps. Each step is kept while
	/// its point lies closer than currentSpeed*dt to where the frame began, compared as squared
	/// distances. For example, speed 8 at dt 0.02 accepts points within 0.16 units.
	/// </summary>
	void UpdatePosition()
	{
		float distance = 0.0f;
		int loops = 0;
		Vector3 currentPos = transform.position;
		float dt = Time.deltaTime;
		float currentSpeedDt = currentSpeed * dt;
		currentSpeedDt *= currentSpeedDt;
		
		while (loops < 500)
		{
			float nextPathPos = pathPosition + settings.pathStepSize * dt;
			Vector3 nextPos = currentPath.GetWorldPositionAtIndex(nextPathPos);
			distance = (nextPos - currentPos).sqrMagnitude;
			loops++;
			
			if (distance < currentSpeedDt)
			{
				pathPosition = nextPathPos;
				transform.position = nextPos;
			}
			else
			{
				break;
			}
		}
	}
	
	void UpdateMoveRotation()
	{
		// The path's acceleration at the current index is used as the facing direction.
		Vector3 direction = currentPath.GetWorldAccelerationAtIndex(pathPosition);
		Quaternion rotation = Quaternion.LookRotation(direction);
		transform.rotation = Quaternion.RotateTowards(transform.rotation, rotation, FleeRotationSpeed * Time.deltaTime);
	}
}
