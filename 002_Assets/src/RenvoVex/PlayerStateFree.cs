/*
 * Handles the player's free-roaming state. A tap raycasts into the scene, sends the NavMeshAgent
 * to the hit point and places a movement marker there. An active joystick cancels that path and
 * drives the agent directly with Move, using camera-relative directions. Update chooses between
 * path velocity and joystick velocity, turns the player toward it and stores it in
 * currentVelocity. UpdateAnimation reads that value to choose Idle or Run. ProcessInput sets
 * pathfindingMovement, and Update clears it on joystick input or on arrival.
 */
using System;
using UnityEngine;
using UnityEngine.AI;

namespace RenvoVex
{
    public class PlayerStateFree : PlayerState
    {
        private const float MaxHoldAutoWalk = 0.25f;
        private const float AutoWalkTime = 1f;

        private Vector3 inputMoveDirection;
        private Vector3 currentVelocity = Vector3.zero;

        private bool pathfindingMovement;
         
        /// <summary>
        /// This value adds up frame time while a touch is held and resets on release.
        /// </summary>
        private float touchTime;

        public PlayerStateFree()
        {
            
        }

        protected override void Begin()
        {
            if (player.animationController != null) {
                player.animationController.Idle();
            }

            if (player.navMeshAgent != null) {
                // Rotation stays off on the agent because Update turns the player itself through
                // UpdateRotation.
                player.navMeshAgent.updateRotation = false;
                player.navMeshAgent.updatePosition = true;

                // This state walks on Walkable only. The spawning state also allows
                // SpawnRoomLayer.
                int walkableMask = 1 << NavMesh.GetAreaFromName("Walkable");
                player.navMeshAgent.areaMask = walkableMask;
            }
        }

        protected override void End()
        {
            
        }

        public override void OnPlayerTeleported()
        {
            inputMoveDirection = Vector3.zero;
        }

        public override void ProcessInput(TouchInfo touch)
        {
            base.ProcessInput(touch);
            if (touch.down)
            {
                //If our character is not doing an interaction
                if (!interacting)
                {
                    //Cast a ray to see if we are touching anything
                    LayerMask hitMask = player.settings.MovementMask;
                    Ray ray = Camera.main.ScreenPointToRay(touch.position);
                    RaycastHit rayHit;
                    // Each call with touch.down casts again, up to 100 units, so holding a touch
                    // keeps updating the destination.
                    if (Physics.Raycast(ray, out rayHit, 100, hitMask))
                    {
                        Vector3 dest = rayHit.point;
                        player.navMeshAgent.SetDestination(dest);

                        pathfindingMovement = true;

                        if (player.MovementMarker != null)
                        {
                            player.MovementMarker.SetActive(true);
                            // The marker goes to the agent's resolved destination, which can
                            // differ from the hit point.
                            player.MovementMarker.transform.position = player.navMeshAgent.destination;
                            Vector3 markerNormal = rayHit.normal;

                            // When the two points are 0.3 units or more apart, the floor normal is
                            // taken by casting down 2 units from 1 unit above the destination.
                            if (Vector3.Distance(rayHit.point, player.navMeshAgent.destination) >= 0.3f)
                            {
                                //need to update the ray to use the destintiatn position as the ray origin point otherwise it changes on the last point
                                //when the destination is on the wall and makes the color wrong that we are making interactable
                                ray = new Ray(player.navMeshAgent.destination + Vector3.up, Vector3.down);

                                if (Physics.Raycast(ray, out rayHit, 2.0f, hitMask))
                                {
                                    markerNormal = rayHit.normal;
                                }
                            }

                            player.MovementMarker.transform.up = markerNormal;
                        }
                    }
                }

                touchTime += Time.deltaTime;
            }
            else
            {
                touchTime = 0f;
            }
        }

        Vector3 LimitMovementDirectionByCamera(Vector3 movementDirection, Camera camera)
        {
            if (!GameSettings.LimitPlayerMovement) 
            {
                return movementDirection;
            }

            //find out how fast the player is moving towards the camera
            Vector3 camDir = camera.transform.forward;
            camDir.y = 0f;
            camDir.Normalize();

            // A dot product below -0.4 means the move points more than about 114° away from the
            // camera's flat forward, that is, toward the camera. Projecting onto the plane keeps
            // only the sideways part. A move straight at the camera projects to zero, Normalize
            // leaves it at zero, and the player does not move.
            float movingTowardsCamPower = Vector3.Dot(movementDirection, camDir);

            if (movingTowardsCamPower < -0.4f)
            {
                Vector3 dir = Vector3.ProjectOnPlane(movementDirection, camDir);
                dir.Normalize();
                movementDirection = dir;
            }

            return movementDirection;
        }

