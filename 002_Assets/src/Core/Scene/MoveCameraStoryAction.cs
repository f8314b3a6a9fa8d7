/*
 * Drives a story-sequence camera along a Track. ExecuteAction switches the global camera mode to
 * TRACK and gives the track to the FarmCamera found under the camera object, with a starting track
 * position of zero. It can also snap that camera to the track start with a custom field of view.
 * While the action is active, Update advances its own track position each frame, at a fixed speed
 * or with acceleration and deceleration, and copies the position to the camera. Once the position
 * reaches the track's spline length, the action reports done and can restore the earlier camera
 * mode and field of view.
 */
using UnityEngine;

public class MoveCameraStoryAction : StoryAction {
    [Tooltip("The camera object.")]
    public GameObject cameraObject;
    [Tooltip("The track that the camera will move along.")]
    public Track track;
    [Tooltip("If the camera will instantly snap to the start of the track, ignoring interpolation.")]
    public bool instantSnap;
    [Tooltip("If the camera is to use a custom field of view.")]
    public bool customFov;
    [Tooltip("The custom field of view value.")]
    public float fovValue = 50f;
    [Tooltip("If the field of view is to reset after the movement has finished.")]
    public bool resetFov = true;
    [Tooltip("The target movement speed for the camera.")]
    public float MovementSpeed = 1f;
    [Tooltip("If acceleration is used for the camera movement.")]
    public bool useAcceleration;
    [Tooltip("The minimum movement speed, when using acceleration.")]
    public float minSpeed = 0.1f;
    [Tooltip("The step size for constant speed movement.")]
    public float stepSize = 0.01f;
    [Tooltip("The maximum steps per frame.")]
    public int maxSteps = 500;
    [Tooltip("The acceleration for camera movement.")]
    public float acceleration = 1f;
    [Tooltip("The deacceleration for camera movement.")]
    public float deacceleration = 1f;
    [Tooltip("Ignores the camera interpolation for this camera movement.")]
    public bool ignoreInterpolation;

    /// <summary>
    /// Track parameter reached so far. It starts at 0 in ExecuteAction and grows by stepSize *
    /// deltaTime on each inner step in Update.
    /// </summary>
    private float currentTrackPosition;
    private float currentSpeed;
    /// <summary>
    /// Track parameter covered during the last frame, used as the per-frame rate when estimating
    /// the stopping distance.
    /// </summary>
    private float sVelocity;
    [Tooltip("If the camera mode is restored when the movement has finished.")]
    public bool restoreCameraMode;
    /// <summary>
    /// Camera mode captured in ExecuteAction before it is switched to TRACK. It is written back
    /// only when restoreCameraMode is set.
    /// </summary>
    GameSettings.CameraMode restoreToCameraMode = GameSettings.CameraMode.RAIL;
    FarmCamera camera;
    Vector3 position = Vector3.zero;
    bool moving;
    bool finished;

    public override void InitializeAction(bool repeated) {
        moving = false;
        finished = false;
        position = Vector3.zero;
        currentTrackPosition = 0f;
        if (cameraObject == null) {
            // Falls back to the shared farm camera, so ExecuteAction normally has a camera object
            // to configure.
            cameraObject = GlobalFarmManagers.instance.farmCamera.gameObject;
        }
    }

    public override void DeinitializeAction(bool reset = false) {
        moving = false;
        finished = false;
        base.DeinitializeAction(reset);
    }

    public override void ExecuteAction() {
        currentTrackPosition = 0f;
        Quaternion trackRotation = Quaternion.identity;
        if (track != null) {
            position = track.GetWorldPositionAtIndex(currentTrackPosition);
            trackRotation = track.GetWorldRotationAtIndex(currentTrackPosition);
        }

        if (cameraObject != null) {
            // Must be read before the next line overwrites the setting, or the mode to restore
            // would already be TRACK.
            restoreToCameraMode = GameSettings.CameraSetting;
            GameSettings.CameraSetting = GameSettings.CameraMode.TRACK;
            camera = cameraObject.GetComponentInChildren<FarmCamera>();
            camera.currentTrackPosition = currentTrackPosition;
            camera.currentTrack = track;
            camera.ignoreInterpolation = ignoreInterpolation;
            if (customFov) {
                camera.overrideFov = true;
                camera.overrideFovValue = fovValue;
            }
            if (instantSnap) {
                camera.ResetSmoothingParameters();
                camera.transform.position = position;
                camera.transform.rotation = trackRotation;
                if (customFov) {
                    camera.camera.fieldOfView = fovValue;
                }
            }
        }

        moving = true;
        finished = false;
    }

    public override bool IsActionDone() {
        return finished;
    }

    void Update() {
        if (ActionActive && moving) {
            Vector3 moveVec = Vector3.zero;
            float newTrackPosition = currentTrackPosition;
            float dt = Time.deltaTime;

            if (useAcceleration) {
                // The camera keeps accelerating toward MovementSpeed while the time to the end
                // exceeds the time to stop, or while the remaining length covers the stopping
                // distance. Otherwise it slows to no less than minSpeed. Example: speed 2 and
                // deacceleration 1 give timeToStop 2, and with sVelocity 0.05 the distanceToStop
                // is 0.1.
                float remainingLength = (position - track.endPos).magnitude;
                float timeToTarget = remainingLength / currentSpeed;
                float timeToStop = currentSpeed / deacceleration;
                float distanceToStop = sVelocity * timeToStop;
                float remainTrackLength = (track.splinePathLength - currentTrackPosition);
                if ((timeToTarget > timeToStop) || (remainTrackLength >= distanceToStop)) {
                    if (currentSpeed < MovementSpeed) {
                        currentSpeed += acceleration * Time.deltaTime;
                        if (currentSpeed > MovementSpeed) {
                            currentSpeed = MovementSpeed;
                        }
                    }
                } else {
                    if (currentSpeed > minSpeed) {
                        currentSpeed -= deacceleration * Time.deltaTime;
                        if (currentSpeed < minSpeed) {
                            currentSpeed = minSpeed;
                        }
                    }
                }
            } else {
                currentSpeed = MovementSpeed;
            }

            int count = 0;
            float sMagSq = currentSpeed * dt;
            sMagSq *= sMagSq;
            // Advances the track parameter in steps of stepSize * dt until the straight-line move
            // from the current position covers currentSpeed * dt world units. Squared lengths are
            // compared, so speed 1 at dt 0.02 needs 0.0004. maxSteps caps the loop, so a small
            // stepSize can leave the camera short of that distance in a frame.
            while (moveVec.sqrMagnitude < sMagSq && count < maxSteps) {
                newTrackPosition += stepSize * dt;
                newTrackPosition = track.WrapS(newTrackPosition);
                Vector3 newPos = track.GetWorldPositionAtIndex(newTrackPosition);
                moveVec = newPos - position;
                count++;
            }
            position += moveVec;
            sVelocity = newTrackPosition - currentTrackPosition;
            currentTrackPosition = newTrackPosition;

            if (camera != null) {
                camera.currentTrackPosition = currentTrackPosition;
            }

            // Completion is judged on the track parameter against splinePathLength, not on the
            // world position.
            if (currentTrackPosition >= track.splinePathLength) {
                if (restoreCameraMode) {
                    GameSettings.CameraSetting = restoreToCameraMode;
                }
                moving = false;
                finished = true;
                camera.ignoreInterpolation = false;
                if (customFov && resetFov) {
                    camera.overrideFov = false;
                }
            }
        }
    }
}
