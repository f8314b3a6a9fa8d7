/*
 * Drives a camera rig each frame according to the global camera mode (free follow or zones, set
 * point, rail, track or zoo). Each mode computes a desired position and rotation and then eases
 * the rig toward them. Shared helpers blend weighted targets into one subject point and move the
 * rig either by smooth damping or by a distance-scaled speed. In free mode a collider test can
 * pull the rig in toward the subject. A swappable configuration object holds distances, speeds,
 * field of view and shake; SetCameraFocus temporarily rewrites its FOV and the target list. After
 * the mode update, the FOV is eased toward its configured value and a shake offset is applied to
 * the camera transform's local position.
 */
using System.Collections.Generic;
using UnityEngine;

public class FarmCamera : MonoBehaviour
{
    /**********************
        Inspector Vars     
    **********************/
    public bool intersectionTest;
    /// <summary>
    /// When set, every mode snaps rotation to its goal. Positions snap too, except that
    /// MoveToTarget still uses its speed curve when CameraSmoothMovement is off.
    /// </summary>
    public bool ignoreInterpolation;
    public bool overrideFov;
    /// <summary>
    /// What these nodes mean depends on the mode. In free mode the first node pins position and
    /// rotation; in set-point mode it anchors position; in zoo mode nodes within 35 units orient
    /// the view; in rail mode without a track they form the rail.
    /// </summary>
    public Transform[] CameraControlNodes;
    public CameraTarget[] Targets;
    /// <summary>
    /// When true, rail mode uses overridePosition, overrideForward and overrideRailDirection in
    /// place of the track or control nodes; SetOverride writes all four.
    /// </summary>
    public bool OverrideControlNodes;
    public Vector3 overridePosition;
    public Vector3 overrideForward;
    public Vector3 overrideRailDirection;

    public LayerMask CameraCollisionLayers;
    
    /// <summary>
    /// Used when no override is set. Awake points settings at this same instance, so FOV edits made
    /// by SetCameraFocus land here unless an override is active.
    /// </summary>
    public CameraConfiguration defaultSettings = new CameraConfiguration();
    
    public Track currentTrack;
    /// <summary>
    /// Fractional index along currentTrack.path. Rail mode recomputes it every frame from the
    /// subject's position; track mode only reads and clamps it.
    /// </summary>
    public float currentTrackPosition;

    /// <summary>
    /// Each curve is sampled with a 0..1 ratio. The speed curve uses distance / 7 in MoveToTarget;
    /// the other three use the clamped subject distance over TargetMaxDistance in rail mode.
    /// </summary>
    public AnimationCurve DistanceSpeedRatio;
    public AnimationCurve DistanceAngleRatio;
    public AnimationCurve DistanceHeightRatio;
    public AnimationCurve DistanceDistanceRatio;

    /// <summary>
    /// Default rail direction, normalized each frame. It is replaced by the control node's right
    /// vector or by the override direction when those apply.
    /// </summary>
    public Vector3 RailCameraMovementVector = Vector3.right;

    public float focusCameraFOV = 20f;
    public float overrideFovValue = 50f;

    /**********************
             Privates     
    **********************/
	private float fovBeforeFocus;
    /// <summary>
    /// Per-frame goals written by the mode updates. They are read by MoveToTarget, the rotation
    /// easing, DesiredLookForward and GetFutureCamera.
    /// </summary>
    private Quaternion desiredLookRotation = Quaternion.identity;
    private Vector3 desiredCameraPosition = Vector3.zero;
    /// <summary>
    /// Point the free camera looks at. FollowTargets runs before LookAtTargets, so it reads the
    /// previous frame's value.
    /// </summary>
    private Vector3 currentCameraLookPosition = Vector3.zero;

    private Transform CameraTransform;

    private Vector3 velocity;
    private Vector3 motion;

	/// <summary>
	/// Saved by the first SetCameraFocus call and restored, together with fovBeforeFocus, when
	/// focus is cleared with a null target.
	/// </summary>
	private FarmCamera.CameraTarget[] targetsBeforeFocus;

    /// <summary>
    /// Damping velocities shared by all modes. ResetSmoothingParameters zeroes the movement and
    /// rotation ones but leaves smoothShake.
    /// </summary>
    private Vector3 smoothShake = Vector3.zero;
    private Vector3 smoothMovement = Vector3.zero;
    private Vector3 smoothRotFwd = Vector3.zero;
    private Vector3 smoothRotUp = Vector3.zero;

    private CameraConfiguration overrideSettings;
    private CameraConfiguration settings;
    
	private bool focusing = false;

    /// <summary>
    /// SmoothDamp velocity for the field-of-view easing in LateUpdate.
    /// </summary>
    private float smoothFov = 0f;
    /// <summary>
    /// Found on this object or a child in Awake. The mode updates move this object's transform,
    /// while shake moves the camera's own transform locally.
    /// </summary>
    public Camera camera { get; private set; }

    public CameraConfiguration CurrentCameraSettings { get { return settings; } }
    /// <summary>
    /// Forward of the goal rotation, which can differ from the current facing while the rotation is
    /// still easing.
    /// </summary>
    public Vector3 DesiredLookForward { get { return desiredLookRotation * Vector3.forward; } }
    
    private void Awake()
    {
        // Requires a Camera in this hierarchy; CameraTransform and settings are both needed by the
        // first LateUpdate.
        camera = GetComponentInChildren<Camera>();
        CameraTransform = camera.transform;
        settings = defaultSettings;
    }

