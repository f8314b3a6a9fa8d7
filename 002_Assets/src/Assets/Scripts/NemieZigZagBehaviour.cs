/*
 * Moves a single nemie along three straight legs through four key points, set out along the
 * camera's right and up directions. It turns the nemie toward the camera and can drive its trail
 * override. Initialize places the points either around the nemie or around a spot a fixed distance
 * in front of the camera, and splits activeTime over the three legs. UpdateBehaviour sets the
 * transform directly along the current leg and moves to the next leg when its time runs out.
 */
using UnityEngine;

public class NemieZigZagBehaviour : NemieBehaviour
{
    public enum DanceTypes
    {
        AtPosition,
        AtScreen,
    };

    protected override bool RequireOtherNemie => false;
    protected override bool UsePhysics => false;

    public bool activateNemieTrail = false;
    public DanceTypes danceType = DanceTypes.AtPosition;
    public float distanceFromScreen = 6f;
    public float moveDistance = 1f;
    public LayerMask groundLayers = new LayerMask { value = 0 };

    private Transform cameraTransform;
    private Vector3[] keyPoints;
    private int currentPoint = 0;

    private float timer = 0f;
    private float timePerLine = 0f;

    public override void Initialize(Nemie nemie, Nemie[] nemies)
    {
        Initialize(nemie, null, activeTime);
    }

    public override void Initialize(Nemie me, Nemie other, float activeTime)
    {
        base.Initialize(me, other, activeTime);


        this.cameraTransform = GlobalFarmManagers.instance.farmCamera.camera.transform;

        // The ray length is moveDistance. The default mask of 0 matches no layer, so unless
        // groundLayers is set, isGroundBelow is false and the pattern goes downward.
        bool isGroundBelow = Physics.Raycast(me.transform.position, Vector3.down, this.moveDistance, (int)this.groundLayers);

        this.timer = 0f;
        // For example, activeTime 3 gives 1 s per leg.
        this.timePerLine = activeTime / 3;
        // currentPoint is the end index of the current leg. The legs run 0 to 1, 1 to 2 and 2 to
        // 3, and a value of 4 ends the movement.
        this.currentPoint = 1;
        this.keyPoints = new Vector3[4];

        if (this.danceType == DanceTypes.AtScreen)
        {
            Camera cam = GlobalFarmManagers.instance.farmCamera.camera;
            // simulateCenterPos is used as a viewport point. The pattern center lies
            // distanceFromScreen along that view ray, 6 units by default, while point 0 stays at
            // the nemie.
            Ray ray = cam.ViewportPointToRay(me.simulateCenterPos);
            Vector3 centerPos = ray.origin + ray.direction * this.distanceFromScreen;
            
            keyPoints[0] = me.transform.position;
            // Point 1 is to the right of the center, point 2 is above (or below) it, and point 3
            // is diagonally right of point 2, so the path zigzags.
            keyPoints[1] = centerPos + cameraTransform.right * moveDistance;

            if (isGroundBelow)
            {
                keyPoints[2] = centerPos + cameraTransform.up * moveDistance;
                keyPoints[3] = centerPos + (cameraTransform.up + cameraTransform.right) * moveDistance;
            }
            else
            {
                keyPoints[2] = centerPos - cameraTransform.up * moveDistance;
                keyPoints[3] = centerPos + (-cameraTransform.up + cameraTransform.right) * moveDistance;
            }
        }
        else
        {
            keyPoints[0] = me.transform.position;
            keyPoints[1] = me.transform.position + cameraTransform.right * moveDistance;

            if (isGroundBelow)
            {
                keyPoints[2] = me.transform.position + cameraTransform.up * moveDistance;
                keyPoints[3] = me.transform.position + (cameraTransform.up + cameraTransform.right) * moveDistance;
            }
            else
            {
                keyPoints[2] = me.transform.position - cameraTransform.up * moveDistance;
                keyPoints[3] = me.transform.position + (-cameraTransform.up + cameraTransform.right) * moveDistance;
            }
        }

        if (activateNemieTrail)
        {
            me.NemieTrailOverride(true);
            me.NemieTrailOverrideTime(-1f);
        }
    }

    public override void Abort()
    {
        if (activateNemieTrail)
        {
            me.NemieTrailOverride(false);
        }

        base.Abort();
    }

    protected override void UpdateBehaviour(float dt)
    {
        if (this.currentPoint < this.keyPoints.Length)
        {
            timer += dt;

            // On the frame a leg's time runs out, no move is made. The timer drops any overshoot,
            // and the next leg begins exactly at its start point.
            if (timer < timePerLine)
            {
                float t = timer / timePerLine;

                if (currentPoint == 1)
                {
                    me.NemieTrailOverrideTime(t);
                }
                else if (currentPoint == 3)
                {
                    // On leg 3 the trail value runs from 1 down to -1. Leg 2 sends nothing, so the
                    // value left by leg 1 holds.
                    me.NemieTrailOverrideTime(1 - 2f * t);
                }

                Vector3 a = keyPoints[currentPoint - 1];
                Vector3 b = keyPoints[currentPoint];

                Vector3 targetPos = Vector3.Lerp(a, b, t);
                transform.position = targetPos;
            }
            else
            {
                timer = 0f;
                currentPoint++;
            }
        }

        // Turning toward the camera runs every frame, including after the last leg ends.
        Vector3 lookRotation = this.cameraTransform.position - transform.position;
        Quaternion desiredRotation = Quaternion.LookRotation(lookRotation);
        transform.rotation = Quaternion.RotateTowards(transform.rotation, desiredRotation, me.settings.rotationSpeed * dt);
    }
}
