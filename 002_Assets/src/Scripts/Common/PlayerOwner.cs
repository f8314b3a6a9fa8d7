/*
 * Drives the locally controlled player. Each frame it feeds touch input from the TapLayer on the
 * same object into the current state. Unless the player is being dragged, it then turns the avatar
 * and updates the state machine. FixedUpdate runs the state's fixed step under the same drag
 * check. The most recently started instance is kept in the static currentActivePlayer.
 */
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Events;

namespace RenvoVex
{
    public class PlayerOwner : PlayerClient
    {
        public static PlayerOwner currentActivePlayer = null;

        public PlayerOwner()
        {
        }

        public bool JoystickActive { get; set; }
        public Vector3 JoystickInput { get; set; }
        protected void Start()
        {
            currentActivePlayer = this;
        }

        protected override void OnPlayerDisabled()
        {
        }

        protected void Update()
        {
            var dt = Time.deltaTime;
            var tl = GetComponent<TapLayer>();

            // Input stops while the machine is stopping, but the updates below still run.
            if (!stateMachine.stopping)
            {
                if (tl.hasFocus)
                {
                    TouchInfo touch = tl.touch;
                    stateMachine.state.ProcessInput(touch);
                }
                else
                {
                    // Without focus, the state still receives an all-false touch at the origin
                    // every frame rather than no call at all.
                    stateMachine.state.ProcessInput(new TouchInfo(false, false, false, Vector3.zero));
                }

            }

            if (!isDragged)
            {
                UpdateClientPlayer();

                // Update the current state.
                stateMachine.UpdateState(dt);
            }
        }

        protected void FixedUpdate()
        {
            if (!isDragged)
            {
                var dt = Time.fixedDeltaTime;

                stateMachine.FixedUpdateState(dt);
            }
        }

        public void TeleportToPosition(Vector3 pos)
        {
            // Moves the player without the ground raycast that TeleportToGround does.
            transform.position = pos;
        }
    }
}