    // Follow zoom
    private void UpdateFreeCamera()
    {
        // override
        if (CameraControlNodes != null && CameraControlNodes.Length > 0)
        {
            // A first control node pins both goals. If targets exist, LookAtTargets below still
            // replaces the rotation goal.
            desiredCameraPosition = CameraControlNodes[0].position;
            desiredLookRotation = CameraControlNodes[0].rotation;
        }
            // normal camera
        else
        {
            // ZONES keeps the camera on its current side of the previous look point; FOLLOW places
            // it behind the first target's facing.
            if (GameSettings.CameraSetting == GameSettings.CameraMode.ZONES)
            {
                FollowTargets();
            }
            else
            {
                if (Targets.Length > 0)
                    FollowTransform(Targets[0].target);
            }
        }

        // look target
        if (Targets != null && Targets.Length > 0)
            LookAtTargets();
        else
        {
            // With no targets, the look point is one unit ahead of the current facing.
            currentCameraLookPosition = transform.position + transform.forward;
        }

        // Position is eased before rotation, and the intersection test runs last so that it can
        // override the eased position.
        MoveToTarget();

        // rotation
        // interp
        if (!ignoreInterpolation)
        {
            // Damped rotation uses CameraRotationTime; otherwise RotateTowards turns at most
            // CameraRotationSpeed degrees per second.
            if (settings.CameraSmoothRotation)
                transform.rotation = Utility.QuaternionSmoothDamp(transform.rotation, desiredLookRotation, ref smoothRotFwd, ref smoothRotUp, settings.CameraRotationTime);
            else
                transform.rotation = Quaternion.RotateTowards(transform.rotation, desiredLookRotation, settings.CameraRotationSpeed * Time.deltaTime);
        }
            // direct 
        else
        {
            transform.rotation = desiredLookRotation;
        }

        // intersection test
        if (intersectionTest)
        {
            // Pulls the rig toward the look point when colliders block the view, keeping at least
            // MinimumDistance from it.
            transform.position = GetCameraIntersection(currentCameraLookPosition, settings.MinimumDistance);
        }
    }

    // camera position set and will point at target
    private void UpdatePointCamera()
    {
        // Set-point mode has no anchor without control nodes, so the rig is left untouched this
        // frame.
        if (CameraControlNodes == null || CameraControlNodes.Length == 0) { return; }
        // set position node
        desiredCameraPosition = CameraControlNodes[0].position;
        desiredCameraPosition.y += settings.CameraHeight;

        Vector3 targetPosition = GetTargetsPosition();

        // rotate horizontally to face targets
        Vector3 dir = (targetPosition - transform.position);
        // The direction is measured from the current position, so the look goal keeps updating
        // while the rig travels to the node.
        dir.Normalize();
        desiredLookRotation = Quaternion.LookRotation(dir);

        // interp
        if (!ignoreInterpolation)
        {
            if (settings.CameraSmoothRotation)
                transform.rotation = Utility.QuaternionSmoothDamp(transform.rotation, desiredLookRotation, ref smoothRotFwd, ref smoothRotUp, settings.CameraRotationTime);
            else
                transform.rotation = Quaternion.RotateTowards(transform.rotation, desiredLookRotation, settings.CameraRotationSpeed * Time.deltaTime);
        }
            // direct 
        else
        {
            transform.rotation = desiredLookRotation;
        }

        // Unlike the free camera, this mode eases rotation before moving.
        MoveToTarget();
    }

    // follow a track
    private void UpdateTrackCamera()
    {
        if (currentTrack != null)
        {
            // Keeps the index within 0..path.Length before sampling the track.
            currentTrackPosition = Mathf.Clamp(currentTrackPosition, 0, currentTrack.path.Length);
            
            // set position
            Vector3 newTrackPosition = currentTrack.GetWorldPositionAtIndex(currentTrackPosition);
            // set rotation
            Quaternion newTrackRotation = currentTrack.GetWorldRotationAtIndex(currentTrackPosition);

            // Stored so DesiredLookForward reports the track heading; desiredCameraPosition is not
            // written in this mode.
            desiredLookRotation = newTrackRotation;

            // interp
            if (!ignoreInterpolation)
            {
                // translation
                if (settings.CameraSmoothMovement)
                    transform.position = Vector3.SmoothDamp(transform.position, newTrackPosition, ref smoothMovement, settings.CameraMovementTime);
                else
                    transform.position = Vector3.MoveTowards(transform.position, newTrackPosition, settings.CameraMovementSpeed * Time.deltaTime);

                // rotation
                if (settings.CameraSmoothRotation)
                    transform.rotation = Utility.QuaternionSmoothDamp(transform.rotation, newTrackRotation, ref smoothRotFwd, ref smoothRotUp, settings.CameraRotationTime);
                else
                    transform.rotation = Quaternion.RotateTowards(transform.rotation, newTrackRotation, settings.CameraRotationSpeed * Time.deltaTime);
            }
            // direct 
            else
            {
                transform.position = newTrackPosition;
                transform.rotation = newTrackRotation;
            }
        }
    }

