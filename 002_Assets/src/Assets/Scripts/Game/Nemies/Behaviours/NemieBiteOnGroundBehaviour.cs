/*
 * Runs the inherited ground hunt until the other nemie is caught, then plays a scripted bite on
 * the rigidbody with physics turned off. CaughtOther records the start position, the vertical gap
 * to the other nemie and a jump duration based on distance. UpdateBehaviour then works through
 * three phases measured on jumpTimer. First it rises along a bezier-shaped vertical arc while
 * turning toward the bite target. Next comes one bite frame that runs OnBite. Last, it moves back
 * toward the start position and sets earlyCancel once within 0.6 units of it. Abort turns physics
 * back on.
 */
using UnityEngine;

public class NemieBiteOnGroundBehaviour : NemieHuntOnGroundBehaviour
{
	/// <summary>
	/// Reports false for the whole jump, bite and descent that follow a catch.
	/// </summary>
	public override bool IsOnGround { get { return !alreadyCaught; } }

	/// <summary>
	/// The jump lasts distance divided by this speed; a target 2.5 units away gives a 0.5 s jump.
	/// </summary>
	private const float JumpDistPerSec = 5f;

	public string biteTriggerName = "CustomTrigger";
	public string jumpTriggerName = string.Empty;
	public string jumpBoolName = string.Empty;
	public string biteTargetBoneName = string.Empty;
	public string spawnBoneName = string.Empty;
	public GameObject spawnPrefab;
	public GameObject particleEffectPrefab;
	public string meDefineOnBite = string.Empty;
	public float meDefineTime = 6f;
	public string otherDefineOnBite = string.Empty;
	public float otherDefineTime = 6f;

	private bool alreadyBitten;
	private float jumpTimer;
	private float jumpTime;
	private Transform biteTarget;
	private Vector3 startPosition = Vector3.zero;
	private Animator animator;
	private BezierCurve bezier;

	private Vector3 nemiePosition;
	private float moveGap;

	public override void Initialize( Nemie me, Nemie other, float activeTime )
	{
		base.Initialize( me, other, activeTime );

		alreadyBitten = false;
		jumpTimer = 0f;
		jumpTime = 0f;
		startPosition = Vector3.zero;

		animator = me.GetComponentInChildren< Animator >();
		biteTarget = other.transform;
		// Falls back to the other nemie's root transform if the bone name is empty or no such bone
		// is found.
		if ( !string.IsNullOrEmpty(biteTargetBoneName) )
		{
			biteTarget = other.transform.Search( biteTargetBoneName );
			if ( biteTarget == null )
			{
				biteTarget = other.transform;
			}
		}

		// Only the y component of this curve is used, as a 0..1-style factor that scales the
		// vertical gap during the jump.
		bezier = new BezierCurve( Vector3.zero, new Vector3( 0.15f, -0.55f, 0.0f ), new Vector3( 1.0f, 1.0f, 0.0f ), Vector3.one );

		nemiePosition = Vector3.zero;
		nemiePosition.y += me.gameObject.GetComponent<SphereCollider>().center.y * 0.5f;
	}

	public override void Abort()
	{
		alreadyBitten	= false;
		me.PhysicsActive = true;

		base.Abort();
	}

	private Vector3 downStartPosition;
	private Vector3 downEndPosition;

	protected override void UpdateBehaviour( float dt )
	{
		if ( alreadyCaught == false )
		{
			base.UpdateBehaviour( dt );
			return;
		}

		// Phases by timer: below jumpTime is the jump, the first frame past it is the bite, and
		// later frames are the descent.
		jumpTimer += dt;
		if ( jumpTimer < jumpTime )
		{
			float t = jumpTimer / jumpTime;

			Vector3 dir	= biteTarget.position - me.transform.position;
			dir.Normalize();
			Quaternion targetRotation = Quaternion.LookRotation( dir );

			// Lerping from startPosition to startPosition plus a vertical offset leaves x and z
			// fixed, so the motion is vertical only. The rise is curveY*moveGap*t; with moveGap 2,
			// curve y 0.5 and t 0.5 that is 0.5 units. Rotation turns toward the target at up to
			// 200 degrees per second.
			rigidbody.MovePosition( Vector3.Lerp(startPosition, new Vector3(0.0f, bezier.MakeCurve(t).y, 0.0f) * moveGap + startPosition, t ) );
			rigidbody.MoveRotation( Quaternion.RotateTowards( rigidbody.rotation, targetRotation, 200.0f * dt ) );
		}
		else if ( alreadyBitten == false )
		{
			// Set before OnBite so the bite effects run only once per catch.
			alreadyBitten = true;

			if ( animator != null && string.IsNullOrEmpty(jumpBoolName) == false )
			{
				animator.SetBool( jumpBoolName, false );
			}

			OnBite();
			SetDownMove();
		}
		else
		{
			if (Vector3.Distance(me.transform.position, downEndPosition) < 0.6f)
			{
				earlyCancel = true;
			}

			// The descent uses the same duration as the jump. Vector3.Lerp clamps t at 1, so the
			// nemie stops at destPos, 0.5 units short of the start along the approach direction.
			float t		= (jumpTimer - jumpTime) / jumpTime;
			Vector3 dir	= downEndPosition - me.transform.position;
			dir.Normalize();
			Vector3 destPos = downEndPosition - dir * 0.5f;
			
			Quaternion targetRotation	= Quaternion.LookRotation( startPosition );
			rigidbody.MovePosition( Vector3.Lerp(downStartPosition, destPos, t) );
			rigidbody.MoveRotation( Quaternion.RotateTowards(rigidbody.rotation, targetRotation, 200.0f * dt) );
		}
	}

