/*
 * Defines the base class for player behaviour states and the MonoBehaviour that runs one of them
 * at a time. A state is started with its player, which runs Begin, and stopped, which runs End; in
 * between it receives Update, FixedUpdate and input calls. The machine holds the current state
 * plus an outgoing one: a switch stops the old state immediately but starts the new one on a later
 * UpdateState call. The base state also turns screen touches into raycast interactions and drags,
 * and keeps the player on the ground.
 */
using UnityEngine;

namespace RenvoVex
{
    public abstract class PlayerState
    {
        public bool syncOnStopping = false;
        /// <summary>
        /// Set by Stop once a started state has ended; the machine polls it to decide when to start
        /// the next state.
        /// </summary>
        public bool stopped { get; protected set; }

        private const float HeightInterpolationTime = 0.2f;

        protected PlayerBase player;

        protected bool isOwner;
        protected bool isServer;
        private bool started = false;
        protected bool interacting = false;

        /// <summary>
        /// This is the tracked ground height used to ease descents when snapping with
        /// interpolation.
        /// </summary>
        private float currentPlayerY = 0f;
        private float heightVelocity = 0f;

        private DraggableActor draggedActor = null;

        protected abstract void Begin();
        protected abstract void End();

        /// <summary>
        /// Height is read after Begin, so any placement or snapping that Begin does becomes the
        /// baseline for interpolation.
        /// </summary>
        public void Start(PlayerBase player)
        {                        
            started = true;
            this.player = player;
            Begin();
            currentPlayerY = player.transform.position.y;
        }

        public void Stop()
        {
            // A state that was never started is not ended and stays not stopped.
            if (started)
            {
                stopped = true;
                End();
            }
        }
            
        public virtual void ProcessInput(TouchInfo touch)
        {
            // The first frame of a touch tries an interaction; later held frames move a drag begun
            // on that first frame; on release, StopDrag(true) ends the drag and the interaction
            // flag is cleared.
            if (touch.down)
            {
                if (touch.first)
                {
                    interacting = EvaluateInteraction(touch.position);

                    if (!interacting)
                        AnalysticDeadClick(touch.position);
                }
                else if (draggedActor != null)
                {
                    draggedActor.UpdateDrag(touch.position);
                }
                    
            }
            else if(draggedActor != null)
            {
                interacting = false;
                draggedActor.StopDrag(true);
                draggedActor = null;
            }
            else
            {
                interacting = false;
            }
        }
            
        public virtual void Update(float dt) { }
		public virtual void FixedUpdate (float dt) { }
        public virtual void OnPlayerTeleported() { }