    /// <summary>
    /// Narrows the view onto target by blending the first current target and target at equal
    /// weight. It sets the FOV so that a span of height units fills the view at the current
    /// distance. Passing null restores the saved targets and FOV.
    /// </summary>
    public void SetCameraFocus(Transform target, float height = 3f)
    {
		// turn off focus
		if (target == null) {
			if (focusing) {
				Targets = targetsBeforeFocus;
				settings.CameraFOV = fovBeforeFocus;
				focusing = false;
			}
			return;
		}

		// Only the first call of a focus saves state, so chained focus calls still restore the
		// targets and FOV from before focusing began.
		if (!focusing) {
					targetsBeforeFocus = Targets;
					fovBeforeFocus = settings.CameraFOV;
		}

		// get distance 
		float targetDistance = Vector3.Distance (transform.position, target.position);
		// Example: height 3 at distance 10 gives 2 * atan(0.15) ≈ 0.298 rad ≈ 17.1 degrees.
		float newFov = 2f * Mathf.Atan (height * 0.5f / targetDistance) * Mathf.Rad2Deg;
	
		
        // Only the first current target is kept; any further targets drop out of the blend until
        // focus is cleared.
        CameraTarget[] newTargets = new CameraTarget[Targets.Length > 0 ? 2 : 1];

        if (Targets.Length > 0)
            newTargets[0] = new CameraTarget(Targets[0].target, 0.5f);
        newTargets[newTargets.Length - 1] = new CameraTarget(target, 0.5f);
        Targets = newTargets;

        // Writes into the active configuration instance, and LateUpdate then eases the lens toward
        // this value.
        settings.CameraFOV = newFov;

		focusing = true;
    }

    /// <summary>
    /// Snaps the rig to the current track index without easing. It does nothing outside TRACK mode
    /// or when there is no track.
    /// </summary>
    public void ForceTrackCameraPosition() { 
        if(GameSettings.CameraSetting == GameSettings.CameraMode.TRACK && currentTrack != null)
        {
            currentTrackPosition = Mathf.Clamp(currentTrackPosition, 0, currentTrack.path.Length);

            // set position
            Vector3 newTrackPosition = currentTrack.GetWorldPositionAtIndex(currentTrackPosition);
            // set rotation
            Quaternion newTrackRotation = currentTrack.GetWorldRotationAtIndex(currentTrackPosition);

            transform.position =  newTrackPosition;
            transform.rotation = newTrackRotation;
        }
    }

    /// <summary>
    /// The FOV velocity smoothFov and the shake velocity smoothShake keep their values.
    /// </summary>
    public void ResetSmoothingParameters() {
        smoothMovement = Vector3.zero;
        smoothRotUp = Vector3.zero;
        smoothRotFwd = Vector3.zero;
    }

    /// <summary>
    /// Places the camera behind the subject, opposite the yaw of nearby control nodes, at
    /// CameraDistance and CameraHeight.
    /// </summary>
    private void UpdateZooCamera(){
        Vector3 targetPosition = GetTargetsPosition();

        // look for zoo camera nodes within a certain distance of the main target
        List<Transform> subjectNodes = new List<Transform>();
        for (int i = 0; i < CameraControlNodes.Length; i++) {
            float subjectDistance = Vector3.Distance(targetPosition, CameraControlNodes[i].position);
            // Only nodes within 35 units of the blended subject count. With none, orientation
            // stays identity, so the camera sits on the world -Z side of the subject.
            if (subjectDistance < 35) {
                subjectNodes.Add(CameraControlNodes[i]);
            }
        }

        // sort the nodes closest to furtherest
        subjectNodes.Sort(delegate (Transform t1, Transform t2) {
            float dist1 = Vector3.Distance(t1.position, targetPosition);
            float dist2 = Vector3.Distance(t2.position, targetPosition);
            if (dist1 < dist2) {
                return -1;
            }
            else if (dist1 > dist2) {
                return 1;
            }
            return 0;
        });

        // weight the nodes based on distance
        Quaternion orientation = Quaternion.identity;
        if (subjectNodes.Count == 1) {
            orientation = subjectNodes[0].rotation;
        }
        else if (subjectNodes.Count > 1) {
            Transform node1 = subjectNodes[0];
            Transform node2 = subjectNodes[1];

            float nodeDistance1 = Vector3.Distance(node1.position, targetPosition);
            float nodeDistance2 = Vector3.Distance(node2.position, targetPosition);
            float nodeWeight1 = 1f - (nodeDistance1 / 35.0f);
            float nodeWeight2 = 1f - (nodeDistance2 / 35.0f);
            // Example: distances 21 and 28 give weights 0.4 and 0.2, so the factor is 1 - 0.6 =
            // 0.4 toward the second node. Distances 7 and 21 sum past 1 and give 0, so the first
            // node's rotation is used alone.
            float nodeWeigth3 = 1f - Mathf.Clamp01(nodeWeight1+nodeWeight2);

            orientation = Quaternion.Slerp(node1.rotation, node2.rotation, nodeWeigth3);
        }

        // calculate the subject forward direction
        Vector3 forward = orientation * Vector3.forward;
        // Flattened so that only the nodes' yaw affects placement.
        forward.y = 0f;
        forward.Normalize(); 

        // reverse the forward direction to look at the target
        Vector3 lookDir = -forward;
        
        // calculate a camera position with the forward direction and target position
        Vector3 cameraPosition = targetPosition + (lookDir * CurrentCameraSettings.CameraDistance);
        cameraPosition.y += CurrentCameraSettings.CameraHeight;

        // calculate look rotation
        desiredLookRotation = Quaternion.LookRotation(targetPosition- transform.position);
        // The look goal is aimed from the current position rather than the new goal, so the view
        // tracks the subject while the rig travels.
        desiredCameraPosition = cameraPosition;

        MoveToTarget();

        // interpolate
        if (!ignoreInterpolation)
        {
            if (settings.CameraSmoothRotation)
                transform.rotation = Utility.QuaternionSmoothDamp(transform.rotation, desiredLookRotation, ref smoothRotFwd, ref smoothRotUp, settings.CameraRotationTime);
            else
                transform.rotation = Quaternion.RotateTowards(transform.rotation, desiredLookRotation, settings.CameraRotationSpeed * Time.deltaTime);
        }
            // direct 
        else
        {
            transform.rotation = desiredLookRotation;
        }
    }