	protected override void CaughtOther()
	{
		base.CaughtOther();
		
		// moveGap is the other nemie's height minus this one's; a negative gap makes the jump arc
		// go downward.
		startPosition	= me.GetComponent< Rigidbody >().position;
		float dist		= (startPosition - biteTarget.position).magnitude;
		jumpTime		= dist / JumpDistPerSec;
		moveGap = other.transform.position.y - me.transform.position.y;

		if ( animator != null )
		{
			if ( string.IsNullOrEmpty( jumpTriggerName ) == false )
			{
				animator.SetTrigger( jumpTriggerName );
			}
			if ( string.IsNullOrEmpty( jumpBoolName ) == false )
			{
				animator.SetBool( jumpBoolName, true );
			}
		}

		// Scripted MovePosition calls drive the nemie from here on; Abort restores physics.
		me.PhysicsActive = false;
	}

	private void OnBite()
	{
		// Every bite effect, including the defines, spawns and stopping the flee, runs only if the
		// other nemie has a ChangeMeshHelper.
		ChangeMeshHelper helper = other.GetComponentInChildren<ChangeMeshHelper>();
		if ( helper != null )
		{
			Animator am = me.GetComponentInChildren<Animator>();
			if (am != null)
			{
				am.SetTrigger(biteTriggerName);
			}

			helper.ChangeMesh();

			if ( string.IsNullOrEmpty(meDefineOnBite) == false )
			{
				me.AddDefine( meDefineOnBite, true, meDefineTime );
			}
			if ( string.IsNullOrEmpty(otherDefineOnBite) == false )
			{
				other.AddDefine( otherDefineOnBite, true, otherDefineTime );
			}

			SpawnThePrefab();
			SpawnParticleEffect();

			// Only a flee behaviour of the NemieRandomFleeBehaviour type is stopped; any other
			// flee type keeps running.
			if ( otherFleeing != null && otherFleeing is NemieRandomFleeBehaviour )
			{
				((NemieRandomFleeBehaviour)otherFleeing).Stop = true;
			}
		}
	}

	private void SpawnThePrefab()
	{
		if ( spawnPrefab != null )
		{
			Transform spawnParent = null;
			if ( string.IsNullOrEmpty( spawnBoneName ) == false )
			{
				// The bone is looked up under this nemie's own transform, not under the bitten
				// one's.
				spawnParent = transform.Search( spawnBoneName );
			}
			if ( spawnParent == null )
			{
				spawnParent = transform;
			}

			GameObject spawnedObject = Object.Instantiate( spawnPrefab );

			// Assigning a parent keeps the world pose, so the prefab's own local pose is saved and
			// reapplied to place the object relative to the bone.
			Vector3 localPosition	= spawnedObject.transform.localPosition;
			Quaternion localRotation	= spawnedObject.transform.localRotation;
			Vector3 scale		= spawnedObject.transform.localScale;
			
			spawnedObject.transform.parent = spawnParent;
			
			spawnedObject.transform.localPosition	= localPosition;
			spawnedObject.transform.localRotation	= localRotation;
			spawnedObject.transform.localScale	= scale;
		}
	}

	private void SpawnParticleEffect()
	{
		if ( particleEffectPrefab != null )
		{
			Transform parent = biteTarget;
			if ( parent != null )
			{
				GameObject spawnedObject = Object.Instantiate( particleEffectPrefab );
				// The effect is placed at the bite target's world position but left unparented, so
				// it does not follow the target.
				spawnedObject.transform.position = parent.position;
			}
		}
	}

	private void SetDownMove()
	{
		// The descent starts from wherever the jump ended and heads back to the pre-jump position.
		downStartPosition	= me.GetComponent< Rigidbody >().position;
		downEndPosition		= startPosition;
	}
}
