/*
 * Drives the farm scene's player character by swapping states on the inherited state machine:
 * walking or sliding along a rail track, path-finding to a point with a follow-up state or
 * callback, spawning, or switching between AI and free control. Each frame, while this object is
 * the active character, it re-registers itself and the main camera with the scene manager and
 * plays a random idle emote after a stretch without touch or mouse input. Interactions run a
 * default reaction unless the current area or story stage disables it, then fire pending story
 * conditions.
 */
using UnityEngine;
using System.Collections.Generic;

using RenvoVex;

public class FarmPlayer : RenvoVex.PlayerOwner
{
    public AudioClip SlidingSound;
    public ParticleSystem SlidingParticles;

    /// <summary>
    /// These flags make the enable and disable methods no-ops when already in the requested mode.
    /// </summary>
    private bool aiEnabled;

    private bool playerControlledMovement;

    [System.Serializable]
    public class PlayerInactiveEmote
    {
        public AudioClip sound;
        public EmoteIDs emote;
    }

    public PlayerInactiveEmote[] inactiveEmotes;
    /// <summary>
    /// Bounds for the random idle delay drawn after each emote; the first delay is inactiveTime's
    /// initial 15 seconds.
    /// </summary>
    public float inactiveTimeMin = 15f;
    public float inactiveTimeMax = 20f;
    private float inactiveTimer = 0f;
    private float inactiveTime = 15f;

    /// <summary>
    /// Story conditions tried on each interaction; one is removed once its Activate call returns
    /// true.
    /// </summary>
    public List<BoolStoryCondition> interactionActivates = new List<BoolStoryCondition>();

    private RuntimeSceneManager sceneManager;

    protected void Start()
    {
        base.Start();

        sceneManager = FindObjectOfType<RuntimeSceneManager>();
        if (sceneManager != null)
        {
            sceneManager.SetPlayer(gameObject);
            sceneManager.SetCamera(Camera.main);
        }

        // The idle state is only set when no state exists, so a state assigned earlier, e.g. by
        // PlayerSpawned, is kept.
        if (stateMachine.state == null)
        {
            stateMachine.SetNewState(new FarmPlayerIdle(null));
        }
    }

    protected void Update()
    {
        // Only the character the player manager reports as active re-registers with the scene
        // manager and runs the idle timer; others just run the base update.
        PlayerManager.SpawnedCharacterInfo info = GlobalFarmManagers.instance.playerManager.GetCurrentActiveCharacter();

        if (info != null && info.characterObject == gameObject)
        {
            if (sceneManager != null)
            {
                sceneManager.SetPlayer(gameObject);
                sceneManager.SetCamera(Camera.main);
            }

            if (inactiveEmotes != null && inactiveEmotes.Length > 0)
            {
                // Any touch or a held left mouse button resets the timer.
                if (Input.touchCount > 0 || Input.GetMouseButton(0))
                {
                    inactiveTimer = 0f;
                }
                else
                {
                    inactiveTimer += Time.deltaTime;
                    if (inactiveTimer > inactiveTime)
                    {
                        // Random.Range with int bounds excludes the upper bound, so every entry
                        // can be picked.
                        PlayerInactiveEmote playerEmote = inactiveEmotes[Random.Range(0, inactiveEmotes.Length)];

                        if (animationController != null)
                        {
                            animationController.PerformEmote(playerEmote.emote);

                            if (playerEmote.sound != null)
                            {
                                // Requires an AudioSource on this object.
                                GetComponent<AudioSource>().PlayOneShot(playerEmote.sound);
                            }
                        }

                        // The timer resets and a new delay between min and max is drawn even
                        // without an animation controller, so emotes are attempted at the same
                        // pace.
                        inactiveTimer = 0f;
                        inactiveTime = Random.Range(inactiveTimeMin, inactiveTimeMax);
                    }
                }
            }
        }

        base.Update();
    }

    public bool CurrentPathDone()
    {
        // Reports false whenever the current state isn't a rail state.
        FarmPlayerRail farmRail = stateMachine.state as FarmPlayerRail;
        if (farmRail != null)
        {
            return farmRail.IsPathDone;
        }

        return false;
    }