    /// <summary>
    /// With a track, derives a track index from the subject's distances to the track's end nodes
    /// and returns early. Otherwise it builds a rail frame from two control nodes or from the
    /// override vectors and offsets the camera from that frame.
    /// </summary>
    private void UpdateRailCamera()
    {
        Vector3 blendedSubjectPosition = GetTargetsPosition();
        
        Vector3 normalizedRailDirection = RailCameraMovementVector.normalized;
        Vector3 compensatedSplineNodePosition = Vector3.zero;
        Vector3 compensatedSplineNodeForward = Vector3.forward;

        if (!OverrideControlNodes)
        {
            if(currentTrack != null)
            {
                float subjectDistanceToStart = 0f;
                float subjectDistanceToEnd = 0f;
                int splineNodeLength = currentTrack.path.Length;
                // Only the first and last path nodes locate the subject; intermediate nodes matter
                // only through GetWorldPositionAtIndex.
                Transform splineNodeStart = currentTrack.path[0];
                Transform splineNodeEnd = currentTrack.path[splineNodeLength-1];

                subjectDistanceToStart = Vector3.Distance(blendedSubjectPosition, splineNodeStart.position);
                subjectDistanceToEnd = Vector3.Distance(blendedSubjectPosition, splineNodeEnd.position);

                float totalSplineNodeDistance = Vector3.Distance(splineNodeStart.position, splineNodeEnd.position);
                
                float totalTriangulatedDistance = subjectDistanceToStart + subjectDistanceToEnd;
                float huh = 0.5f;
                Vector2 triangledDistances = new Vector2(subjectDistanceToStart, subjectDistanceToEnd);
                // Off the straight start-to-end line, the two distances sum to more than the span.
                // The excess is added to the larger distance and taken from the smaller.
                if (totalTriangulatedDistance > totalSplineNodeDistance)
                {
                    float tStretch = totalTriangulatedDistance - totalSplineNodeDistance;
                    if (triangledDistances.x > triangledDistances.y)
                    {
                        triangledDistances.x += tStretch;
                        triangledDistances.y -= tStretch;
                    }
                    else
                    {
                        triangledDistances.x -= tStretch;
                        triangledDistances.y += tStretch;
                    }
                }

                // Example: span 10 with distances 3 and 9 gives a sum of 12 and an excess of 2, so
                // x becomes 1 and huh is 0.1.
                huh = triangledDistances.x / totalSplineNodeDistance;
                // Maps the fraction onto node indices; for example, 0.1 with 5 nodes gives index
                // 0.4.
                float newPos = huh * (splineNodeLength - 1);

                currentTrackPosition = newPos;
                currentTrackPosition = Mathf.Clamp(currentTrackPosition, 0, currentTrack.path.Length);



                // set position
                Vector3 newTrackPosition = currentTrack.GetWorldPositionAtIndex(currentTrackPosition);

                // Raises the track point by the height curve. Example: distance 15 with limits
                // 2..10 clamps to 10 and samples the curve at 1.
                if (CurrentCameraSettings.TargetControlledHeight) {
                    float clampedDist = Mathf.Clamp(Vector3.Distance(blendedSubjectPosition, transform.position), CurrentCameraSettings.TargetMinDistance, CurrentCameraSettings.TargetMaxDistance);
                    float heightPos = DistanceHeightRatio.Evaluate(clampedDist / CurrentCameraSettings.TargetMaxDistance);

                    newTrackPosition.y += heightPos;
                }

                //interp
                if(!ignoreInterpolation)
                {
                    if (settings.CameraSmoothMovement)
                        transform.position = Vector3.SmoothDamp(transform.position, newTrackPosition, ref smoothMovement, settings.CameraMovementTime);
                    else
                        transform.position = Vector3.MoveTowards(transform.position, newTrackPosition, settings.CameraMovementSpeed * Time.deltaTime);
                }
                else
                {
                    transform.position = newTrackPosition;
                }
                

                // look towards the target
                Vector3 dirToSub = blendedSubjectPosition - transform.position;
                dirToSub.y = 0;
                dirToSub.Normalize();

                // compare angle to control node 
                Vector3 cameraForward = transform.forward;
                cameraForward.y = 0;
                cameraForward.Normalize();

                // The dot product is the cosine between the flat facing and the flat direction to
                // the subject. Below 0.8 (about 37 degrees off), the height offset tilts the look
                // goal; otherwise the goal stays level.
                float angle = Vector3.Dot(dirToSub, cameraForward);
                
                if (angle < 0.8f) { 
                    dirToSub.y += settings.CameraTargetHeightOffset;
                }

                desiredLookRotation = Quaternion.LookRotation(dirToSub);

                // interp
                if (!ignoreInterpolation)
                {
                    if (settings.CameraSmoothRotation)
                        transform.rotation = Utility.QuaternionSmoothDamp(transform.rotation, desiredLookRotation, ref smoothRotFwd, ref smoothRotUp, settings.CameraRotationTime);
                    else
                        transform.rotation = Quaternion.RotateTowards(transform.rotation, desiredLookRotation, settings.CameraRotationSpeed * Time.deltaTime);
                }
                    // direct 
                else
                {
                    transform.rotation = desiredLookRotation;
                }

                // The track case ends here, and the rail-frame code below is skipped.
                return;
            }
            else
            {
                // generate weighted interpolation
                float[] ws = new float[CameraControlNodes.Length];

                for (int i = 0; i < ws.Length; i++)
                {
                    float d = Vector3.Distance(blendedSubjectPosition, CameraControlNodes[i].position);
                    ws[i] = d;
                }

                int fn = 0;
                int sn = ws.Length > 1 ? 1 : 0;

                for (int i = 0; i < ws.Length; i++)
                    if (ws[i] < ws[fn])
                    {
                        sn = fn;
                        fn = i;
                    }
                    else if (i != fn && ws[i] < ws[sn])
                    {
                        sn = i;
                    }

                // swap if backward
                if (sn < fn)
                {
                    int iHat = fn;
                    fn = sn;
                    sn = iHat;
                }

                // Example: 12 units to node 2 and 4 units to node 3 give offSet 0.75, so the
                // factor is 2.75, near node 3.
                float offSet = ws[fn] / (ws[fn] + ws[sn]);
                int node = fn;

                float interpolationFactor = node + offSet;

                InterpolatedTransform controlTransform = GetControlNode(interpolationFactor);

                if (controlTransform != null)
                    normalizedRailDirection = controlTransform.right;

                if (controlTransform != null)
                {
                    compensatedSplineNodePosition = controlTransform.position;
                    compensatedSplineNodeForward = controlTransform.forward;
                }
            }
        }
        else
        {
            // The override vectors supply the whole rail frame directly.
            normalizedRailDirection = overrideRailDirection;
            compensatedSplineNodePosition = overridePosition;
            compensatedSplineNodeForward = overrideForward;
        }

        float forwardFheta = 0f;
        // controlProj is the camera-to-subject vector projected onto the frame's forward.
        // distanceProject measures the same from the frame origin. Both become 0..1 curve ratios
        // below.
        Vector3 controlNodeToTarget = blendedSubjectPosition - transform.position;
        Vector3 controlProj = Vector3.Project(controlNodeToTarget, compensatedSplineNodeForward);

        float forwardDistanceRatio = 0f;
        Vector3 distanceVector = blendedSubjectPosition - compensatedSplineNodePosition;
        Vector3 distanceProject = Vector3.Project(distanceVector, compensatedSplineNodeForward);

        // interpolated distance ratio
        if (settings.TargetMaxDistance > 0f)
        {
			// Example: a magnitude of 5 with limits 2..10 gives a ratio of 0.5.
			float controlValue = Mathf.Clamp(controlProj.magnitude, settings.TargetMinDistance, settings.TargetMaxDistance);
            forwardFheta = controlValue / settings.TargetMaxDistance;
            forwardFheta = Mathf.Clamp01(forwardFheta);

            float distValue = Mathf.Clamp(distanceProject.magnitude, settings.TargetMinDistance, settings.TargetMaxDistance);
            forwardDistanceRatio = distValue / settings.TargetMaxDistance;
            forwardDistanceRatio = Mathf.Clamp01(forwardDistanceRatio);
        }

        // set camera position
        Vector3 oTarget = blendedSubjectPosition - compensatedSplineNodePosition;
        // The goal is the frame origin, plus the subject's offset along the rail, plus forward
        // times (CameraDistance + curve). This makes the camera slide along the rail with the
        // subject while keeping a forward offset.
        desiredCameraPosition = compensatedSplineNodePosition + Vector3.Project(oTarget, normalizedRailDirection) + compensatedSplineNodeForward * (settings.CameraDistance+DistanceDistanceRatio.Evaluate(forwardDistanceRatio));
        // With TargetControlledHeight, the height is measured from the subject, whose y already
        // includes CameraTargetHeightOffset. Otherwise it is added to the height the goal already
        // has.
        if (settings.TargetControlledHeight) {
            desiredCameraPosition.y = blendedSubjectPosition.y+ settings.CameraHeight* DistanceHeightRatio.Evaluate(forwardFheta);
        }
        else {
            desiredCameraPosition.y += settings.CameraHeight* DistanceHeightRatio.Evaluate(forwardFheta);
        }
        // Shifts the goal sideways along the rail by CameraSideOffset.
        desiredCameraPosition += normalizedRailDirection.normalized * settings.CameraSideOffset;
        
        // apply position
        MoveToTarget();

        // apply rotation
        if (Targets != null && Targets.Length > 0)
        {
            // angle ratio
            controlProj += controlProj.normalized * DistanceAngleRatio.Evaluate(forwardFheta);

            // The angle curve lengthens the horizontal part of the look vector. The height is then
            // replaced by the true height difference plus the offset, so a larger curve value
            // gives a flatter pitch.
            controlProj.y = controlNodeToTarget.y+ settings.CameraTargetHeightOffset;
            Debug.DrawLine(transform.position, transform.position + controlProj);
            desiredLookRotation = Quaternion.LookRotation(controlProj.normalized);
        }
        else
        {
            // Without targets, the camera looks along the frame's forward, tilted by the height
            // offset.
            currentCameraLookPosition = transform.position + compensatedSplineNodeForward;
            currentCameraLookPosition.y += settings.CameraTargetHeightOffset;
            desiredLookRotation = Quaternion.LookRotation((currentCameraLookPosition - transform.position).normalized);
        }

        // interp
        if (!ignoreInterpolation)
        {
            if (settings.CameraSmoothRotation)
                transform.rotation = Utility.QuaternionSmoothDamp(transform.rotation, desiredLookRotation, ref smoothRotFwd, ref smoothRotUp, settings.CameraRotationTime);
            else
                transform.rotation = Quaternion.RotateTowards(transform.rotation, desiredLookRotation, settings.CameraRotationSpeed * Time.deltaTime);
        }
            // direct 
        else
        {
            transform.rotation = desiredLookRotation;
        }
    }