        /// <summary>
        /// Returns true when the object has no InteractibleObject components or at least one of
        /// them accepted the player, and false when all of them declined; the story, drag and
        /// player checks below only affect the analytics flag. For example, a single component
        /// returning false gives false, which lets EvaluateInteraction try the next hit.
        /// </summary>
        protected bool InitiateInteraction(GameObject obj, Vector3 touchPos, Vector3 interactPos)
        {
            bool dead = true;
            bool analyticsHit = false;

            InteractibleObject[] interactibles = obj.GetComponents<InteractibleObject>();
            if (interactibles != null && interactibles.Length > 0)
            {
                bool interactibleNotHit = true;
                for(int i = 0; i < interactibles.Length; i++)
                {
                    if (interactibles [i].OnPlayerInteraction (player.gameObject, interactPos))
                    {
                        interactibleNotHit = false;
                        analyticsHit = true;
                    }   
                }

                if (interactibleNotHit) 
                {
                    dead = false;
                }
            }

            StoryAgent storyAgent = obj.GetComponent<StoryAgent>();
            if (storyAgent != null)
            {
                analyticsHit = true;
                storyAgent.OnPlayerInteraction(player.gameObject);
				UnitInteraction unit = obj.GetComponent<UnitInteraction>();
				if (unit)
					unit.OnInteraction();
            }

            DraggableActor draggable = obj.GetComponent<DraggableActor>();
            // Draggable and FarmPlayer components are looked up on the hit object first and then
            // on its direct parent, so colliders on child objects still count.
            if (draggable == null && obj.transform.parent != null)
            {
                draggable = obj.transform.parent.GetComponent<DraggableActor>();
            }
            if (draggable != null && draggable.enabled)
            {
                analyticsHit = true;
                // The drag is kept only if StartDrag accepts it; ProcessInput then passes later
                // touch positions to it.
                if (draggable.StartDrag(touchPos))
                {
                	draggedActor = draggable;
            	}
            }

            var farmPlayer = obj.GetComponent<FarmPlayer>();
            if (farmPlayer == null && obj.transform.parent != null)
            	farmPlayer = obj.transform.parent.GetComponent<FarmPlayer>();
            if (farmPlayer != null)
            {
				// Player-to-player interaction is allowed when there is no current area; otherwise
				// the area's flag applies, and in a story area the current stage's flag must also
				// allow it.
				var canInteractWithPlayers = true;
				var area = Map.CurrentArea;
				if (area != null)
				{
					canInteractWithPlayers = area.allowPlayerInteraction;

					var storyArea = area as StoryActionArea;
					if (storyArea != null)
					{
						canInteractWithPlayers = canInteractWithPlayers && storyArea.CurrentStage.allowPlayerInteraction;
					}
				}

				if (canInteractWithPlayers)
				{
				    Debug.Log("Pressed player " + farmPlayer.gameObject.name, farmPlayer.gameObject);
                    analyticsHit = true;
	                farmPlayer.OnInteraction (this.player.gameObject);
            	}
            }

            if (dead && !analyticsHit)
            {
                AnalysticDeadClick(touchPos);
            }

            return dead;
        }

        public void PreUpdate()
        {
        }

        protected void UpdateRotation(Quaternion lookDirection)
        {
            // The turn rate is a maximum in degrees per second, applied with the frame's
            // deltaTime.
            player.transform.rotation = Quaternion.RotateTowards (
                player.transform.rotation, lookDirection, 
                player.settings.rotationSpeed * UnityEngine.Time.deltaTime);
        }

        protected void UpdateRotation(Quaternion lookDirection, float rotationSpeed)
        {
            player.transform.rotation = Quaternion.RotateTowards (
                player.transform.rotation, lookDirection, 
                rotationSpeed * UnityEngine.Time.deltaTime);
        }

        protected bool SetEquipDefine(string define)
        {
            return false; // disabled for the release
        }

        protected void UnsetEquipDefine(string define)
        {
        }

        protected bool EvaluateInteraction(UnityEngine.Vector3 inputScreenPosition)
        {
            // Returns false without raycasting while touch input is not allowed.
            if (!TouchHelper.AllowTouch)
                return false;

            bool dead = false;
            LayerMask mask = player.settings.InteractionMask;
            Ray ray = Camera.main.ScreenPointToRay(inputScreenPosition);
            float range = player.settings.interactionRange;
            RaycastHit[] hitInfos = Physics.RaycastAll(ray, range, mask);

            // RaycastAll returns hits in no set order, so they are sorted nearest first, and the
            // nearest hit for which InitiateInteraction returns true ends the loop.
            hitInfos = Utility.Sort(hitInfos, (x, y) => { return x.distance.CompareTo(y.distance); });

            for (int i = 0; i < hitInfos.Length; i++)
            {
                GameObject obj = hitInfos[i].collider.gameObject;

                if (InitiateInteraction(obj, inputScreenPosition, hitInfos[i].point))
                {
                    dead = true;
                    break;
                }
            }

            return dead;
        }

        private static System.Comparison<RaycastHit> cs;