    public void SetPath(Track path, bool moveForward, Track cameraPath = null, bool sliding = false)
    {
        FarmPlayerRail.CharacterAnimationMode mode = sliding ? FarmPlayerRail.CharacterAnimationMode.SLIDING : FarmPlayerRail.CharacterAnimationMode.WALKING;
        stateMachine.SetNewState(new FarmPlayerRail(path, moveForward, mode, cameraPath));
    }

    public void PlayerSpawned(Vector3 destination)
    {
        stateMachine.SetNewState(new PlayerStateSpawning(destination));
    }

    public virtual void OnInteraction(GameObject byObject)
    {
        // Default interaction needs both the area's flag and, for story areas, the current stage's
        // flag; with no current area it runs.
        bool doDefaultInteraction = true;
        PlayerActionArea currentArea = Map.CurrentArea;
        if (currentArea != null)
        {
            doDefaultInteraction = currentArea.defaultInteraction;
            StoryActionArea storyArea = currentArea as StoryActionArea;
            if (storyArea != null)
            {
                StoryActionArea.StoryStage currentActionStage = storyArea.CurrentStage;
                doDefaultInteraction = doDefaultInteraction && currentActionStage.defaultPlayerInteraction;
            }
        }

        if (doDefaultInteraction)
        {
            UnitInteraction interaction = GetComponentInChildren<UnitInteraction>();
            if (interaction != null)
            {
                interaction.OnInteraction();
            }
        }

        // Iterates a copy so finished conditions can be removed from the list during the loop.
        BoolStoryCondition[] copy = interactionActivates.ToArray();
        for (int i = 0; i < copy.Length; ++i)
        {
            if (copy[i].Activate(false))
            {
                interactionActivates.Remove(copy[i]);
            }
        }

        // DontRequireReceiver keeps SendMessage from logging an error when no component handles
        // the event.
        gameObject.SendMessage("PlayerPressedEvent", byObject, SendMessageOptions.DontRequireReceiver);
    }

    public void EnablePlayerControlledMovement()
    {
        if (playerControlledMovement)
            return;

        stateMachine.SetNewState(new PlayerStateAI());

        playerControlledMovement = true;
    }

    public void DisablePlayerControlledMovement()
    {
        if (!playerControlledMovement)
            return;

        stateMachine.Transition<PlayerStateAI>(new PlayerStateFree());

        playerControlledMovement = false;
    }

    public void EnableAI()
    {
        if (aiEnabled)
            return;

        // Requires a TapLayer component; pausing it and releasing currentActivePlayer hand this
        // character to AI, and DisableAI reverses both, making this the active player again.
        gameObject.GetComponent<TapLayer>().paused = true;
        stateMachine.Transition<PlayerStateFree>(new PlayerStateAI());

        if (PlayerOwner.currentActivePlayer == this)
        {
            PlayerOwner.currentActivePlayer = null;
        }

        aiEnabled = true;
    }

    public void DisableAI()
    {
        if (!aiEnabled)
            return;

        gameObject.GetComponent<TapLayer>().paused = false;
        stateMachine.Transition<PlayerStateAI>(new PlayerStateFree());

        PlayerOwner.currentActivePlayer = this;

        aiEnabled = false;
    }

    public void MoveToDestination(Vector3 destination)
    {
        MoveToDestinationWithState(destination, null);
    }

    public void MoveToDestination(Vector3 destination, Transform rotateTowards)
    {
        MoveToDestinationWithState(destination, new FarmPlayerIdle(rotateTowards));
    }

    public void MoveToDestination(Vector3 destination, Quaternion destinationRotation)
    {
        MoveToDestinationWithState(destination, new FarmPlayerIdle(destinationRotation));
    }

    public void MoveToDestinationWithState(Vector3 destination, PlayerState nextState)
    {
        // Clearing the flag lets a later EnablePlayerControlledMovement switch state again instead
        // of returning early.
        playerControlledMovement = false;
        stateMachine.SetNewState(new FarmPlayerPathFind(destination, nextState, false));
    }

    public void MoveToDestinationWithCallback(Vector3 destination, System.Action callback)
    {
        playerControlledMovement = false;
        stateMachine.SetNewState(new FarmPlayerPathFind(destination, callback, false));
    }

}