    private void UpdateShaking()
    {
        // x follows cos and y follows sin at separate frequencies, scaled by ShakeIntensity; for
        // example, intensity 1 keeps each axis within ±1 unit.
        Vector3 shakeUpdate = new Vector3(Mathf.Cos(Time.time * settings.ShakeFrequency.x), Mathf.Sin(Time.time * settings.ShakeFrequency.y), 0) * settings.ShakeIntensity;

        if (settings.ShakeInterpolate)
            CameraTransform.localPosition = Vector3.SmoothDamp(CameraTransform.localPosition, shakeUpdate, ref smoothShake, 0.5f);
        else
            CameraTransform.localPosition = shakeUpdate;
    }

    /// <summary>
    /// LateUpdate runs after every Update, so targets have already moved this frame when the rig
    /// follows them.
    /// </summary>
    private void LateUpdate()
    {
		// overrideFov takes precedence over the configuration. Differences over 0.1 degrees are
		// eased over about one second, but the FOV snaps while the screen is faded.
		float maxFov = overrideFov ? overrideFovValue : settings.CameraFOV;
		if (camera.fieldOfView != maxFov) {
			float deltaFov = Mathf.Abs(camera.fieldOfView - maxFov);
			if (deltaFov > 0.1f && !ScreenFade.IsFaded)
				camera.fieldOfView = Mathf.SmoothDamp (camera.fieldOfView, maxFov, ref smoothFov, 1f);
			else
				camera.fieldOfView = maxFov;
		} 


        // Exactly one mode updates per frame. Modes not listed here, such as NOTHING, leave the
        // rig in place.
        if (GameSettings.CameraSetting == GameSettings.CameraMode.ZONES || GameSettings.CameraSetting == GameSettings.CameraMode.FOLLOW)
        {
            UpdateFreeCamera();
        }
        else if (GameSettings.CameraSetting == GameSettings.CameraMode.SET_POINT)
        {
            UpdatePointCamera();
        }
        else if (GameSettings.CameraSetting == GameSettings.CameraMode.RAIL)
        {
            UpdateRailCamera();
        }
        else if (GameSettings.CameraSetting == GameSettings.CameraMode.TRACK)
        {
            UpdateTrackCamera();
        }
        else if (GameSettings.CameraSetting == GameSettings.CameraMode.ZOO)
        {
            UpdateZooCamera();
        }

        if (settings.ShakeEnabled)
        {
            UpdateShaking();
        }
        else
        {
            // With shake off, the offset eases back to zero instead of snapping.
            CameraTransform.localPosition = Vector3.SmoothDamp(CameraTransform.localPosition, Vector3.zero, ref smoothShake, 0.5f);
        }
    }
    