        protected void SnapPlayerToGround(bool interpolate = false)
        {
            // The ray starts 3 units above the player and runs 6 units down, so ground is found
            // only within 3 units above or below; with no hit, the position is left unchanged.
            float maxRaycast = 6;
            Vector3 raycastStart = player.transform.position + Vector3.up * (maxRaycast * 0.5f);
            RaycastHit hitInfo;
            LayerMask mask = player.settings.MovementMask;
            if (Physics.Raycast(new Ray(raycastStart, Vector3.down), out hitInfo, maxRaycast, mask))
            {
                float newHeight = hitInfo.point.y;
                // Interpolated snapping eases only downward moves, using SmoothDamp over about 0.2
                // s; rising ground is applied at once, so upward steps are not smoothed.
                if (interpolate)
                {
                    if (currentPlayerY > newHeight)
                    {
                        currentPlayerY = Mathf.SmoothDamp(currentPlayerY, newHeight, ref heightVelocity, HeightInterpolationTime);
                    }
                    else
                    {
                        currentPlayerY = newHeight;
                    }
                    player.transform.position = new Vector3(player.transform.position.x, currentPlayerY, player.transform.position.z);
                }
                else
                {
                    player.transform.position = new Vector3(player.transform.position.x, newHeight, player.transform.position.z);
                    currentPlayerY = newHeight;
                }
            }
        }

        private void AnalysticDeadClick(Vector3 touchPosition)
        {

		}

    }

    public class PlayerStateMachine : MonoBehaviour
    {
        private PlayerState currentState;
        private PlayerState stoppingState;

        private void Awake()
        {
            Reset();
        }

        /// <summary>
        /// Starts a fresh PlayerStateFree at once; the state being replaced is not stopped here,
        /// and any outgoing state is dropped.
        /// </summary>
        public void Reset()
        {
            stoppingState = null;
            currentState = new PlayerStateFree();
            currentState.Start(GetComponent<PlayerBase>());
        }

        /// <summary>
        /// Once the outgoing state reports stopped, this call starts the pending state without
        /// updating it; until then, only the outgoing state receives updates.
        /// </summary>
        public void UpdateState(float dt)
        {
            if (stoppingState == null)
            {
                currentState.PreUpdate();
                currentState.Update(dt);
            }
            else if (stoppingState.stopped)
            {
                stoppingState = null;
                currentState.Start(GetComponent<PlayerBase>());
            }
            else
            {
                stoppingState.PreUpdate();
                stoppingState.Update(dt);
            }
        }

        public void FixedUpdateState(float dt)
        {
            if (stoppingState == null)
            {
                currentState.FixedUpdate(dt);
            }
            else
            {
                stoppingState.FixedUpdate(dt);
            }
        }

        /// <summary>
        /// If a switch is already pending, the earlier pending state is replaced without being
        /// started or stopped; otherwise the current state is stopped right away.
        /// </summary>
        public void SetNewState(PlayerState newState)
        {
            if (newState == null)
                throw new System.ArgumentNullException("newState", "The new state can't be null!");

            if (stoppingState == null && currentState != null)
            {
                stoppingState = currentState;
                stoppingState.Stop();
            }
            currentState = newState;
        }

        /// <summary>
        /// Works like SetNewState, but only when the current state is of type FromT, so a state can
        /// hand over only while it is still current; the return value tells whether the switch
        /// happened.
        /// </summary>
        public bool Transition<FromT>(PlayerState newState) where FromT : PlayerState
        {
            if (newState == null)
                throw new System.ArgumentNullException("newState", "The new state can't be null!");

            if (currentState is FromT)
            {
                if (stoppingState == null)
                {
                    stoppingState = currentState;
                    stoppingState.Stop();
                }
                currentState = newState;
                return true;
            }
            return false;
        }

        public bool In<StateT>() where StateT : PlayerState
        {
            return currentState is StateT;
        }

        public bool InStopping<StateT>() where StateT : PlayerState
        {
            return stoppingState is StateT;
        }

        public bool stopping
        {
            get { return stoppingState != null; }
        }

        public PlayerState state
        {
            // During a pending switch this reports the outgoing state, which matches the state
            // that UpdateState is running.
            get { return stoppingState != null ? stoppingState : currentState; }
        }
    }
}
