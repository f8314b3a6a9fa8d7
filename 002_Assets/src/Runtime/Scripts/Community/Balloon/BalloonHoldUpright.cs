using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Makes a balloon trail behind its holder and stay upright. A lagging point is smoothed toward the
/// holder's position plus balloonOffset. The balloon tilts toward that point and takes its yaw from
/// the smoothed yaw of the parent. In three named scenes everything is scaled by 12.
/// </summary>
public class BalloonHoldUpright : MonoBehaviour {

    /// <summary>
    /// If the lag exceeds this distance times scale, the lagging point jumps to the target instead
    /// of being smoothed.
    /// </summary>
    private const float SnapDistance = 10f;

    public Vector3 balloonOffset = new Vector3(0f, 13f, 0f);

    private Vector3 lastPosition = Vector3.zero;

    public bool oppositeRotation;

    public float smoothTime = 0.3f;

    private float currentY;

    private float yVelocity;

    private float scale = 1f;

    private Vector3 balloonVelocity = Vector3.zero;

    private void Start() {
        transform.eulerAngles = Vector3.zero;
        currentY = transform.parent.eulerAngles.y;
        lastPosition = transform.position + (transform.rotation * balloonOffset);
        Scene activeScene = SceneManager.GetActiveScene();
        if (activeScene.name == "Globals" || activeScene.name == "ToySelection" || activeScene.name == "CustomizeTest") {
            scale = 12f;
        } else {
            scale = 1f;
        }
    }

    private void LateUpdate() {
        Vector3 vector = transform.position + (balloonOffset * scale);
        // Compares squared lengths. At scale 1 that is a distance of 10, so a squared gap of 100
        // or more snaps.
        if ((lastPosition - vector).sqrMagnitude < SnapDistance * scale * (SnapDistance * scale)) {
            lastPosition = Vector3.SmoothDamp(lastPosition, vector, ref balloonVelocity, smoothTime);
            Vector3 vector2 = lastPosition - transform.position;
            // The up direction points from the holder to the lagging point. Crossing it with right
            // or negative right gives a forward direction at right angles to it, and
            // oppositeRotation flips which way the balloon leans.
            Vector3 direction = vector2;
            Vector3 vector3 = (!oppositeRotation) ? (-transform.right) : transform.right;
            vector2 = Vector3.Cross(vector2, vector3);
            Vector3 eulerAngles = Quaternion.LookRotation(vector2, direction).eulerAngles;
            currentY = Mathf.SmoothDampAngle(currentY, transform.parent.eulerAngles.y, ref yVelocity, smoothTime);
            // Yaw from LookRotation is replaced by the smoothed parent yaw, so only tilt follows
            // the lag.
            eulerAngles.y = currentY;
            transform.eulerAngles = eulerAngles;
        } else {
            lastPosition = vector;
        }
    }
}