    // get the camera view projection in case the movement type allows for predition
    public void GetFutureCamera(out Matrix4x4 viewProjMatrix, out Vector3 position, out Quaternion rotation)
    {
        // Track mode predicts the pose at the track's end index. Other modes report the live
        // matrix, with either the current pose (NOTHING) or the goal pose.
        if(GameSettings.CameraSetting == GameSettings.CameraMode.TRACK)
        {
            if(currentTrack != null)
            {
                float endPathIndex = currentTrack.splinePathLength;

                // set position
                Vector3 newPosition = currentTrack.GetWorldPositionAtIndex(endPathIndex);
                // set rotation
                Quaternion newRotation = currentTrack.GetWorldRotationAtIndex(endPathIndex);

                // rotation + translation as new matrix
                Vector3 lookDir = (newRotation) * -Vector3.forward;
                Vector3 upDir = (newRotation) * Vector3.up;
                // The view matrix is the inverse of a transform facing -forward, because Unity's
                // camera space looks down -Z.
                Quaternion r = Quaternion.LookRotation(lookDir, upDir);
                Matrix4x4 m = Matrix4x4.TRS(newPosition, r, Vector3.one);

                Matrix4x4 inv = m.inverse;
                viewProjMatrix = camera.projectionMatrix * inv;
                
                position = newPosition;
                rotation = newRotation;
            }
            else
            {
                viewProjMatrix = camera.projectionMatrix * camera.worldToCameraMatrix;
                position = transform.position;
                rotation = transform.rotation;
            }
        }
        else if(GameSettings.CameraSetting == GameSettings.CameraMode.NOTHING){
            viewProjMatrix = camera.projectionMatrix * camera.worldToCameraMatrix;
            position = transform.position;
            rotation = transform.rotation;
        }
        else
        {
            // The matrix stays the live camera's while position and rotation report the goals, so
            // the three can disagree mid-ease.
            viewProjMatrix = camera.projectionMatrix * camera.worldToCameraMatrix;
            position = desiredCameraPosition;
            rotation = desiredLookRotation;
        }
        
    }

    public void OverrideSettings(CameraConfiguration settings)
    {
        overrideSettings = settings;

        // Null returns to defaultSettings. When focus ends, the saved FOV is written into
        // whichever configuration is active at that moment.
        this.settings = overrideSettings != null ? overrideSettings : defaultSettings;
    }

    public void SetOverride(Vector3 overridePosition, Vector3 overrideForward, Vector3 overrideRail, bool overrideActive = true)
    {
        this.overridePosition = overridePosition;
        this.overrideForward = overrideForward;
        overrideRailDirection = overrideRail;
        // Passing false makes rail mode ignore the stored vectors while keeping their values.
        OverrideControlNodes = overrideActive;
    }

