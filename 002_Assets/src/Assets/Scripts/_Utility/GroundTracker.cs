/*
 * Samples the ground under the object every raycastTimer seconds and caches the results: the hit
 * collider's GroundInfo, whether the slope is slippery for the current facing, and an optional
 * avatar tilt. When forceOnGround is set, it also pushes the object back up out of the ground. The
 * properties return cached values, so they can be up to one interval old.
 */
using UnityEngine;

public class GroundTracker : MonoBehaviour
{
    public float raycastTimer = 1.0f;
    public LayerMask raycastMask = 0;
    public bool forceOnGround = false;
    public bool calcAvatarRotation = false;

    public GroundTypes GroundType
    {
        get { return (onGround != null ? onGround.groundType : lastGroundType); }
    }

    public bool IsSlippery { get { return isSlippery; } }
    public Vector3 SlipperyDirection { get { return slipperyDirection; } }
    public Quaternion AvatarRotation { get { return avatarRotation; } }
    public GroundInfo GroundInfo { get { return onGround; } }

    /// <summary>
    /// Starts at 0, so the first Update samples at once.
    /// </summary>
    private float nextRaycast = 0;

    /// <summary>
    /// Kept across misses and across colliders without GroundInfo, so GroundType still reports the
    /// last known type.
    /// </summary>
    private GroundTypes lastGroundType = GroundTypes.Unknown;
    private GroundInfo onGround;
    private Collider lastCollider;
    private bool isSlippery = false;
    private Vector3 slipperyDirection = Vector3.zero;
    private Quaternion avatarRotation = Quaternion.identity;
	
	// Update is called once per frame
	void Update ()
    {
        this.nextRaycast -= Time.deltaTime;
        if (this.nextRaycast <= 0.0f)
        {
            this.nextRaycast = raycastTimer;

            RaycastHit hit;
            // The ray starts 1.5 above the object and runs 2, so it sees ground from 1.5 above
            // down to 0.5 below.
            if (Physics.Raycast(transform.position + Vector3.up * 1.5f, Vector3.down, out hit, 2.0f, raycastMask))
            {
                Vector3 normal = hit.normal;
                // On flat ground the horizontal normal is zero, so the dot product is 0 and the
                // ground never counts as slippery.
                normal.y = 0;
                normal.Normalize();
                Vector3 forward = transform.forward;
                forward.y = 0;
                forward.Normalize();

                float dot = Vector3.Dot(forward, normal);

                // GroundInfo is looked up only when the collider under the object changes.
                if (lastCollider != hit.collider)
                {
                    // New ground collider
                    lastCollider = hit.collider;
                    onGround = hit.collider.GetComponent<GroundInfo>();

                    if (onGround != null)
                    {
                        lastGroundType = onGround.groundType;
                    }
                }
                if (onGround != null)
                {
                    // Ground is slippery when the object faces roughly downhill and the normal's y
                    // is below slipperyLimit. Facing counts when the dot product is at least 0.65;
                    // a dot of 0.8 gives 0.2, which passes.
                    isSlippery = (Mathf.Abs(1f - dot) <= 0.35f) && (Mathf.Abs(hit.normal.y) < onGround.slipperyLimit);
                    if (isSlippery)
                    {
                        slipperyDirection = normal;
                    }
                    if (calcAvatarRotation)
                    {
                        float angleToNormal = (57.29578f * (Mathf.PI * 0.5f - Mathf.Tan(hit.normal.y)));
                        avatarRotation = Quaternion.Euler(angleToNormal * dot, 0, 0);
                    }
                    if (forceOnGround && hit.distance < 1.2f)
                    {
                        Debug.LogWarning("Unit was found under ground, snapping back up again!");
                        // A hit closer than 1.2 means the ground is more than 0.3 above the
                        // object. The shift puts the object 0.1 above the hit: a distance of 1.0
                        // gives a lift of 0.6.
                        transform.position += new Vector3(0, (1.5f - hit.distance + 0.1f), 0);
                    }
                }
                else
                {
                    isSlippery = false;
                }
            }
            else
            {
                // slipperyDirection and avatarRotation keep their last values on a miss.
                onGround = null;
                lastCollider = null;
                isSlippery = false;
            }
        }
	}
}
