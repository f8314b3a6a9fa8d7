/*
 * Serializable tuning values held by PlayerBase; MovementMask is the layer filter for the ground
 * raycast in TeleportToGround.
 */
using UnityEngine;
using UnityEngine.Events;

namespace RenvoVex
{
    [System.Serializable]
    public class PlayerSettings
    {
        public LayerMask MovementMask;
        public LayerMask InteractionMask;

        public float acceleration = 30f;
        public float walkSpeed = 30f;
        public float rotationSpeed = 300f;

        public float pathFindingStopDistance = 3f;

        public float interactionRange = 5f;
    }
}