    // returns an InterpolatedTransform from the CameraControl node array based off of a given interpolatedvalue
    private InterpolatedTransform GetControlNode(float interpolation)
    {
        if (CameraControlNodes == null)
            return null;

        int size = CameraControlNodes.Length;

        if (size == 0)
            return null;

        // Example: 2.25 blends node 2 and node 3 at 0.25; a whole number such as 3 returns node 3
        // alone; zero or below returns node 0.
        if (interpolation > 0)
        {
            float interp = interpolation;
            int otherNodeStart = Mathf.FloorToInt(interp);
            int otherNodeEnd = Mathf.CeilToInt(interp);

            if (otherNodeStart != otherNodeEnd)
            {
                float intPos = interp - (int)interp;
                return new InterpolatedTransform(CameraControlNodes[otherNodeStart], CameraControlNodes[otherNodeEnd], intPos);
            }
            else
                return new InterpolatedTransform(CameraControlNodes[otherNodeStart], CameraControlNodes[otherNodeEnd], 0);
        }
        else
            return new InterpolatedTransform(CameraControlNodes[0], CameraControlNodes[0], 0);
    }

    private void FollowTargets()
    {
        // Example: look point at the origin and camera at (6, 4, 8) gives the flat direction (0.6,
        // 0, 0.8). With distance 3 and height 3, the goal is (1.8, 3, 2.4).
        Vector3 targetForward = transform.position - currentCameraLookPosition;
        targetForward.y = 0;
        targetForward.Normalize();
        
        desiredCameraPosition = currentCameraLookPosition + targetForward * settings.CameraDistance;
        desiredCameraPosition.y += settings.CameraHeight;
    }

    /// <summary>
    /// Shifts the four near-plane corners to where they would be at minimumDistance from the
    /// target, then casts rays back to their current places. The nearest hit fraction decides how
    /// far out from the minimum position the camera may sit.
    /// </summary>
    private Vector3 GetCameraIntersection(Vector3 targetPosition, float minimumDistance)
    {
        // test camera view colliders
        Vector3[] colliderPoints = new Vector3[4];

        float fovY = camera.fieldOfView;
        float near = camera.nearClipPlane;
        float aspect = camera.aspect;

        // Near-plane size; for example, a 60-degree FOV at near 0.3 gives height ≈ 0.346, and with
        // aspect 16:9 the width is ≈ 0.616.
        float height = 2.0f * Mathf.Tan (fovY * 0.5f * Mathf.Deg2Rad) * near;
        float width = height * aspect;

        float halfWidth = width / 2f;
        float halfHeight = height / 2f;

        Vector3 up = transform.up;
        Vector3 right = transform.right;
        Vector3 center = camera.transform.position + (camera.transform.forward * near);

        colliderPoints[0] = center + up * halfHeight - right * halfWidth;
        colliderPoints[1] = center - up * halfHeight - right * halfWidth;
        colliderPoints[2] = center + up * halfHeight + right * halfWidth;
        colliderPoints[3] = center - up * halfHeight + right * halfWidth;

        float distanceToSubject = Vector3.Magnitude(transform.position - targetPosition);
        float adjustedMinDistance = distanceToSubject - minimumDistance;

        // Already at or inside the minimum distance, so no adjustment is made.
        if (adjustedMinDistance <= 0)
            return transform.position;

        // get dir
        Vector3 dir = Vector3.Normalize(transform.position - targetPosition);
        Vector3 adjustedCameraPosition = targetPosition + (dir * minimumDistance);


        float nearestHit = 1;

        for (int i = 0; i < 4; i++)
        {
            Vector3 collisionPoint = colliderPoints[i];

            Vector3 offset = collisionPoint - transform.position;
            Vector3 adjustedCameraPoint = adjustedCameraPosition + offset;
            Vector3 otherPoint = collisionPoint;
            // Every ray is as long as adjustedMinDistance, because each corner keeps the same
            // offset at both ends.
            float maxDistance = Vector3.Magnitude(adjustedCameraPoint-otherPoint);
            
            Ray ray = new Ray(adjustedCameraPoint, Vector3.Normalize(otherPoint - adjustedCameraPoint));
            Debug.DrawRay(adjustedCameraPoint, otherPoint - adjustedCameraPoint, Color.red);

            RaycastHit hit;
            if (Physics.Raycast(ray, out hit, maxDistance, CameraCollisionLayers.value))
            {
                // Example: subject 10 away, minimum 1, and a hit at 4.5 give 0.5, which places the
                // camera 1 + 4.5 = 5.5 units from the target.
                float hitValue = hit.distance / adjustedMinDistance;

                Debug.DrawLine(adjustedCameraPoint, hit.point, Color.blue);
                
                if (hitValue < nearestHit)
                    nearestHit = hitValue;
            }
        }
        
        if (nearestHit < 1)
        {
            Vector3 result = adjustedCameraPosition + dir * (adjustedMinDistance * nearestHit);

            return result;
        }

        return transform.position;
    }

    private void MoveToTarget()
    {
        // move using shifted smoothing
        if (settings.CameraSmoothMovement)
        {
            if(!ignoreInterpolation)
                transform.position = Vector3.SmoothDamp(transform.position, desiredCameraPosition, ref smoothMovement, settings.CameraMovementTime);
            else
                transform.position = desiredCameraPosition;
        }
        // move using speed curve
        else
        {
            float distance = Vector3.Magnitude(transform.position - desiredCameraPosition);
            // Speed follows a curve of distance over 7 units, capped at 1. Example: 3.5 units away
            // samples the curve at 0.5, and the result is multiplied by CameraMovementSpeed.
            float lerpValue = Mathf.Clamp01(distance / 7f);
            float resultSpeed = DistanceSpeedRatio.Evaluate(lerpValue) * settings.CameraMovementSpeed;

            Vector3 target = Vector3.MoveTowards(transform.position, desiredCameraPosition, resultSpeed * Time.deltaTime);
            Vector3 delta = target - transform.position;
            // Example: 0.7 keeps 70% of each frame's vertical step, so height lags behind
            // horizontal movement.
            delta.y *= settings.CameraHeightSmoothing;
            transform.position += delta;
        }
    }

