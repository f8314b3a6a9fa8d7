/*
 * Makes the nemie hop toward a randomly chosen other nemie in jumpCount equal hops across
 * activeTime. It strikes the other nemie during the hit hops and then keeps hopping past the
 * contact point. Each frame the hop index comes from the timer. The landing point for that hop is
 * computed, snapped to the ground by a downward raycast and stored as the start of the next hop.
 * The position is then lerped with a sine arc on top. A collision response, triggered from the
 * update or from OnCollidedWith, records the contact point and direction and pushes the struck
 * nemie in a random horizontal direction. Abort restores collisions, the animator, the collider
 * and the material.
 */
using UnityEngine;

public class NemieBounceBehaviour : NemieBehaviour
{
	protected override bool RequireOtherNemie {
		get {
			// The other nemie is needed only until contact has been made.
			return !alreadyCollided;
		}
	}

	public int jumpCount = 6;
	public int hitJumpIndex = 2;
	public int hitCount = 3;
	public float jumpHeight = 3.0f;
	public float targetJumpHeight = 1.5f;

	public float raycastDistance = 20.0f;
	public LayerMask jumpLayers = -1;

	public string animTriggerParam;
	public string animBoolParam;
	public float animationSpeed = 1.0f;

	public bool nemieTrailActive;

	public bool modifyCollider;
	public Vector3 colliderCenter = Vector3.zero;

	public bool usingChangeMaterial = true;
	public ChangeMaterialHelper changeMaterial;
	public ChangeMeshHelper changeMesh;

	private Animator animator;
	private SphereCollider sphereCollider;
	private Vector3 colliderDefCenter = Vector3.zero;

	private Vector3 lastJumpPosition = Vector3.zero;
	private Vector3 lastJumpDirection = Vector3.zero;

	private float timer;
	private float timePerJump;
	private float colliderRadius;
	private float colliderOffset;
	private float distancePerJump;
	private bool alreadyCollided;

	private Vector3[] lastJumpTarget;
	int lastJumpIndex = 0;

	public override void Initialize( Nemie nemie, Nemie[] nemies )
	{
		Nemie randomOtherNemie = nemies.Random();
		this.Initialize( nemie, randomOtherNemie, activeTime );
	}

	public override void Initialize( Nemie me, Nemie other, float activeTime )
	{
		base.Initialize( me, other, activeTime );
		
		// Collision between the pair is switched off during the approach and switched back on
		// through CollideWith, either in the response or in Abort.
		other.IgnoreCollision( me );
		me.NemieTrail( nemieTrailActive );

		animator = me.GetComponentInChildren< Animator >();
		timer = 0.0f;
		// For example, activeTime 3 with 6 hops gives 0.5 s per hop.
		timePerJump = activeTime / jumpCount;
		colliderRadius = 0.0f;
		colliderOffset = 0.0f;
		sphereCollider = me.GetComponent< Collider >() as SphereCollider;
		if ( sphereCollider != null )
		{
			colliderDefCenter = sphereCollider.center;
			colliderRadius = sphereCollider.radius;
			// The offset is the lift from the ground hit to the collider centre. With radius 0.5
			// and a modified centre y of 0.2 it becomes 0.3.
			colliderOffset = colliderRadius;
			if ( modifyCollider )
			{
				sphereCollider.center = colliderCenter;
				colliderOffset -= colliderCenter.y;
			}
		}

		float totalDistance = Vector3.Distance( me.transform.position, other.transform.position );
		// The start distance is measured once; 6 units over 6 hops gives 1 unit per hop.
		distancePerJump = totalDistance / jumpCount;
		alreadyCollided = false;

		// Entry i holds the start point of hop i; hop 0 starts at the current position.
		lastJumpTarget = new Vector3[jumpCount];
		lastJumpTarget[ 0 ] = me.transform.position;
		lastJumpIndex = 0;
		
		if ( animator != null )
		{
			animator.speed = animationSpeed;

			if ( string.IsNullOrEmpty(animTriggerParam) == false )
			{
				animator.SetTrigger( animTriggerParam );
			}
			if ( string.IsNullOrEmpty(animBoolParam) == false )
			{
				animator.SetBool( animBoolParam, true );
			}
		}

		if ( usingChangeMaterial )
		{
			if ( changeMaterial != null )
			{
				changeMaterial.ChangeMaterial();
			}
		}

		if (changeMesh != null)
		{
			changeMesh.ChangeMesh();
		}
	}

	public override void Abort()
	{
		other.CollideWith( me );

		alreadyCollided = false;
		
		if ( animator != null )
		{
			animator.speed = 1.0f;
			if ( string.IsNullOrEmpty(animBoolParam) == false )
			{
				animator.SetBool( animBoolParam, false );
			}
		}
		
		if ( sphereCollider != null && modifyCollider )
		{
			sphereCollider.center = colliderDefCenter;
		}

		if ( usingChangeMaterial )
		{
			if ( changeMaterial != null )
			{
				changeMaterial.AbortChanging();
			}
		}

		me.NemieTrail( false );

		base.Abort();
	}

