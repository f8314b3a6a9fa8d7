/*
 * Plays a dance facing the camera in timed phases, with timer reset to zero at each phase change.
 * In the AtScreen type the nemie first moves, scales and turns toward a point one unit along the
 * camera ray through simulateCenterPos. Then, at that point or in place, it turns to face the
 * camera for danceTime while StartDancing and StopDancing drive the animator. Finally it eases
 * back to its saved pose over movementTime and calls Abort. Subclasses hook into the two virtual
 * dance methods.
 */
using UnityEngine;

public class NemieDanceBehaviour : NemieBehaviour
{
	public enum DanceTypes
	{
		AtPosition,
		AtScreen
	}

	public DanceTypes danceType;

	public float movementTime = 1.0f;
	public float danceTime = 4.0f;
	public float rotationSpeed = 180.0f;

	public string animTriggerParam;
	public string animBoolParam;

	public bool usePhysics = true;

	protected override bool RequireOtherNemie {
		get {
			return false;
		}
	}

	protected override bool UsePhysics {
		get {
			return usePhysics;
		}
	}

	protected Animator animator;

	protected bool IsDancing { get { return isDancing; } }
	/// <summary>
	/// Runs from 0 to 1 during the dance phase only, since timer is reset between phases.
	/// </summary>
	protected float DanceT { get { return timer / danceTime; } }
	
	private float timer;

	private Vector3 startScale = Vector3.zero;
	private Vector3 startPosition = Vector3.zero;
	private Quaternion startRotation = Quaternion.identity;

	private bool isMoving = true;
	private bool isDancing;
	private bool isReturning;

	private Camera mainCamera;

	public override void Initialize( Nemie nemie, Nemie[] nemies )
	{
		if ( danceType == DanceTypes.AtScreen )
		{
			// With movementTime 1 and danceTime 4, AtScreen gets 6 s (move out, dance, return) and
			// AtPosition gets 5 s (dance, return).
			activeTime = movementTime * 2.0f + danceTime;
		}
		else
		{
			activeTime = movementTime + danceTime;
		}

		this.Initialize( nemie, null, activeTime );
	}

	public override void Initialize( Nemie me, Nemie other, float activeTime )
	{
		base.Initialize( me, other, activeTime );

		this.animator = me.GetComponentInChildren< Animator >();
		this.timer = 0.0f;
		// Only AtScreen has the phase that moves toward the screen.
		this.isMoving = (this.danceType == DanceTypes.AtScreen);
		this.isDancing = false;
		this.isReturning = false;
		
		// The starting pose is saved so the return phase can ease back to it.
		this.startScale = me.transform.localScale;
		this.startPosition = me.transform.position;
		this.startRotation = me.transform.rotation;

		this.mainCamera = GlobalFarmManagers.instance.farmCamera.camera;
	}

	public override void Abort()
	{
		if ( isDancing )
		{
			StopDancing();
		}

		isDancing = false;
		isReturning = false;
		timer = 0.0f;
		
		base.Abort();
	}

	protected override void UpdateBehaviour( float dt )
	{
		timer += dt;

		if ( isMoving )
		{
			Ray ray = mainCamera.ViewportPointToRay( me.simulateCenterPos );
			// The target is one unit along the camera ray, so the nemie tracks the camera while
			// moving.
			Vector3 targetPosition = ray.origin + ray.direction;
			Quaternion targetRotation = Quaternion.LookRotation( mainCamera.transform.position - this.transform.position );
			
			if ( timer < movementTime )
			{
				float t = timer / movementTime;
				// scaleInCurve eases the move; its output is clamped so the lerps do not
				// overshoot.
				t = Mathf.Clamp01( me.scaleInCurve.Evaluate( t ) );
				
				this.transform.localScale = Vector3.Lerp( startScale, me.dragDestScale, t );
				this.transform.position = Vector3.Lerp( startPosition, targetPosition, t );
				this.transform.rotation = Quaternion.Lerp( startRotation, targetRotation, t );
				
			}
			else
			{
				this.transform.localScale = me.dragDestScale;
				this.transform.position = targetPosition;
				this.transform.rotation = targetRotation;

				isMoving = false;
				// Any time left over from this frame is dropped when the dance phase starts.
				timer = 0.0f;
			}
		}
		else if ( isReturning )
		{
			if ( timer < movementTime )
			{
				float t = timer / movementTime;
				t = Mathf.Clamp01( me.scaleInCurve.Evaluate( t ) );
				
				if ( danceType == DanceTypes.AtScreen )
				{
					this.transform.localScale = Vector3.Lerp( me.dragDestScale, startScale, t );
					Ray ray = mainCamera.ViewportPointToRay( me.simulateCenterPos );
					Vector3 targetPosition = ray.origin + ray.direction;
					this.transform.position = Vector3.Lerp( targetPosition, startPosition, t );
				}
				
				// In AtPosition only the rotation eases back; the position and scale are left as
				// they were.
				Quaternion targetRotation = Quaternion.LookRotation( mainCamera.transform.position - this.transform.position );
				this.transform.rotation = Quaternion.Lerp( targetRotation, startRotation, t );

				// Velocities are cleared on a non-kinematic body so that physics does not move it
				// while the transform is set directly.
				if (rigidbody.isKinematic == false)
				{
					rigidbody.velocity = Vector3.zero;
					rigidbody.angularVelocity = Vector3.zero;
				}
			}
			else
			{
				if ( danceType == DanceTypes.AtScreen )
				{
					this.transform.localScale = startScale;
					this.transform.position = startPosition;
				}
				this.transform.rotation = startRotation;

				if (rigidbody.isKinematic == false)
				{
					rigidbody.velocity = Vector3.zero;
					rigidbody.angularVelocity = Vector3.zero;
				}

				// Abort resets the phase flags and timer when the return finishes.
				this.Abort();
			}
		}
		else
		{
			if ( danceType == DanceTypes.AtScreen )
			{
				// The nemie is pinned to the camera point every frame, so it follows camera
				// movement while dancing.
				Ray ray = mainCamera.ViewportPointToRay( me.simulateCenterPos );
				this.transform.position = ray.origin + ray.direction;
			}

			Quaternion targetRotation = Quaternion.LookRotation( mainCamera.transform.position - this.transform.position );
			this.transform.rotation = Quaternion.RotateTowards(transform.rotation, targetRotation, rotationSpeed * dt);

			if (rigidbody.isKinematic == false)
			{
				rigidbody.velocity = Vector3.zero;
				rigidbody.angularVelocity = Vector3.zero;
			}

			if ( timer < danceTime )
			{
				// The flag makes StartDancing run once per dance, not every frame.
				if ( !isDancing )
				{
					isDancing = true;
					StartDancing();
				}
			}
			else
			{
				// Leaving the dance clears the animation bool before the return phase.
				StopDancing();
				isReturning = true;
				timer = 0.0f;
			}
		}
	}

	protected virtual void StartDancing()
	{
		if ( animator != null )
		{
			if ( string.IsNullOrEmpty(animTriggerParam) == false )
			{
				animator.SetTrigger( animTriggerParam );
			}
			if ( string.IsNullOrEmpty(animBoolParam) == false )
			{
				animator.SetBool( animBoolParam, true );
			}
		}
	}

	protected virtual void StopDancing()
	{
		if ( animator != null && string.IsNullOrEmpty(animBoolParam) == false )
		{
			animator.SetBool( animBoolParam, false );
		}
	}
}