    // get the Targets position weighted by weight value
    private Vector3 GetTargetsPosition()
    {
        Vector3 blendedSubjectPosition = Vector3.zero;

        // Null Targets returns the origin without the height offset.
        if (Targets == null)
            return blendedSubjectPosition;

        // Only active entries add to the pool, so weights are normalized among active targets; for
        // example, 0.5 and 0.5 give the midpoint.
        float WeightPool = 0;
        for (int i = 0; i < Targets.Length; i++)
        {
            if(Targets[i].active)
                WeightPool += Targets[i].weight;
        }

        for (int i = 0; i < Targets.Length; i++)
        {
            if (Targets[i].target == null || !Targets[i].active)
                continue;

            blendedSubjectPosition += Targets[i].target.position * (Targets[i].weight / WeightPool);
        }

        // Every mode's subject point therefore already includes CameraTargetHeightOffset.
        blendedSubjectPosition.y += settings.CameraTargetHeightOffset;

        return blendedSubjectPosition;
    }

    private void LookAtTargets()
    {   
        currentCameraLookPosition = GetTargetsPosition();

        Vector3 targetDeltaDir = currentCameraLookPosition - transform.position;
        // Levels the roll with world up while pitching toward the look point.
        Quaternion resultOrientation = Quaternion.LookRotation(targetDeltaDir.normalized, Vector3.up);
        
        desiredLookRotation = resultOrientation;
    }

    private void FollowTransform(Transform target)
    {
        // Sits CameraDistance behind the target along its full forward, including pitch, then
        // rises by CameraHeight.
        desiredCameraPosition = target.position - target.forward * settings.CameraDistance;
        desiredCameraPosition.y += settings.CameraHeight;
    }

    /// <summary>
    /// Entry in the subject blend. Inactive entries are skipped in both the weight sum and the
    /// position sum.
    /// </summary>
    [System.Serializable]
    public class CameraTarget
    {
        public Transform target;
        public float weight;
        public bool active;

        public CameraTarget(Transform target ,float weight)
        {
            this.target = target;
            this.weight = weight;
			this.active = true;
        }

        public CameraTarget(Transform target, float weight, bool active)
        {
            this.target = target;
            this.weight = weight;
            this.active = active;
        }
    }

    /// <summary>
    /// Virtual transform between two nodes. Position lerps and rotation slerps by a factor clamped
    /// to 0..1, and the direction properties derive from that rotation.
    /// </summary>
    private class InterpolatedTransform
    {
        public Transform transformA, transformB;
        public float interpolationValue;

        public InterpolatedTransform(Transform a, Transform b, float interpolation)
        {
            transformA = a;
            transformB = b;
            interpolationValue = Mathf.Clamp01(interpolation);
        }


        public Vector3 position
        {
            get { return Vector3.Lerp(transformA.position, transformB.position, interpolationValue); }
        }
        public Quaternion rotation
        {
            get { return Quaternion.Slerp(transformA.rotation, transformB.rotation, interpolationValue); }
        }
        public Vector3 forward
        {
            get { return rotation * Vector3.forward; }
        }
        public Vector3 right
        {
            get { return rotation * Vector3.right; }
        }
        public Vector3 back
        {
            get { return rotation * Vector3.back; }
        }
        public Vector3 left
        {
            get { return rotation * Vector3.left; }
        }
    }
    
    /// <summary>
    /// Shared by reference: settings points at the default instance or an override instance, so
    /// edits through CurrentCameraSettings or SetCameraFocus change that instance.
    /// </summary>
    [System.Serializable]
    public class CameraConfiguration
    {
        public bool CameraSmoothMovement;
        public bool CameraSmoothRotation;
        
        /// <summary>
        /// Speeds are units per second for MoveTowards and degrees per second for RotateTowards.
        /// The Time values below are SmoothDamp smooth times in seconds.
        /// </summary>
        public float CameraMovementSpeed = 3f;
        public float CameraRotationSpeed = 30f;

        public float CameraMovementTime = 0.2f;
        public float CameraRotationTime = 0.2f;

        public bool TargetControlledHeight = true;
        /// <summary>
        /// TargetMinDistance and TargetMaxDistance clamp subject distances before they are divided
        /// by TargetMaxDistance to form curve ratios.
        /// </summary>
        public float TargetMinDistance;

        public float CameraHeight = 3f;
        public float CameraDistance = 3f;
        public float CameraSideOffset;
        /// <summary>
        /// The closest the free-mode collider test lets the camera come to its look point.
        /// </summary>
        public float MinimumDistance = 1f;
        public float CameraTargetHeightOffset = 1f;
        public float CameraFOV = 70f;
        public float TargetMaxDistance = 10f;
        /// <summary>
        /// Fraction of each vertical step kept by speed-based movement.
        /// </summary>
        public float CameraHeightSmoothing = 0.7f;

        public bool ShakeEnabled;
        public bool ShakeInterpolate = true;
        /// <summary>
        /// Angular rates, per second of game time, for the x and y shake waves.
        /// </summary>
        public Vector2 ShakeFrequency = new Vector2(1.5f, 1.2f);
        public float ShakeIntensity = 1f;
    }
}
