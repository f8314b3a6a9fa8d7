/*
 * Drives a scripted camera move along a Track using the scene's FarmCamera. Start finds the
 * FarmCamera and attaches a TrackCamera to it, configured from these fields but held still at the
 * track start. After the splash screen closes, Execute runs if startOnAwake is set. Execute can
 * also be called later to start the camera moving. While it runs, mouse clicks speed it up and
 * then skip it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TrackCameraExecuter : MonoBehaviour {

    #region Public Members
    public bool startOnAwake = false;

    public FarmCamera farmCamera;

    public Track track;
    public bool constantSpeed = false;

    public float cameraFov = 70;

    public float speed = 1f;
    public float minSpeed = 0.1f;
    public float stepSize = 0.01f;
    public float minStepSize = 0.01f;

    public bool useAcceleration;
    public float acceleration = 1f;
    public float deacceleration = 1f;

    public GameObject eventReceiver;
    public TrackFollower.Event[] events;

    #endregion

    #region Private Members
    private TrackCamera trackCamera;

    private int mousePressCount;
    #endregion

    #region MonoBehaviour

    private IEnumerator Start() {
        

        if(farmCamera == null) {
            // With no camera assigned, this uses the FarmCamera on the main camera, or failing
            // that on its parent; InitCamera needs one to have been found.
            farmCamera = Camera.main.GetComponent<FarmCamera>();
            if (farmCamera == null && Camera.main.transform.parent != null) {
                farmCamera = Camera.main.transform.parent.GetComponent<FarmCamera>();
            }
        }

        mousePressCount = 0;

        InitCamera();

        // Playback waits for the splash screen, though the camera already sits at the track start.
        while (Splash.IsActive) {
            yield return null;
        }

        if (startOnAwake) {
            Execute();
        }
    }

    private void InitCamera() {
        TrackCamera t = farmCamera.gameObject.AddComponent<TrackCamera>();
        trackCamera = t;

        t.cameraFov = cameraFov;

        t.track = track;

        // Zero speeds keep the camera parked until Execute copies in the real values.
        t.speed = 0f;
        t.minSpeed = 0f;
        t.stepSize = stepSize;
        t.minStepSize = minStepSize;

        t.constantSpeed = constantSpeed;

        t.rotationMode = TrackFollower.RotationMode.FollowDefined;

        t.useAcceleration = useAcceleration;

        t.acceleration = acceleration;
        t.deacceleration = deacceleration;

        t.eventReceiver = eventReceiver;
        t.events = events;

        t.TeleportToBeginning();
    }

    public void Execute() {
        trackCamera.speed = speed;
        trackCamera.minSpeed = minSpeed;
    }

    private void Update() {
        // TrackCamera destroys itself on finishing, after which this reference compares equal to
        // null and clicks are ignored.
        if(trackCamera != null) {
            if(!trackCamera.ReachedEnd) {
                if(Input.GetMouseButtonDown(0)) {
                    // Presses 0, 1 and 2 each triple the speed and multiply both acceleration
                    // rates by six, so a speed of 1 becomes 3, 9, then 27. The fourth press jumps
                    // to the end.
                    if (mousePressCount <= 2) {
                        trackCamera.speed *= 3f;
                        trackCamera.acceleration *= 6;
                        trackCamera.deacceleration *= 6;
                    }
                    else {
                        trackCamera.TeleportToEnd();
                    }

                    mousePressCount++;
                }
            }
        }
    }
    #endregion
}
