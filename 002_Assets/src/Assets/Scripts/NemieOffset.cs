/*
 * Eases a child model's local position toward an offset chosen by the character's state, and moves
 * the sphere collider's centre when that state changes. Start finds the NemieOffsetSettings in
 * children, then takes its offsetTransform or else searches for a transform named "nemie", and
 * records that model's rest position. Callers change state through SetState or SetStateIfState.
 * Update then moves the model toward rest plus offset, and ForceTranslate places it there at once.
 * Dragged, tossed and walking offsets are along Y, and climbing is along negative Z.
 */
using UnityEngine;

public class NemieOffset : MonoBehaviour {

    private SphereCollider sphereCollider;

    private NemieOffsetSettings offsetSettings;

    public float offsetSpeed = 1f;

    private Transform nemieTransform;

    /// <summary>
    /// Local rest position of the model, captured once in Start; every target is measured from it,
    /// so the offsets never build up.
    /// </summary>
    private Vector3 nemieTransformDefPos = Vector3.zero;

    private NemieState nemieState;

    private void Start() {
        sphereCollider = GetComponent<Collider>() as SphereCollider;
        offsetSettings = GetComponentInChildren<NemieOffsetSettings>();
        if (offsetSettings.offsetTransform != null) {
            nemieTransform = offsetSettings.offsetTransform;
        } else {
            nemieTransform = transform.Search("nemie", 1);
        }
        if (nemieTransform != null) {
            nemieTransformDefPos = nemieTransform.localPosition;
        }
    }

    private void Update() {
        if (nemieTransform != null) {
            // Any state not listed below leaves the target at the local origin rather than at the
            // rest position.
            Vector3 value = Vector3.zero;
            switch (nemieState) {
                case NemieState.Flying: {
                    value = nemieTransformDefPos;
                    break;
                }
                case NemieState.Dragged: {
                    value = nemieTransformDefPos + new Vector3(0f, offsetSettings.draggedMoveOffset, 0f);
                    break;
                }
                case NemieState.Tossed: {
                    value = nemieTransformDefPos + new Vector3(0f, offsetSettings.tossedMoveOffset, 0f);
                    break;
                }
                case NemieState.Walking: {
                    value = nemieTransformDefPos + new Vector3(0f, offsetSettings.groundMoveOffset, 0f);
                    break;
                }
                case NemieState.Climbing: {
                    value = nemieTransformDefPos + new Vector3(0f, 0f, -offsetSettings.climbMoveOffset);
                    break;
                }
            }
            // Moves at most offsetSpeed units per second. With offsetSpeed 1 at 60 fps, that is
            // about 0.017 per frame, so a 1-unit offset is reached in about one second.
            nemieTransform.localPosition = Vector3.MoveTowards(nemieTransform.localPosition, value, offsetSpeed * Time.deltaTime);
        }
    }

    /// <summary>
    /// A conditional transition: the state changes only if it is still ifState, so a later
    /// transition to another state is not overwritten.
    /// </summary>
    public void SetStateIfState(NemieState setState, NemieState ifState) {
        if (nemieState == ifState) {
            SetState(setState);
        }
    }

    public void SetState(NemieState state) {
        // Setting the current state again does nothing, so the collider centre is only rewritten
        // on a real change.
        if (nemieState != state) {
            nemieState = state;
            switch (nemieState) {
                case NemieState.Walking: {
                    sphereCollider.center = new Vector3(0f, offsetSettings.groundCollisionOffset, 0f);
                    break;
                }
                case NemieState.Climbing: {
                    sphereCollider.center = new Vector3(0f, 0f, -offsetSettings.climbCollisionOffset);
                    break;
                }
                // Flying, dragged, tossed and any other state keep the collider centred.
                default: {
                    sphereCollider.center = Vector3.zero;
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Applies the same per-state target as Update, but sets the position directly instead of
    /// easing toward it.
    /// </summary>
    public void ForceTranslate() {
        if (nemieTransform != null) {
            switch (nemieState) {
                case NemieState.Flying: {
                    nemieTransform.localPosition = nemieTransformDefPos;
                    break;
                }
                case NemieState.Dragged: {
                    nemieTransform.localPosition = nemieTransformDefPos + new Vector3(0f, offsetSettings.draggedMoveOffset, 0f);
                    break;
                }
                case NemieState.Tossed: {
                    nemieTransform.localPosition = nemieTransformDefPos + new Vector3(0f, offsetSettings.tossedMoveOffset, 0f);
                    break;
                }
                case NemieState.Walking: {
                    nemieTransform.localPosition = nemieTransformDefPos + new Vector3(0f, offsetSettings.groundMoveOffset, 0f);
                    break;
                }
                case NemieState.Climbing: {
                    nemieTransform.localPosition = nemieTransformDefPos + new Vector3(0f, 0f, -offsetSettings.climbMoveOffset);
                    break;
                }
            }
        }
    }
}
