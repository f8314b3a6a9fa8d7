/*
 * Per-character tuning read by NemieOffset: model offsets for each state, and collider-centre
 * offsets for walking and climbing.
 */
using UnityEngine;

public class NemieOffsetSettings : MonoBehaviour {

    public Transform offsetTransform;

    public float draggedMoveOffset;

    public float tossedMoveOffset;

    public float groundMoveOffset = 1f;

    public float groundCollisionOffset = 0.5f;

    public float climbMoveOffset = 1f;

    public float climbCollisionOffset = 0.5f;
}
