/*
 * Makes the nemie hop through a chain of random ground points and then back to its start.
 * Initialize records the start plus bounceCount points spread outward; each point is raycast onto
 * the ground, lifted by the sphere collider's radius and given its own random arc height. It also
 * switches on the animation, material and mesh helpers. Each update maps elapsed time onto a leg
 * between two consecutive points, adds a sine arc and rotates by the chosen mode. Abort restores
 * the collider, animator, trail and material.
 */
using UnityEngine;

public class NemieRandomBounceBehaviour : NemieBehaviour
{
	public enum RotateTowards
	{
		Camera,
		BounceDirection,
		RandomDirection,
		
	}

	protected override bool RequireOtherNemie { get { return false; } } 
	
	public int bounceCount = 4;
	public float bounceDistance = 5f;
	public float bounceMinHeight = 2f;
	public float bounceMaxHeight = 4f;
	public float raycastDistance = 20f;
	public LayerMask bounceLayers = -1;
	public RotateTowards rotateTowards;
	
	public string animTriggerParam;
	public string animBoolParam;
	
	public float animationSpeed = 1f;
	
	public bool modifyCollider;
	public Vector3 colliderCenter = Vector3.zero;
	
	public ChangeMaterialHelper changeMaterial;
	public bool usingChangeMaterial = true;
	public ChangeMeshHelper changeMesh;
	public bool nemieTrailActive;

	private Animator animator;
	private Transform mainCamera = null;

	private SphereCollider sphereCollider;
	private Vector3 colliderDefCenter = Vector3.zero;
	
	private Vector3[] bouncePoints;
	private float[] bounceHeights;

	private float bounceTimer;
	private float timePerBounce;
	private int lastBounceIndex;

	public override void Initialize (Nemie nemie, Nemie[] nemies)
	{
		Initialize(nemie, null, activeTime);
	}
	
	public override void Initialize (Nemie me, Nemie other, float activeTime)
    {
        base.Initialize(me, other, activeTime);
		me.NemieTrail(nemieTrailActive);

		animator = me.GetComponentInChildren<Animator>();
		mainCamera = GlobalFarmManagers.instance.farmCamera.camera.transform;

		float sphereColliderRadius = 0f;

		sphereCollider = me.GetComponent<Collider>() as SphereCollider;			
		
		if(sphereCollider != null)
		{
			colliderDefCenter = sphereCollider.center;
			sphereColliderRadius = sphereCollider.radius;
			if(modifyCollider)
			{
				sphereCollider.center = colliderCenter;
				// When the collider centre is raised, the ground offset shrinks by the same amount
				// so the sphere's bottom still meets the ground.
				sphereColliderRadius -= colliderCenter.y;
			}
		}

		// One extra slot holds the start position at index 0.
		bouncePoints = new Vector3[bounceCount + 1];
		bounceHeights = new float[bounceCount + 1];

		bouncePoints[0] = transform.position;
		bounceHeights[0] = Random.Range(bounceMinHeight, bounceMaxHeight);

		for(int i = 0; i < bounceCount; i++)
		{
			bouncePoints[i + 1] = GetRandomBouncePoint(i, sphereColliderRadius);
			bounceHeights[i + 1] = Random.Range(bounceMinHeight, bounceMaxHeight);
		}

		bounceTimer = 0f;
		// Legs split the active time evenly; for example, 8 seconds over 4 bounces gives 2 seconds
		// per leg.
		timePerBounce = activeTime / bounceCount;
		lastBounceIndex = 0;


		if(animator != null)
		{
			animator.speed = animationSpeed;

			if(!string.IsNullOrEmpty(animTriggerParam))
			{
				animator.SetTrigger(animTriggerParam);
			}
			
			if(!string.IsNullOrEmpty(animBoolParam))
			{
				animator.SetBool(animBoolParam, true);
			}
		}

		if(usingChangeMaterial && changeMaterial != null)
		{
			changeMaterial.ChangeMaterial();
		}
		
		if(changeMesh != null)
        {
            changeMesh.ChangeMesh();
        }
	}
	
