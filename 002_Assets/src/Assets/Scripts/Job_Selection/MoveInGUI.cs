/*
 * Flies this object from its start position to a target transform along a five-point spline,
 * shrinking it near the end and destroying it on arrival. SetupTarget stores the target and
 * duration and enables the overlay camera. MoveToGUI or MoveToWorld then place the start point in
 * front of that camera, and StartMoving builds the spline. Update advances along the path each
 * frame. FinishedMoving disables the camera again and destroys the object, and it also runs at
 * once if no target was set.
 */
using UnityEngine;

public class MoveInGUI : MonoBehaviour
{

    Transform target;
    Spline spline;
    Vector3[] splinePoints;
    float timer = 0.0f;
    float moveTime = 2.0f;

    void Update()
    {
        if (target != null)
        {
            // Before StartMoving the spline is null, so the object waits in place.
            if (spline != null)
            {
                // Points 1 to 4 follow the target's current position each frame, while point 0
                // stays at the start.
                UpdatePath();

                timer += Time.deltaTime;

                if (timer < moveTime)
                {
                    float percent = timer / moveTime;

                    float t = percent * spline.PathLength;
                    transform.position = spline.GetPosition(t);

                    // Over the last unit of path length the scale falls from 1 to 0. With
                    // PathLength 10, t = 9.5 gives scale 0.5.
                    if (t >= spline.PathLength - 1)
                    {
                        float scale = (spline.PathLength - t);
                        transform.localScale = new Vector3(scale, scale, scale);
                    }
                }
                else
                {
                    transform.position = target.position;
                    transform.localScale = Vector3.zero;
                    FinishedMoving();
                }
            }
        }
        else
        {
            FinishedMoving();
        }
    }

    public void MoveToGUI (Transform transform, float depth)
    {
        MoveToGUI(transform.position, depth);
    }

    public void MoveToGUI(Vector3 position, float depth)
    {
        var guiCamera = GUICamera.Find("UI");
        if (guiCamera != null)
        {
            // Converting through viewport space maps a point seen by the UI camera to the same
            // screen spot for the overlay camera.
            Vector3 viewportPoint = guiCamera.camera.WorldToViewportPoint(position);
            Vector3 gamePos = OverlayCamera.camera.ViewportToWorldPoint(viewportPoint);
            MoveToWorld(gamePos, depth);
        }
    }

    public void MoveToWorld(Transform transform, float depth)
    {
        MoveToWorld(transform.position, depth);
    }

    public void MoveToWorld(Vector3 position, float depth)
    {
        Transform point = OverlayCamera.camera.transform;

        // Keeps the direction from the overlay camera but sets the distance to depth. Example:
        // camera at the origin, position (0, 0, 10) and depth 3 give (0, 0, 3).
        Vector3 dir = (position - point.position).normalized;
        position = point.position + (dir * depth);

        transform.position = position;
    }

    public void SetupTarget(Transform transform, float moveTime)
    {
        target = transform;
        this.moveTime = moveTime;
        OverlayCamera.Enable();
    }

    public void StartMoving()
    {
        // StartMoving must follow SetupTarget; without a target the object is destroyed at once.
        if (target != null)
        {
            splinePoints = new Vector3[5];
            spline = new Spline(splinePoints, false);

            splinePoints[0] = transform.position;
            UpdatePath();
        }
        else
        {
            FinishedMoving();
        }
    }

    void FinishedMoving()
    {
        if (target != null)
        {
            // The camera is disabled only when a target was set, matching the Enable call in
            // SetupTarget.
            OverlayCamera.Disable();
        }

        Destroy(gameObject);
    }
    
    void UpdatePath()
    {
        Vector3 begin = splinePoints[0];
        Vector3 end = target.position;

        // The inner points bow sideways by a share of the x distance. With begin.x 10 and end.x 0,
        // point 1 lands at x 7.5 + 2 = 9.5 and point 2 at 2.5 + 1 = 3.5. The last point sits 1.2
        // units above the target.
        splinePoints[1] = Vector3.Lerp(begin, end, 0.25f) + new Vector3((begin.x - end.x) * 0.2f, 0, 0);
        splinePoints[2] = Vector3.Lerp(begin, end, 0.75f) + new Vector3((begin.x - end.x) * 0.1f, 0, 0);
        splinePoints[3] = end;
        splinePoints[4] = end + new Vector3(0, 1.2f, 0);
    }
}
