using UnityEngine;

public class TrackCamera : TrackFollower {
    #region Private Members
    private FarmCamera farmCamera = null;
    #endregion

    #region Public Members
    public float cameraFov = 70f;
    #endregion

    #region MonoBehaviour

    /// <summary>
    /// The FarmCamera is disabled so it does not move the camera while the track drives it. The GUI
    /// stays hidden until the track ends.
    /// </summary>
    private void Start() {
        farmCamera = GetComponent<FarmCamera>();

        if(farmCamera != null) {
            farmCamera.enabled = false;
        }

        farmCamera.camera.fieldOfView = cameraFov;

        SetGUI(false);
    }

    /// <summary>
    /// moveWithLateUpdate picks whether Update or LateUpdate advances the camera. The other one
    /// does nothing, so the end check runs once per frame.
    /// </summary>
    protected void Update() {
        if (!moveWithLateUpdate) {
            base.Update();

            if (!ReachedEnd) {


                // If you press escape, teleport to the end of the camera if it hasn't yet reached that end
                if (Input.GetKeyDown(KeyCode.Escape)) {
                    TeleportToEnd();
                    OnFinished();
                }

            } else {
                OnFinished();
            }
        }
    }

    protected void LateUpdate() {
        if (moveWithLateUpdate) {
            base.LateUpdate();

            if (!ReachedEnd) {


                // If you press escape, teleport to the end of the camera if it hasn't yet reached that end
                if (Input.GetKeyDown(KeyCode.Escape)) {
                    TeleportToEnd();
                    OnFinished();
                }

            } else {
                OnFinished();
            }
        }
    }

    #endregion

    /// <summary>
    /// Destroy removes only this component, so updates stop after this frame. FarmCamera resumes
    /// from the position and forward the track left it at. The receiver need not implement
    /// OnFinishedCameraTrack.
    /// </summary>
    private void OnFinished() {
        SetGUI(true);

        if(farmCamera != null) {
            farmCamera.enabled = true;
            farmCamera.SetOverride(farmCamera.transform.position, farmCamera.transform.forward, Vector3.right, true);
        }
        
        if(eventReceiver != null) {
            eventReceiver.SendMessage("OnFinishedCameraTrack", this, SendMessageOptions.DontRequireReceiver);
        }
        
        Destroy(this);
    }

    private void SetGUI(bool enabled) {
        GUICamera.SetState(enabled);
    }
}
