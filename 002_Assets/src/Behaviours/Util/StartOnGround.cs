/*
 * Moves the object up or down onto the nearest collider in groundMask hit by a downward ray, in
 * Awake or Start as inAwake chooses. It then removes this component, whether or not the ray hit.
 */
using UnityEngine;

public class StartOnGround : MonoBehaviour {
    public bool inAwake = true;

    public float rayLength = 6f;
    public LayerMask groundMask = -1; // Default is everything

    void Awake()
    {
        if (inAwake)
            SnapToGround();
    }

    void Start()
    {
        if (!inAwake)
            SnapToGround();
    }

    private void SnapToGround()
    {
        // The ray starts half its length above the object, so with rayLength 6 it finds ground
        // from 3 units above to 3 units below.
        Vector3 rayStart = transform.position + Vector3.up * (rayLength * 0.5f);

        RaycastHit hit;
        if (Physics.Raycast(new Ray(rayStart, Vector3.down), out hit, rayLength, groundMask))
        {
            float y = hit.point.y;
            transform.position = new Vector3(transform.position.x, y, transform.position.z);
        }

        Destroy(this);
    }
}
