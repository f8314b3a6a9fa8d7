/*
 * Keeps the nemie hovering at a set height above the ground and drops one spawned object after a
 * delay. Initialize resets the countdown, defaults the spawn origin to this transform and stops
 * the walking animation. Each update counts down poopTime, spawns once when it reaches zero, and
 * eases the body toward the ground height found by a downward raycast. The animation trigger fires
 * either at Initialize or at spawn time, depending on poopAnimAtInit. Abort restores walking.
 */
using UnityEngine;

public class NemiePoopBehaviour : NemieBehaviour
{
	private const float FallbackLifetime = 60f;
	private const float SmoothTime = 0.5f;

	public float poopTime;
	public GameObject poopPrefab;
	public Transform poopOrigin;
	public float distFromGround;

	public bool movingOnGround = true;
	public bool poopAnimAtInit = false;

	protected override bool RequireOtherNemie { get { return false; } }
	public override bool IsOnGround { get { return movingOnGround; } }

	public float raycastDistance = 20f;
	public LayerMask groundLayers = -1;
	public string poopTriggerName = "CustomTrigger";

	private Animator animator;
	private bool hasPooped;
	private float timer;
	
	private Vector3 smoothVelocity = Vector3.zero;
	
	public override void Initialize (Nemie nemie, Nemie[] nemies)
	{
		// Reuses the current activeTime value and has no partner nemie.
		Initialize(nemie, null, activeTime);
	}

	public override void Initialize (Nemie me, Nemie other, float activeTime)
	{
		base.Initialize(me, other, activeTime);
		
		hasPooped = false;
		timer = poopTime;
		smoothVelocity = Vector3.zero;

		if(poopOrigin == null)
		{
			poopOrigin = transform;
		}
		
		animator = me.GetComponentInChildren<Animator>();
		
		if(animator != null)
		{
			if(movingOnGround)
			{
				animator.SetBool("WalkOnGround", false);
			}
			
			if(poopAnimAtInit && !string.IsNullOrEmpty(poopTriggerName))
			{
				animator.SetTrigger(poopTriggerName);
			}
		}
	}
	
	public override void Abort ()
	{
		if(animator != null && movingOnGround)
		{
			animator.SetBool("WalkOnGround", true);
		}

		base.Abort();
	}
	
	protected override void UpdateBehaviour (float dt)
	{
		//perform poop
		if(!hasPooped)
		{
			timer -= dt;
			
			if(timer <= 0f)
			{
				// Set before spawning so the object is created only once per activation.
				hasPooped = true;
				
				PerformPoop();
			}
		}

		//do ground height spring
		
		Vector3 sPos = GetGroundPosition(transform.position);
		
		// The target is the ground point plus distFromGround; it is approached with SmoothDamp
		// over 0.5 seconds, and the velocities are zeroed afterwards so physics does not fight the
		// move.
		sPos.y += distFromGround;
		
		rigidbody.MovePosition(Vector3.SmoothDamp(rigidbody.position, sPos, ref smoothVelocity, SmoothTime));
		
		rigidbody.velocity = Vector3.zero;
		rigidbody.angularVelocity = Vector3.zero;
	}

	private void PerformPoop()
	{
		if(!poopAnimAtInit && animator != null && !string.IsNullOrEmpty(poopTriggerName))
		{
			animator.SetTrigger(poopTriggerName);
		}

		Vector3 poopPosition = poopOrigin.position;

		// Only the nemie's yaw is kept, so the spawned object stays upright while facing the same
		// way; the prefab's own rotation is then applied on top.
		Quaternion poopRotation = Quaternion.Euler(0, transform.eulerAngles.y, 0);

		GameObject spawnedPoop = Instantiate(poopPrefab);

		Quaternion prefabRotation = spawnedPoop.transform.localRotation;

		spawnedPoop.transform.position = poopPosition;
		spawnedPoop.transform.rotation = poopRotation * prefabRotation;

		//normally I'd add fall with gravity in the prefab, 
		//but to make it easier to change things in the inspector without having prefab changes override it
		//I'll do it like this

		FallWithGravity addFall = spawnedPoop.AddComponent<FallWithGravity>();

		addFall.raycastDistance = raycastDistance;
		addFall.groundLayers = groundLayers;

		// Spawned objects are handed to the parent area when there is one; otherwise they get a
		// DestroyMe component with a 60 second lifetime.
		StoryActionArea myArea = me.ParentArea;
		
		if(myArea != null)
		{
			myArea.AddSpawnedObject(spawnedPoop);
		}
		else
		{
			DestroyMe destroyMe = spawnedPoop.AddComponent<DestroyMe>();

			destroyMe.lifeTime = FallbackLifetime;
		}
	}
	private Vector3 GetGroundPosition(Vector3 position)
	{
		RaycastHit hit;		
		
		// The ray starts half of raycastDistance above the position, so with 20 it probes from 10
		// units above to 10 below; on a miss the position is returned unchanged.
		Vector3 start = position + new Vector3(0, raycastDistance * 0.5f, 0);
		
		if(Physics.Raycast(start, Vector3.down, out hit, raycastDistance, groundLayers))
		{
			return hit.point;
		}
		
		return position;
	}
}
