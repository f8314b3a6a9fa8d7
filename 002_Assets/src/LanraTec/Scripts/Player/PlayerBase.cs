/*
 * Shared base for player objects. On enable it looks up the state machine and nav agent and spawns
 * an optional movement marker, which it removes on disable. It forwards state queries and
 * transitions to the PlayerStateMachine. Subclasses hook in through OnPlayerDisabled and
 * OnAvatarAttach. RefetchCharacterComponents is separate so parts that depend on the avatar can be
 * found again after an avatar is attached.
 */
using UnityEngine;
using UnityEngine.AI;
namespace RenvoVex
{
    [RequireComponent(typeof(PlayerStateMachine))]
    public class PlayerBase : MonoBehaviour
    {
        /// <summary>
        /// Guards OnDisable so its hook and marker cleanup run once per enable; OnEnable clears it
        /// again.
        /// </summary>
        protected bool isDestroyed;
        public PlayerSettings settings = new PlayerSettings();
        public PlayerStateMachine stateMachine { get; internal set; }
        public CharacterController characterController { get; internal set; }
        public PlayerAnimationControl animationController { get; internal set; }
        public NavMeshAgent navMeshAgent { get; internal set; }
        public CharacterEquip characterEquip { get; internal set; }

        public string StateName
        {
            get
            {
                return stateMachine.state != null ? stateMachine.state.GetType().Name : "<none>";
            }
        }

        // Drag status
        public bool isDragged { get; set; }

        [HideInInspector]
        public GameObject MovementMarker;

        public GameObject MovementMarkerPrefab;

        protected void RefetchComponents()
        {
            stateMachine = GetComponentInChildren<PlayerStateMachine>();
            navMeshAgent = GetComponentInChildren<NavMeshAgent>();
        }
        /// <summary>
        /// Searches children, so components on a newly attached avatar child are found when this is
        /// called after the avatar changes.
        /// </summary>
        protected void RefetchCharacterComponents()
        {
            animationController = GetComponentInChildren<PlayerAnimationControl>();
            characterEquip = GetComponentInChildren<CharacterEquip>();
        }

        protected void Awake()
        {
        }

        void OnEnable()
        {
            isDestroyed = false;
            RefetchComponents();

            if (MovementMarkerPrefab != null)
            {
                // The marker is its own root object at the world origin with the prefab's
                // rotation, so it does not follow this player and has to be destroyed in
                // OnDisable.
                MovementMarker = GameObject.Instantiate(MovementMarkerPrefab, Vector3.zero, MovementMarkerPrefab.transform.rotation);
            }
        }

        void OnDisable()
        {
            if (isDestroyed) return;
            isDestroyed = true;

            OnPlayerDisabled();
            if (MovementMarker != null)
            {
                Destroy(MovementMarker);
            }
        }

        protected virtual void OnPlayerDisabled()
        {
        }

        public virtual void OnAvatarAttach()
        {
        }

        public bool InState<State>() where State : PlayerState
        {
            return stateMachine.In<State>();
        }
        public bool Transition<OldState>(PlayerState newState) where OldState : PlayerState
        {
            return stateMachine.Transition<OldState>(newState);
        }
        /// <summary>
        /// Returns null when the machine is in any other state, so callers can test and cast in one
        /// step.
        /// </summary>
        public State GetState<State>() where State : PlayerState
        {
            if (stateMachine.In<State>())
                return stateMachine.state as State;
            return null;
        }

        public void TeleportToGround(Vector3 position, Quaternion rotation)
        {
            RaycastHit hit = new RaycastHit();
            // The cast starts 3 units above and runs 6 units down, so ground from 3 above to 3
            // below the target is found: a target at y = 10 searches from y = 13 to y = 7. With no
            // hit, the raw position is used.
            var rpos = position + new Vector3(0f, 3f, 0f);
            if (Physics.Raycast(rpos, Vector3.down, out hit, 6f, settings.MovementMask))
            {
                transform.position = hit.point;
                transform.rotation = rotation;
            }
            else
            {
                transform.position = position;
                transform.rotation = rotation;
            }
        }
    }
}
