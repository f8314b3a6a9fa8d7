using UnityEngine;

public class FallWithGravity : MonoBehaviour
{
    private const float RotationSpeed = 180f;
    private const float AliveTimeOnGround = 2.2f;

    public float raycastDistance = 20f;
    public LayerMask groundLayers = ~0;
    public bool rotateWithGround = true;

    private float groundHeight;
    private Vector3 groundNormal = Vector3.up;
    private Vector3 groundDirection = Vector3.forward;
    private Vector3 objectDirection = Vector3.forward;
    private float directionDot;
    private Quaternion objectOriginalRotation = Quaternion.identity;

    private bool isFalling = true;
    private Vector3 velocity = Vector3.zero;
    private float aliveTimer = 0;

	// Use this for initialization
	void Start ()
    {
        objectDirection = transform.forward;
        objectDirection.y = 0;
        objectDirection.Normalize();
        GetGroundInformation();
        objectOriginalRotation = transform.rotation;
    }

    private void FixedUpdate()
    {
        float dt = Time.fixedDeltaTime;
        if(isFalling)
        {
            // Velocity is updated before it moves the position, so each step's drop already
            // includes this step's gravity.
            velocity = (velocity + Physics.gravity * dt);
            Vector3 newPos = transform.position + velocity * dt;
            // The ground height is sampled only once, in Start, so landing is a simple height
            // check that snaps the object onto that plane.
            if (newPos.y <= groundHeight)
            {
                newPos.y = groundHeight;
                isFalling = false;
                aliveTimer = AliveTimeOnGround;
            }
            transform.position = newPos;
        }
        else
        {
            if (rotateWithGround)
            {
                // 57.29578 converts radians to degrees; for flat ground, normal.y = 1 gives
                // (1.5708 - 1.5574) * 57.3, about 0.77 degrees.
                float angleToNormal = (57.29578f * (Mathf.PI * 0.5f - Mathf.Tan(groundNormal.y)));
                // directionDot scales the tilt about the local X axis, and its sign reverses the
                // tilt when the object faces away from the slope's horizontal direction.
                Quaternion tgtRot = Quaternion.Euler(angleToNormal * directionDot, 0f, 0f);
                tgtRot = objectOriginalRotation * tgtRot;
                transform.rotation = Quaternion.RotateTowards(transform.rotation, tgtRot, RotationSpeed * dt);

                aliveTimer -= dt;
                if (aliveTimer <= 0f)
                {
                    // This removes only this component, so the object keeps its final position and
                    // rotation.
                    Object.Destroy(this);
                }
            }
            else
            {
                Object.Destroy(this);
            }
        }
    }

    private void GetGroundInformation()
    {
        RaycastHit hit;
        // The ray starts half the distance above the object and reaches the same distance below
        // it: with the default 20, from +10 to -10.
        Vector3 rayStart = transform.position + new Vector3(0f, raycastDistance * 0.5f, 0f);
        if (Physics.Raycast(rayStart, Vector3.down, out hit, raycastDistance, groundLayers))
        {
            groundHeight = hit.point.y;
            groundNormal = hit.normal;
            groundDirection = groundNormal;
            groundDirection.y = 0;
            groundDirection.Normalize();

            directionDot = Vector3.Dot(objectDirection, groundDirection);
        }
        else
        {
            // With no hit, the current height counts as ground, so with default downward gravity
            // the object lands on the first FixedUpdate.
            groundHeight = transform.position.y;
            groundNormal = Vector3.up;
            groundDirection = Vector3.forward;

            directionDot = Vector3.Dot(objectDirection, groundDirection);
        }
    }
}
