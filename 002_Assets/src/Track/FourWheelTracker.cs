/*
 * Positions and tilts a body so it rests on the ground under four wheels. Start sizes the wheel
 * buffer and, when a parent has a TrackFollower, registers itself with that follower and moves the
 * follower's transform instead. KeepOnGround then casts a ray down from each wheel and derives a
 * forward and up direction from the hit points. It applies the resulting rotation and the centre
 * of the hits, plus moveOffset, to the body.
 */
using UnityEngine;

public class FourWheelTracker : MonoBehaviour {

    public Transform moveTransform;
    public Transform rotateTransform;
    /// <summary>
    /// Order matters: 0 and 1 are the front pair, 2 and 3 the back pair, and KeepOnGround reads all
    /// four, so a shorter array throws.
    /// </summary>
    public Transform[] wheelTransforms;
    public Vector3 moveOffset = Vector3.zero;

    private Vector3[] wheelPositions;

    private void Start()
    {
        // KeepOnGround writes into this buffer, so it must not run before Start.
        wheelPositions = new Vector3[wheelTransforms.Length];

        var trackFollower = GetComponentInParent<TrackFollower>();
        if(trackFollower != null)
        {
            trackFollower.fourWheelTracker = this;
            moveTransform = trackFollower.transform;
        }
    }

    private void OnEnable()
    {
        if(rotateTransform != null)
        {
            rotateTransform.localRotation = Quaternion.identity;
        }
    }

    public void KeepOnGround(LayerMask groundLayers, float rayLength)
    {
        for (int i = 0; i < wheelTransforms.Length; i++)
        {
            wheelPositions[i] = SnapWheel(wheelTransforms[i], groundLayers, rayLength);
        }

        Vector3 frontCenter = (wheelPositions[0] + wheelPositions[1]) * 0.5f;
        Vector3 backCenter = (wheelPositions[2] + wheelPositions[3]) * 0.5f;

        Vector3 fwd = (frontCenter - backCenter).normalized;
        // Up is the normal of the plane through the front midpoint and both back wheels; swapping
        // wheels 2 and 3 flips it upside down.
        Vector3 wSide1 = wheelPositions[3] - frontCenter;
        Vector3 wSide2 = wheelPositions[2] - frontCenter;
        Vector3 up = Vector3.Cross(wSide1, wSide2);

        Quaternion wheelRotation = Quaternion.LookRotation(fwd, up);

        if(rotateTransform != null)
        {
            rotateTransform.rotation = wheelRotation;
        }
        else
        {
            transform.rotation = wheelRotation;
        }

        Vector3 wheelAvgPos = (frontCenter + backCenter) * 0.5f;

        if (moveTransform != null)
        {
            moveTransform.position = wheelAvgPos + moveOffset;
        }
        else
        {
            transform.position = wheelAvgPos + moveOffset;
        }
    }

    private Vector3 SnapWheel(Transform wheelTransform, LayerMask groundLayers, float rayLength)
    {
        Vector3 down = moveTransform != null ? -moveTransform.up : Vector3.down;
        // The ray starts half rayLength above the wheel and travels rayLength, so it finds ground
        // within half rayLength above or below; without moveTransform, world down is used.
        Ray wheelRay = new Ray(wheelTransform.position - down * rayLength * 0.5f, down);

        RaycastHit raycast;
        if(Physics.Raycast(wheelRay, out raycast, rayLength, groundLayers))
        {
            return raycast.point;
        }

        // On a miss the wheel's own position stands in, so that corner stays where it is.
        Debug.LogWarning("Failing to raycast a wheel!", wheelTransform);
        return wheelTransform.position;
    }
}