        public override void Update(float dt)
        {
            Vector3 playerDestinationDirection = Vector3.zero;

            PlayerOwner owner = player as PlayerOwner;


            if (owner.JoystickActive)
            {
                interacting = false;

                Vector3 forwards = Camera.main.transform.forward;
                Vector3 dirCamForwards = new Vector3(forwards.x, 0, forwards.z).normalized;
                Vector3 right = Camera.main.transform.right;
                Vector3 dirCamRight = new Vector3(right.x, 0f, right.z).normalized;
                dirCamRight *= -owner.JoystickInput.x;
                // Both joystick axes are negated before they are mapped onto the flattened camera
                // right and forward vectors.
                dirCamForwards *= -owner.JoystickInput.z;

                Vector3 movementDirection = dirCamForwards + dirCamRight;
                movementDirection = movementDirection.normalized;

                movementDirection = LimitMovementDirectionByCamera(movementDirection, Camera.main);

                inputMoveDirection = movementDirection;

                // Joystick input cancels any tap path so the two kinds of movement never run
                // together.
                player.navMeshAgent.ResetPath();
                pathfindingMovement = false;
            }
            else
            {
                inputMoveDirection = Vector3.zero;
            }

            Vector3 rotateDir = Vector3.zero;
            // This value is reset every frame, so the animation returns to Idle when neither
            // branch moves the player.
            currentVelocity = Vector3.zero;

            if (pathfindingMovement)
            {
                bool reachedDestination = (player.navMeshAgent.remainingDistance <= player.navMeshAgent.stoppingDistance);
                bool pathComplete = (player.navMeshAgent.pathStatus == NavMeshPathStatus.PathComplete);

                // A path is refreshed only when no computation is pending. On arrival, pathfinding
                // stops. Otherwise the same destination is requested again.
                bool shouldRefreshPath = (pathComplete || reachedDestination || !player.navMeshAgent.hasPath || player.navMeshAgent.isPathStale) && !player.navMeshAgent.pathPending;
                if (shouldRefreshPath)
                {
                    if (reachedDestination)
                    {
                        pathfindingMovement = false;
                    }
                    else
                    {
                        player.navMeshAgent.SetDestination(player.navMeshAgent.destination);
                    }
                }

                rotateDir = player.navMeshAgent.velocity.normalized;
                currentVelocity = player.navMeshAgent.velocity;
            }
            else if (inputMoveDirection != Vector3.zero)
            {
                //If our character isnt doing an interaction
                if (!interacting)
                {
                    playerDestinationDirection += inputMoveDirection * player.settings.walkSpeed;

                    Vector3 futureVelocity = playerDestinationDirection + player.navMeshAgent.velocity;
                    float futureMagnitude = futureVelocity.magnitude;
                    float tolerance = 0.02f;

                    //cap the velocity as we dont want the agent to go any faster than the walk speed
                    if (futureMagnitude - player.settings.walkSpeed > tolerance)
                    {
                        float excess = futureMagnitude - player.settings.walkSpeed;
                        // Example: with walkSpeed 2 and agent velocity 1 in the same direction,
                        // the future magnitude is 3 and the excess is 1. The velocity is then set
                        // to length 2 − 1 = 1. Overshoots of 0.02 or less are left alone.
                        futureVelocity = futureVelocity.normalized * (player.settings.walkSpeed - excess);
                        playerDestinationDirection = futureVelocity;
                    }
                    
                    //Move our agent using its internal movement
                    player.navMeshAgent.Move(playerDestinationDirection * dt);
                    rotateDir = playerDestinationDirection.normalized;
                }

                // While interacting, this stays zero, so the animation shows Idle.
                currentVelocity = playerDestinationDirection;
            }

            if (rotateDir.sqrMagnitude > 0)
            {
                UpdateRotation(Quaternion.LookRotation(rotateDir));
            }

            // Update movement marker
            if (player.MovementMarker != null)
            {
                // The marker is shown only while a tap path is being followed.
                player.MovementMarker.SetActive(pathfindingMovement);
            }

            UpdateAnimation();
        }

        void UpdateAnimation()
        {
            if (player.animationController == null) {
                return;
            }

            var velocity = currentVelocity;
            velocity.y = 0f;

        // Only horizontal speed counts. With walkSpeed 3, speeds up to 0.3 play Idle.
        if (velocity.magnitude <= player.settings.walkSpeed * 0.1f)
            {
                player.animationController.Idle();
            }
            else
            {
                player.animationController.Run();
            }
        }
    }
}