	protected override void UpdateBehaviour( float dt )
	{
		timer += dt;

		// With timer 1.2 and 0.5 s hops the index is 2; fractions of a hop round down.
		int jumpIndex = Mathf.FloorToInt( timer / timePerJump );

		if ( jumpIndex > lastJumpIndex )
		{
			lastJumpIndex = jumpIndex;
			// Fires once each time the index advances; if several hops are skipped in one frame,
			// it still fires only once.
			me.FakeCollision( null, new Vector3(0.0f, 15.0f, 0.0f) );
		}

		// Abort is called from inside the update once all hops are done.
		if ( jumpIndex >= jumpCount )
		{
			Abort();
			return;
		}

		bool justJump = jumpIndex >= hitJumpIndex && jumpIndex < (hitJumpIndex + hitCount);
		Vector3 jumpTarget;
		Vector3 jumpDirection;
		
		if ( jumpIndex < (hitJumpIndex + hitCount) )
		{
			Vector3 toOtherNemie = other.transform.position - me.transform.position;
			toOtherNemie.y = 0.0f;
			toOtherNemie.Normalize();

			if ( jumpIndex < hitJumpIndex )
			{
				// Approach hops land on the line to the other nemie, a number of hop lengths short
				// of it. With hitJumpIndex 2, hop 0 lands 2 lengths short and hop 1 lands 1 length
				// short. Current positions are used, so the path follows a moving target.
				jumpTarget = other.transform.position - toOtherNemie * distancePerJump * (hitJumpIndex - jumpIndex);
				jumpDirection = toOtherNemie;
			}
			else
			{
				// During hit hops the target is the other nemie itself until contact, and after
				// that the recorded contact point.
				if ( alreadyCollided == false )
				{
					jumpTarget = other.transform.position;
					jumpDirection = toOtherNemie;
				}
				else
				{
					jumpTarget = lastJumpPosition;
					jumpDirection = lastJumpDirection;
				}
			}
		}
		else
		{
			if ( alreadyCollided == false )
			{
				// If no collision was reported by the end of the hit hops, the response is forced
				// here so that lastJumpPosition and lastJumpDirection are set before they are
				// used.
				alreadyCollided = true;
				this.PerformCollisionResponse( other );
			}

			// Follow-through hops go one more hop length past contact each time. With hitJumpIndex
			// 2 and hitCount 3, hop 5 lands 1 length past and hop 6 lands 2 lengths past.
			jumpTarget = lastJumpPosition + lastJumpDirection * distancePerJump * (jumpIndex - (hitJumpIndex + hitCount - 1));
			jumpDirection = lastJumpDirection;
		}

		RaycastHit hit;
		// The ray starts half the distance above the target and reaches half below it. On a miss
		// the unsnapped target height is kept.
		if ( Physics.Raycast(jumpTarget + new Vector3(0.0f, raycastDistance * 0.5f, 0.0f), Vector3.down, out hit, raycastDistance, jumpLayers) )
		{
			jumpTarget = hit.point + new Vector3(0.0f, colliderOffset, 0.0f);
			if ( justJump )
			{
				// Hit hops land 90% of the collider radius higher than normal hops.
				jumpTarget.y += colliderRadius * 0.9f;
			}
		}

		// The landing becomes the start of the next hop; the last hop has no successor slot.
		if ( (jumpIndex + 1) < lastJumpTarget.Length )
		{
			lastJumpTarget[ jumpIndex + 1 ] = jumpTarget;
		}

		float t = timer / timePerJump;
		t -= jumpIndex;
		t = Mathf.Clamp01( t );

		// t is the fraction of the current hop, clamped to 0..1. The sine term is zero at both
		// ends and peaks at mid-hop.
		Vector3 position = Vector3.Lerp( lastJumpTarget[jumpIndex], jumpTarget, t );
		// Approach hops, follow-through hops and the first hit hop use the full jumpHeight; later
		// hit hops use the lower targetJumpHeight.
		if ( !justJump || jumpIndex == hitJumpIndex )
		{
			position.y += jumpHeight * Mathf.Sin( t * Mathf.PI );
		}
		else
		{
			position.y += targetJumpHeight * Mathf.Sin( t * Mathf.PI );
		}

		Quaternion rotation = Quaternion.LookRotation( jumpDirection );
		rigidbody.MovePosition( position );
		rigidbody.MoveRotation( Quaternion.RotateTowards(transform.rotation, rotation, me.settings.rotationSpeed * Time.deltaTime) );
		// Velocities are cleared each frame so that physics adds nothing to the scripted motion.
		rigidbody.angularVelocity	= Vector3.zero;
		rigidbody.velocity			= Vector3.zero;
	}

	public override bool OnCollidedWith( Nemie nemie, Vector3 relativeVelocity )
	{
		if ( nemie != null )
		{
			if ( nemie == other )
			{
				int jumpIndex = Mathf.FloorToInt( timer / timePerJump );
				// Contact with the target counts only from the last hit hop onward; earlier
				// touches are ignored.
				if ( alreadyCollided == false && jumpIndex >= (hitJumpIndex + hitCount - 1) )
				{
					alreadyCollided = true;
					this.PerformCollisionResponse( other );
				}
			}
			else
			{
				// Any other nemie that is touched gets pushed every time.
				this.PerformCollisionResponse( nemie );
			}

			return false;
		}
		else
		{
			return true;
		}
	}

	private void PerformCollisionResponse( Nemie nemie )
	{
		if ( nemie == other )
		{
			Vector3 toOtherNemie = other.transform.position - me.transform.position;
			toOtherNemie.y = 0.0f;
			toOtherNemie.Normalize();

			lastJumpPosition = other.transform.position;
			lastJumpDirection = toOtherNemie;

			nemie.CollideWith( me );
		}

		// A random angle in -π..π picks the horizontal direction. The push is 15 units
		// horizontally with 4.5 upward.
		float angle = Random.Range( -Mathf.PI, Mathf.PI );
			
		Vector3 pushPower = new Vector3( Mathf.Cos(angle), 0.3f, Mathf.Sin(angle) ) * 15;
		
		nemie.FakeCollision( me, pushPower );
	}
}
