/*
 * Shows or hides an ObjectTracker by setting its isVisible flag to this action's value on
 * execution. If no tracker is assigned directly, it is resolved from trackerObj.
 */
using UnityEngine;

public class ObjectTrackerVisibleStoryAction : SimpleStoryAction {

    public ObjectTracker objectTracker;
    public GameObject trackerObj;
    public bool isVisible = true;

    public override void InitializeAction(bool repeated) {
        base.InitializeAction(repeated);
        if (objectTracker == null) {
            if (trackerObj != null) {
                objectTracker = trackerObj.GetComponent<ObjectTracker>();
            } else {
                Debug.LogWarning("ObjectTrackerVisibleStoryAction expects an ObjectTracker.", this);
            }
        }
    }

    public override void ExecuteAction() {
        base.ExecuteAction();
        // A tracker not found during initialization is looked up again on execution.
        if (objectTracker == null && trackerObj != null) {
            objectTracker = trackerObj.GetComponent<ObjectTracker>();
        }
        if (objectTracker != null) {
            objectTracker.isVisible = isVisible;
        } else {
            Debug.LogWarning("ObjectTrackerVisibleStoryAction could not find ObjectTracker on object.", this);
        }
    }

    public override bool EvaluateErrors() {
        if (base.EvaluateErrors()) {
            return true;
        }

        // Reports an error only when neither the tracker nor an object to find it on is assigned.
        // A trackerObj without the component passes this check.
        return (objectTracker == null && trackerObj == null);
    }
}