	public override void Abort ()
	{
		me.NemieTrail(false);
		bouncePoints = null;
		bounceHeights = null;

		if(animator != null)
		{
			animator.speed = 1f;

			if(!string.IsNullOrEmpty(animBoolParam))
			{
				animator.SetBool(animBoolParam, false);
			}
		}

		if(sphereCollider != null)
		{
			if(modifyCollider)
			{
				sphereCollider.center = colliderDefCenter;
			}
		}

		if(usingChangeMaterial && changeMaterial != null)
		{	
			changeMaterial.AbortChanging();
		}

		base.Abort();
	}
	
	protected override void UpdateBehaviour (float dt)
	{
		bounceTimer += dt;

		// The integer part picks the leg and the fractional part gives progress along it: at 5
		// seconds with 2 seconds per leg, the index is 2 and lerpT is 0.5.
		int bounceIndex = Mathf.FloorToInt(bounceTimer/timePerBounce);

		float lerpT = bounceTimer/timePerBounce;

		lerpT -= bounceIndex;
		lerpT = Mathf.Clamp01(lerpT);
		
		// Wrapping by the point count means the leg after the last point leads back to index 0,
		// the start.
		bounceIndex = bounceIndex % bouncePoints.Length;
		
		// The sine gives a 0-to-1-to-0 arc, so the hop reaches full height mid-leg.
		float heightMod = Mathf.Sin(lerpT * Mathf.PI);

		// lastBounceIndex never decreases, so the upward fake collision fires only when the index
		// passes the highest value reached so far, and not after wrapping back to 0.
		if(bounceIndex > lastBounceIndex)
		{
			lastBounceIndex = bounceIndex;
			me.FakeCollision(null, new Vector3(0, 15, 0));
		}
		
		
		Vector3 fromPosition = bouncePoints[bounceIndex];
		Vector3 toPosition = bouncePoints[(bounceIndex + 1) % bouncePoints.Length];	

		Vector3 position = Vector3.Lerp(fromPosition, toPosition, lerpT);
		position.y += bounceHeights[bounceIndex] * heightMod;

		Quaternion targetRotation;

		switch(rotateTowards)
		{
			case RotateTowards.Camera:
				targetRotation = Quaternion.LookRotation(mainCamera.position - position);
			break;

			case RotateTowards.BounceDirection:
				targetRotation = Quaternion.LookRotation(toPosition - fromPosition);
			break;
	
			case RotateTowards.RandomDirection:
				// A new random rotation is drawn every update, and RotateTowards limits how far
				// the nemie turns toward it.
				targetRotation = Random.rotation;
			break;
			
			default:
				targetRotation = Quaternion.identity;
			break;
		}

		rigidbody.MovePosition(position);
		rigidbody.MoveRotation(Quaternion.RotateTowards(transform.rotation, targetRotation, me.settings.rotationSpeed*Time.deltaTime));

		rigidbody.angularVelocity = Vector3.zero;
		rigidbody.velocity = Vector3.zero;
	}
	

	private Vector3 GetRandomBouncePoint(int index, float groundRadius)
	{
		// Points spread evenly outward: with 4 bounces and a distance of 5 they lie 1.25, 2.5,
		// 3.75 and 5 units from the start, each in its own random horizontal direction.
		float t = (float)(index + 1) / (float)bounceCount;

		float randomAngle = Random.Range(-Mathf.PI, Mathf.PI);

		Vector3 dir = new Vector3(Mathf.Cos(randomAngle), 0, Mathf.Sin(randomAngle));

		Vector3 sPos = transform.position + dir * bounceDistance * t;

		RaycastHit hit;		

		// The ray starts half of raycastDistance above the candidate point; on a miss the point is
		// used without ground projection.
		Vector3 start = sPos + new Vector3(0, raycastDistance * 0.5f, 0);

		if(Physics.Raycast(start, Vector3.down, out hit, raycastDistance, bounceLayers))
		{
			return hit.point + new Vector3(0, groundRadius, 0);
		}

		Debug.LogWarning("Unable to find ground to bounce on for index " + index + " at position: " + sPos, this);

		return sPos;
	}
}
