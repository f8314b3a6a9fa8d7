/*
 * Walks a transform toward a random point within movementRange on the horizontal plane, chosen
 * once in Start. It accelerates up to movementSpeed, snaps onto the ground below each frame, and
 * turns toward its actual frame-to-frame movement.
 */
using UnityEngine;


public class BabyTurtle : MonoBehaviour
{
	private float						currentVelocity;

	public LayerMask groundLayer;

	public float movementSpeed = 2f;
	
	public float acceleration = 0.2f;

	public float movementRange = 25f;

	private Vector3 movementTarget = Vector3.zero;

	private Vector3 lastPosition = Vector3.zero;

	// Use this for initialization
	void Start ()
	{
		lastPosition = movementTarget;
		movementTarget = this.FindMovementTarget ();
	}
	
	// Update is called once per frame
	void Update ()
	{
		
		lastPosition = this.transform.position;
		
		if(currentVelocity < movementSpeed) 
		{
			// With acceleration 0.2, the turtle reaches the default speed of 2 after 10 seconds.
			currentVelocity += acceleration * Time.deltaTime;
			currentVelocity = Mathf.Clamp(currentVelocity, 0, movementSpeed);
		}
	
		Vector3 targetDirection = movementTarget - this.transform.position;

		transform.Translate(targetDirection.normalized * currentVelocity * Time.deltaTime,Space.World);

		RaycastHit hit;

		// The ray starts 1 above and is 2 long, so it snaps to ground within 1 unit above or below
		// the current height.
		if(Physics.Raycast(this.transform.position + Vector3.up,Vector3.down,out hit,2f,groundLayer))
		{
			this.transform.position = hit.point;
		}

		Vector3 movement = this.transform.position - lastPosition;

		// Facing comes from the movement measured after the ground snap, so it follows slopes. It
		// turns at up to 150 degrees per second.
		Quaternion targetRotation = Quaternion.LookRotation(movement.normalized);

		this.transform.rotation = Quaternion.RotateTowards(this.transform.rotation,targetRotation,150f * Time.deltaTime);

	}

	Vector3 FindMovementTarget ()
	{
		// The point lies anywhere in a unit disk, so after scaling the target can be up to
		// movementRange away, not just on the edge.
		Vector2 rndDirection = Random.insideUnitCircle;

		Vector3 target = new Vector3 (rndDirection.x, 0, rndDirection.y);

		Vector3 circlePosition = this.transform.position + target * movementRange;

		return circlePosition;
	}


}
