/*
 * Drives one letter-carrying character through its life: Start scales it up from zero, then Update
 * moves it along a chain of paths or between random targets until the player touches it. A touch
 * becomes a drag, and the drag ends in one of three ways: the letter snaps into a word-prompt slot
 * and despawns, it is thrown and bounces under physics, or it lerps back to its stored home. The
 * movement, drag, bounce and reset code all share the state flags, the drag timer and the home
 * position and scale, so each entry point sets these before the next Update branch reads them.
 * Collisions, behaviours and path events change the same state. A static list of live instances
 * lets callers find a free nemie by letter and resolve spawn variables from the current story
 * stage.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Update picks exactly one movement mode per frame from isTouched, isDragged, isBouncing and
/// isResetting, in that order, and only while no ActiveBehaviour is set. With none of those flags
/// set it follows a path or moves randomly.
/// </summary>
public sealed class Nemie : MonoBehaviour {
    /// <summary>
    /// Parameter names on the child Animator. The dragged, tossed, walk and custom bool flags are
    /// switched as the drag, bounce, ground-walk and climb states begin and end; CustomBool stands
    /// for climbing in this class.
    /// </summary>
    public const string DraggedAnimParam = "IsDragged";
    public const string TossedAnimParam = "IsTossed";
    public const string WalkGroundAnimParam = "WalkOnGround";
    public const string CustomTriggerAnimParam = "CustomTrigger";
    public const string CustomBoolAnimParam = "CustomBool";

    private const string AnalyticTouchInteraction = "Nemies:Interact:Touch";
    private const string AnalyticNFCInteraction = "Nemies:Interact:NFC";
    private const string AnalyticInteraction = "Nemies:Interact:Letters:";
    private const string AnalyticFailDrop = "Nemies:FailDrop";
    private const string AnalyticEarlyDrop = "Nemies:TooEarly";
    private const string AnalyticThrow = "Nemies:Throw";
    private const string AnalyticFullDrag = "Nemies:Word:Drag";
    private const string AnalyticAutoComplete = "Nemies:Word:Auto";

    /// <summary>
    /// Start cuts this to its first character and replaces an empty string with "?". Lookups
    /// compare only the first character, upper-cased.
    /// </summary>
    public string nemieCharacter = "A";
    /// <summary>
    /// When set, Start takes a random NemiePath from it and its movement flags. When null,
    /// randomMovement decides whether the nemie wanders instead.
    /// </summary>
    public PathConnector startPath;
    public Settings settings;
    /// <summary>
    /// scaleInCurve eases the drag grow-in, the bounce rescale and the reset lerp; each result is
    /// clamped to 0..1 before use.
    /// </summary>
    public AnimationCurve scaleInCurve, scaleOutCurve;
    /// <summary>
    /// Subtracted from the rest time before the caught rotation percent is computed, so a positive
    /// value delays the turn toward the camera.
    /// </summary>
    public float simulateCenterRotationOffset = 0f;
    /// <summary>
    /// spawnScaleCurve drives both the grow-in while spawning and the shrink while despawning,
    /// which evaluates it at 1 - percent.
    /// </summary>
    public AnimationCurve spawnScaleCurve, despawnScaleCurve;
    /// <summary>
    /// One clip is picked at random on each collision, at a volume scaled by the impact speed.
    /// </summary>
    public AudioClip[] bounceSounds;
    /// <summary>
    /// While bouncing, keeps the body inside the main camera's viewport by reflecting and pushing
    /// its velocity.
    /// </summary>
    public bool bounceOnViewport;
    /// <summary>
    /// One clip is played in 2D when a drop lands on a slot but is not accepted.
    /// </summary>
    public AudioClip[] wrongSpotSounds;
    public AudioClip spawnSoundLoop;
    /// <summary>
    /// Start overwrites nemieParticles and nemieTrail with the first matching child component, so
    /// inspector values are replaced.
    /// </summary>
    public ParticleSystem nemieParticles;
    public TrailRenderer nemieTrail;
    public ReadyCondition nemieReadyCondition;
    /// <summary>
    /// Layers that GetGroundPosition's downward raycast may hit.
    /// </summary>
    public LayerMask groundMask;
    public bool randomMovement, randomMoveInCameraView, randomMoveOnGround;
    /// <summary>
    /// When randomMoveInCameraView is off, a new random target is a point inside one of these
    /// spheres, picked at random.
    /// </summary>
    public SphereCollider[] randomMovementSpheres;
    public AnimationCurve nemieSpawnFallCurve;
    /// <summary>
    /// Used as the speed cap during spawning when random movement has spheres, depending on
    /// spawnTimer.RangeOf.
    /// </summary>
    public float rndMovementMaxSpeed;
    /// <summary>
    /// Makes IsBusy true and blocks OnTouch from starting a touch.
    /// </summary>
    public bool forceBusy;
    /// <summary>
    /// Once spawning ends, Update calls SimulateCaught with completeAfterStartIndex once and then
    /// clears this flag.
    /// </summary>
    public bool completeAfterStart;
    public int completeAfterStartIndex;

    #region Settings Class
    /// <summary>
    /// Tuning shared by path and random movement. Speeds are in world units per second, and
    /// acceleration and deacceleration are in units per second per second.
    /// </summary>
    [System.Serializable]
    public class Settings {
        /// <summary>
        /// Amount added to the path index in each sub-step of UpdatePosition, scaled by SpeedMod
        /// and deltaTime.
        /// </summary>
        public float pathStepSize = 0.01f;

        public float maxSpeed = 5f;
        /// <summary>
        /// Speed used when flying to the start of a new path. It is also the lowest speed while
        /// slowing on the last path node.
        /// </summary>
        public float minSpeed = 1f;
        public float acceleration = 0.8f;
        public float deacceleration = 2f;
        public float rotationSpeed = 175f;
        public float rotationZTime = 1; // in seconds
        /// <summary>
        /// Every rotationSwitchTime seconds the flying nemie swaps between facing the camera and
        /// facing away from it.
        /// </summary>
        public float rotationSwitchTime = 5; // in seconds
        /// <summary>
        /// Scales the random angular velocity given on a collision bounce or a throw.
        /// </summary>
        public float rotationForceModifier = 3;
        /// <summary>
        /// When false, GetNodesLeft is not consulted and the nemie keeps its cruising speed to the
        /// end of the path.
        /// </summary>
        public bool deaccelerateAtEnd = true;
    }
    #endregion

    #region Enums
    /// <summary>
    /// Chooses how EvaluateReady combines the aliveTime &gt;= nemieReadyDelay test with the
    /// aliveTime &gt;= spawnSoundLength test.
    /// </summary>
    public enum ReadyCondition {
        TimerIsDone, SoundIsDone, TimerOrSoundIsDone, TimerAndSoundIsDone
    }
    #endregion

    // data
    public float overlayGUISize = 1f;
    /// <summary>
    /// Scale held while dragged. Despawning shrinks from this scale, not from the scale at spawn.
    /// </summary>
    public Vector3 dragDestScale = Vector3.one;
    /// <summary>
    /// Offset in GUI-camera world units for the eight extra probe points around the nemie in
    /// GetNemieDropIndex. The inner ring sits at half this distance and the outer ring at the full
    /// distance.
    /// </summary>
    public float guiCollisionSize = 40;
    /// <summary>
    /// Seconds spent growing to dragDestScale at the start of a drag. While caught, it is also the
    /// time taken to fly from the screen centre to the slot.
    /// </summary>
    public float destDragTime = 0.5f;
    /// <summary>
    /// Seconds a caught nemie rests at simulateCenterPos before flying to its slot.
    /// </summary>
    public float simulateCenterTime = 1;
    // {0, 0} in the bottom left, {1, 1} in the top right
    // z of 0 indicates the closest to the camera, 1 the furthest away
    public Vector3 simulateCenterPos = new Vector3(0.5f, 0.5f, 0f);
    public float simulateCenterRotationTime = 1;
    /// <summary>
    /// Lower bound for the reset duration after a bounce; the upper bound is three times this
    /// value. It is also how long the scale lerp lasts at the start of a bounce, and the full reset
    /// time after a weak release.
    /// </summary>
    public float resetTime = 0.5f;
    /// <summary>
    /// Reset duration is the distance home divided by this value, then clamped. See UpdateBouncing.
    /// </summary>
    public float resetDistPerSec = 50;
    /// <summary>
    /// Pointer distance in screen pixels from the touch-down point at which a touch turns into a
    /// drag.
    /// </summary>
    public float minDragDistance = 10;
    /// <summary>
    /// Tap animation: the nemie turns to the camera over rotateTime, holds, and turns back in the
    /// last rotateTime of showLetterTime. With 2 and 0.5 it turns for 0.5 s, holds for 1 s and
    /// turns back for 0.5 s.
    /// </summary>
    public float showLetterTime = 2f;
    public float rotateTime = 0.5f;
    /// <summary>
    /// Seconds a touch may be held before it becomes a drag, even without moving.
    /// </summary>
    public float holdSelectTime = 1f;
    /// <summary>
    /// Throw speed at full power. The actual speed is this value times forcePower from OnEndDrag.
    /// </summary>
    public float bounceLaunchVelocity = 10;
    /// <summary>
    /// A release whose forcePower (0..1) is at or below this value returns home instead of being
    /// thrown.
    /// </summary>
    public float minDragForce = 0.4f;
    /// <summary>
    /// Averaged release velocity that gives full power; bounceDragForMaxSidePower scales the
    /// direction the same way.
    /// </summary>
    public float bounceDragForMaxPower = 1;
    public float bounceDragForMaxSidePower = 1;
    /// <summary>
    /// Maximum bounce duration after a collision. A throw uses forcePower times this value.
    /// </summary>
    public float bouncingTime = 5;
    public float spawnTime = 1f, despawnTime = 1f;
    public string overlayLayerName = "Default";
    public float bounceVolume = 1f;
    /// <summary>
    /// Fraction of sideways speed kept, reversed, when the nemie leaves the viewport at the left or
    /// right while moving outward.
    /// </summary>
    public float viewportSideReflect = 0.1f;
    public float viewportForwardForce = 10;
    public float soundChangeSpeed = 1f;
    /// <summary>
    /// nemieReadyDelay is the timer for the TimerIsDone conditions. nemieSpawnSoundDelay sets when
    /// the spawn sound plays and is added to the clip length to give spawnSoundLength.
    /// </summary>
    public float nemieReadyDelay = 5f;
    public float nemieSpawnSoundDelay = 1f;
    /// <summary>
    /// Added to the pointer position in pixels on handheld devices, so the dragged nemie sits away
    /// from the finger.
    /// </summary>
    public Vector2 tabletDraggingOffset = new Vector2(-45, -45);
    public Vector2 phoneDraggingOffset = new Vector2(-150, -150);
    /// <summary>
    /// Rate in trail seconds per second at which the trail shrinks after a drag starts; OnEndDrag
    /// puts the rate back to 1.
    /// </summary>
    public float trailDisapearSpeed = 5.3f;
    /// <summary>
    /// Lower values win in GetFirstBestNemie; -1 is the default.
    /// </summary>
    private int stageIndex = -1;
    /// <summary>
    /// When true, each new random target is moved halfway toward the camera's z.
    /// </summary>
    public bool isMoveToCamera {
        get;
        set;
    }

    // private data
    private bool hasStarted;
    private SoundGroup soundGroup;
    private UnitWaterEvents unitWaterEvents;
    private NemieSpecialInteraction specialInteraction;
    private NemieOffset nemieOffset;
    /// <summary>
    /// Seconds since the first Update. It drives readiness, the spawn sound and the idle sound, and
    /// it makes older nemies win in GetFirstBestNemie.
    /// </summary>
    private float aliveTime;
    private StoryActionArea parentArea;
    /// <summary>
    /// Captured in Start before the scale is set to zero, so spawning and resets restore the
    /// configured size.
    /// </summary>
    private Vector3 startScale = Vector3.one;
    /// <summary>
    /// Length of the spawn clip plus nemieSpawnSoundDelay; 0 + delay if there is no sound
    /// controller.
    /// </summary>
    private float spawnSoundLength;

    /// <summary>
    /// The nemie and its child renderers move to overlayLayer while dragged or bouncing and return
    /// to startLayer afterwards.
    /// </summary>
    private int startLayer, overlayLayer;
    private Animator childAnimator;
    private Renderer[] childRenderers;

    /// <summary>
    /// Mode flags read by the Update dispatch. isResettingScale marks resets that should also lerp
    /// the scale back.
    /// </summary>
    private bool isTouched, isDragged, isCaught, isBouncing, isResetting, isResettingScale;
    private int caughtSlotIndex;
    /// <summary>
    /// Slot transform the caught nemie flies to. It is looked up from WordPromptController in
    /// SimulateCaught.
    /// </summary>
    private Transform caughtDestination;
    /// <summary>
    /// dragStart* hold the pose when the current drag or bounce began. dragReset* hold the home
    /// pose that resets return to. resetStart* hold the pose a reset or bounce lerp starts from.
    /// </summary>
    private Vector3 dragStartScale = Vector3.zero, dragStartPosition = Vector3.zero;
    private Vector3 dragResetScale = Vector3.zero, dragResetPosition = Vector3.zero;
    private Vector3 resetStartScale = Vector3.zero, resetStartPosition = Vector3.zero;
    private Quaternion resetStartRotation = Quaternion.identity;
    private float dragDistance, dragTime;
    private Vector3 lastMousePosition = Vector3.zero;
    /// <summary>
    /// Ring buffer of the last four drag positions on the plane one unit in front of the camera.
    /// usedPositions counts valid entries up to 4, so a short drag averages fewer samples.
    /// </summary>
    private Vector3[] lastPositions = new Vector3[4];
    private int lastPositionIndex, usedPositions;

    /// <summary>
    /// startRotation is the pose before a tap spin or drag, resetRotation the pose to return to,
    /// and caughtStartRotation the pose the caught centre turn starts from.
    /// </summary>
    private Quaternion startRotation = Quaternion.identity, resetRotation = Quaternion.identity, caughtStartRotation = Quaternion.identity;
    private bool isRotating;
    private float rotatingTimer, standardRotationTimer;
    private bool standardRotationForward;
    /// <summary>
    /// Up vector for climbing, built from the path's climbAngle in the XZ plane.
    /// </summary>
    private Vector3 moveClimbUp = Vector3.forward;
    /// <summary>
    /// destZRotation is the roll target set by path events; curZRotation follows it smoothly, with
    /// zRotationVel as SmoothDampAngle's state.
    /// </summary>
    private float destZRotation, curZRotation, zRotationVel;

    private Camera mainCamera, guiCamera;
    private NemiePath currentPath;
    private bool moveOnGround, moveClimbing, isMovingOnGround, isClimbing;
    /// <summary>
    /// pathPosition is the fractional index along currentPath. waitTimer pauses path movement while
    /// positive.
    /// </summary>
    private float pathPosition, currentSpeed, waitTimer;
    /// <summary>
    /// Last sampled path point before ground snapping or the climb offset is applied.
    /// UpdatePosition measures its step from here.
    /// </summary>
    private Vector3 currentPosition = Vector3.zero;
    /// <summary>
    /// Cruise speed before SpeedMod. Path events change it, and it is reset to settings.maxSpeed on
    /// each new path.
    /// </summary>
    private float usedMaxSpeed;
    private float usedBouncingTime, usedResetTime;
    private bool despawning = false;
    /// <summary>
    /// Shared timer: counts up during spawning, and restarts from zero for despawning.
    /// </summary>
    private float spawnTimer = 0f;
    private bool didSpawnSound;
    private bool hasBeenDragged;
    /// <summary>
    /// True until the nemie has reached the first node of currentPath; set again when a connector
    /// supplies a new path.
    /// </summary>
    private bool onNewPath = true;

    private bool spawning = true;
    /// <summary>
    /// Slot index currently highlighted during a drag, so HighlightIndex is called only when the
    /// index changes.
    /// </summary>
    private int lastDragOverIndex = -1;

    /// <summary>
    /// SetFalling before Start stores its arguments here, and Start replays them.
    /// </summary>
    private bool startFalling;
    private float fallingTime;
    private Vector3 startVelocity = Vector3.zero, startAngularVelocity = Vector3.zero;

    private NemieSoundController soundController;
    private NemieParticleController particleController;
    /// <summary>
    /// Created on first AddDefine; null means no defines.
    /// </summary>
    private List<string> nemieDefines;

    // is colliding
    private bool isColliding;

    // nemie ignore collisions
    private List<Nemie> ignoreCollisionWith = new List<Nemie>();

    #region Nemie Internal Properties
    // accessible properties
    public bool IsDespawning {
        get {
            return despawning;
        }
    }
    public bool IsBusy {
        get {
            // Busy covers every state that owns movement: forced, bouncing, resetting, caught,
            // dragged, despawning, running a behaviour, or not yet ready.
            return forceBusy || isBouncing || isResetting || isCaught || isDragged || despawning || ActiveBehaviour != null || !IsReady;
        }
    }
    public bool IsBusyWithoutBehaviour {
        get {
            // Same as IsBusy but without the ActiveBehaviour check, so OnCollision can tell a
            // nemie that is only running a behaviour from one that is otherwise occupied.
            return forceBusy || isBouncing || isResetting || isCaught || isDragged || despawning || !IsReady;
        }
    }
    public bool IsBouncing {
        get {
            return isBouncing;
        }
    }
    public NemieBehaviour ActiveBehaviour {
        get;
        private set;
    }
    public bool PhysicsActive {
        get {
            // Physics counts as active whenever the Rigidbody is not kinematic, whatever
            // detectCollisions is set to.
            return !GetComponent<Rigidbody>().isKinematic;
        }
        set {
            SetPhysics(value);
        }
    }
    public bool PhysicsActiveNoCollision {
        get {
            return !GetComponent<Rigidbody>().isKinematic;
        }
        set {
            // Same as PhysicsActive, but the setter turns off collision detection whichever state
            // is set.
            SetPhysics(value, false);
        }
    }
    public bool UseGravity {
        get {
            return GetComponent<Rigidbody>().useGravity;
        }
        set {
            GetComponent<Rigidbody>().useGravity = value;
        }
    }
    public int StageIndex {
        get {
            return stageIndex;
        }
        set {
            stageIndex = value;
        }
    }
    public float SpeedMod {
        get;
        set;
    }
    public float MaxSpeed {
        get {
            // Effective cruise cap, e.g. usedMaxSpeed 5 with SpeedMod 0.5 gives 2.5.
            return usedMaxSpeed * SpeedMod;
        }
    }
    public StoryActionArea ParentArea {
        get {
            return parentArea;
        }
        set {
            parentArea = value;
        }
    }

    public bool IsReady {
        get {
            // Recomputed on each read from aliveTime, so it turns true on its own once the chosen
            // condition is met.
            return EvaluateReady();
        }
    }
    public bool HasBeenDragged {
        get {
            return hasBeenDragged;
        }
        set {
            hasBeenDragged = value;
        }
    }
    #endregion

    #region Unity Methods
    void Awake() {
        // SpeedMod defaults to 0 for an auto-property, which would make MaxSpeed and the path step
        // zero, so it is set to 1 here.
        SpeedMod = 1;
        // Registration in Awake puts the nemie in the static lookups from the first frame its
        // object is active; OnDestroy removes it again.
        s_nemies.Add(this);
    }

    void OnDestroy() {
        s_nemies.Remove(this);
    }

    void Start() {
        hasStarted = true;

        this.soundGroup = this.GetComponentInChildren<SoundGroup>();
        this.unitWaterEvents = this.GetComponent<UnitWaterEvents>();
        this.soundController = this.GetComponentInChildren<NemieSoundController>();
        this.particleController = this.GetComponentInChildren<NemieParticleController>();
        this.specialInteraction = this.GetComponentInChildren<NemieSpecialInteraction>();
        this.nemieOffset = this.GetComponent<NemieOffset>();
        this.currentRandomMovementTarget = this.transform.position;
        // E.g. a 2 s spawn clip with the default 1 s delay gives 3 s; this feeds EvaluateReady and
        // the idle-sound switch.
        this.spawnSoundLength = (this.soundController != null ? this.soundController.nemieSpawnSound.length : 0f) + this.nemieSpawnSoundDelay;
        this.didSpawnSound = false;

        this.spawning = true;
        this.spawnTimer = 0;
        // The scale is stored and then set to zero, so Update's spawn branch grows it from nothing
        // to startScale.
        this.startScale = transform.localScale;
        transform.localScale = Vector3.zero;

        // Lookups index nemieCharacter[0], so an empty value becomes "?" and longer values are cut
        // to one character.
        if (this.nemieCharacter.Length == 0) {
            Debug.LogError("A nemie without a character!", this);
            this.nemieCharacter = "?";
        }
        else if (this.nemieCharacter.Length > 1) {
            Debug.LogWarning("A nemie with too many characters attached to it: " + this.nemieCharacter, this);
            this.nemieCharacter = this.nemieCharacter.Substring(0, 1);
        }

        // Kinematic until a collision, throw or fall turns physics on.
        SetPhysics(false);

        this.startLayer = gameObject.layer;
        // If overlayLayerName does not exist, NameToLayer returns -1.
        this.overlayLayer = LayerMask.NameToLayer(overlayLayerName);

        this.childAnimator = GetComponentInChildren<Animator>();
        this.childRenderers = GetComponentsInChildren<Renderer>();
        this.nemieParticles = GetComponentInChildren<ParticleSystem>();
        this.nemieTrail = GetComponentInChildren<TrailRenderer>();
        // The configured trail time is the length the trail grows back to in Update.
        if (nemieTrail != null) {
            this.nemieTrailTime = nemieTrail.time;
        }

        // The farm camera's child Camera is preferred, with Camera.main as the fallback. Later
        // code uses mainCamera without null checks.
        if (GlobalFarmManagers.instance.farmCamera != null) {
            this.mainCamera = GlobalFarmManagers.instance.farmCamera.GetComponentInChildren<Camera>();
        }
        if (mainCamera == null) {
            this.mainCamera = Camera.main;
            if(mainCamera == null) {
                Debug.LogWarning("Unable to find main camera.");
            }
        }
        // The GUI camera maps slot transforms to and from viewport space for drop tests and the
        // caught flight.
        GUICamera guiCam = GUICamera.Find("UI");
        if(guiCam != null) { 
            this.guiCamera = guiCam.camera;
        } else { 
            Debug.LogWarning("Unable to find GUI camera.");
        }

        // A start path sets the wait before moving and the ground or climb mode. climbAngle 0
        // gives moveClimbUp (1,0,0) and 90 gives (0,0,1).
        if (startPath != null) {
            this.currentPath = startPath.GetRandomPath() as NemiePath;
            if (currentPath != null) {
                this.waitTimer = currentPath.startAfterTime;
                this.moveOnGround = currentPath.moveOnGround;
                this.moveClimbing = currentPath.moveClimbing;
                this.moveClimbUp = new Vector3(Mathf.Cos(currentPath.climbAngle * Mathf.Deg2Rad),
                    0, Mathf.Sin(currentPath.climbAngle * Mathf.Deg2Rad));
            }
        } else if (randomMovement) {
            this.moveOnGround = randomMoveOnGround;
        }

        this.usedMaxSpeed = settings.maxSpeed;

        // A SetFalling call made before Start is applied now, because hasStarted is true from here
        // on.
        if (startFalling) {
            SetFalling(fallingTime, startVelocity, startAngularVelocity);
        }

        // Ground movers snap to the ground and force their offset into the walking state. The
        // random target is snapped too, so the first step does not aim off the ground. nemieOffset
        // must exist here.
        if (this.moveOnGround) {
            this.transform.position = GetGroundPosition(this.transform.position);
            nemieOffset.SetState(NemieState.Walking);
            nemieOffset.ForceTranslate();

            this.currentRandomMovementTarget = GetGroundPosition(currentRandomMovementTarget);
        } else if (moveClimbing) {
            nemieOffset.SetState(NemieState.Climbing);
            nemieOffset.ForceTranslate();
        } else {
            nemieOffset.SetState(NemieState.Flying);
        }

        // set child nemies to also have been dragged, so that they don't play the epic sound too!
        Nemie[] childNemies = Nemie.GetNemies(true, false, this);
        // With includeBusy true and this as skipNemie, GetNemies returns every active,
        // non-despawning registered nemie except this one, and each of them gets HasBeenDragged
        // set.
        if (childNemies != null && childNemies.Length > 0) {
            foreach (Nemie child in childNemies) {
                child.HasBeenDragged = true;
            }
        }
    }

    void Update() {
        // aliveTime advances every frame, even while spawning, so readiness can come before the
        // grow-in ends.
        aliveTime += Time.deltaTime;

        // Spawn grow-in: with spawnTime 1 and spawnTimer 0.25, the scale is startScale times
        // spawnScaleCurve(0.25) clamped to 0..1; once the timer passes spawnTime the scale snaps
        // to startScale.
        if (spawning) {
            spawnTimer += Time.deltaTime;
            if (spawnTimer >= this.spawnTime) {
                spawning = false;
                this.transform.localScale = startScale;
            } else {
                float percent = spawnTimer / this.spawnTime;
                transform.localScale = startScale * Mathf.Clamp01(spawnScaleCurve.Evaluate(percent));
            }

            if (randomMovement && randomMovementSpheres != null && randomMovementSpheres.Length > 0) {
                if (spawnTimer.RangeOf(0, this.spawnTime)) {
                    usedMaxSpeed = rndMovementMaxSpeed;
                }
                else {
                    usedMaxSpeed = settings.maxSpeed;
                }
            } 
        }
        else if (despawning) {
            spawnTimer += Time.deltaTime;
            if (spawnTimer >= this.despawnTime) {
                Object.Destroy(gameObject);
            }
            else {
                float percent = spawnTimer / this.despawnTime;
                soundGroup.Volume = 1 - percent;
                this.transform.localScale = dragDestScale * Mathf.Clamp01(spawnScaleCurve.Evaluate(1 - percent));
            }
            return;
        }
        // One sample per frame goes into the four-slot ring; the index wraps 3 to 0, and older
        // samples are overwritten for OnEndDrag's release velocity.
        if (isDragged) {
            this.lastPositions[lastPositionIndex] = GetNemieDragPosition();
            this.lastPositionIndex = (lastPositionIndex + 1) % lastPositions.Length;
            if (usedPositions < lastPositions.Length) {
                usedPositions++;
            }
        }

        bool isOnGround = false;
        if (ActiveBehaviour != null) {
            isOnGround = ActiveBehaviour.IsOnGround;
        }

        // While a behaviour or another busy state moves the nemie, the walk and climb animation
        // flags follow the behaviour's IsOnGround. A reset is excluded so its lerp keeps the last
        // pose.
        if (this.IsBusy && this.IsReady && !isResetting) {
            if (isOnGround) {
                if (!isMovingOnGround) {
                    isMovingOnGround = true;
                    childAnimator.SetBool(WalkGroundAnimParam, true);
                    nemieOffset.SetState(NemieState.Walking);
                }
            } else if (isMovingOnGround) {
                isMovingOnGround = false;
                childAnimator.SetBool(WalkGroundAnimParam, false);
                nemieOffset.SetStateIfState(NemieState.Flying, NemieState.Walking);
            }

            if (isClimbing) {
                isClimbing = false;
                childAnimator.SetBool(CustomBoolAnimParam, false);
                nemieOffset.SetStateIfState(NemieState.Flying, NemieState.Climbing);
            }
        }

        // When a behaviour is active it owns the movement, so none of these updates, sounds or
        // particle switches run.
        if (ActiveBehaviour == null) {
            // nothing blocks the update of movement
            if (isTouched) {
                UpdateTouched();
            }
            else if (isDragged) {
                UpdateDragged();
            }
            else if (isBouncing) {
                UpdateBouncing();
            }
            else if (isResetting) {
                UpdateResetting();
            }
            else {
                UpdateMovement();
            }

            if (isRotating) {
                UpdateRotation();
            }

            // During a screen fade, an overlay-layer nemie is moved back to its start layer with
            // shadows on.
            if (ScreenFade.IsBusy && gameObject.layer == overlayLayer) {
                gameObject.layer = startLayer;
                for (int i = 0; i < childRenderers.Length; i++) {
                    childRenderers[i].gameObject.layer = startLayer;
                    childRenderers[i].shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On;
                    childRenderers[i].receiveShadows = true;
                }
            }

            if (soundController != null) {
                // The spawn sound starts once aliveTime reaches nemieSpawnSoundDelay. The idle
                // sound waits until the spawn sound's length has passed, unless the nemie has been
                // dragged.
                if (!didSpawnSound && aliveTime >= nemieSpawnSoundDelay) {
                    soundController.PlaySpawnSound();
                    didSpawnSound = true;
                }

                if (IsReady) {
                    if (isDragged) {
                        soundController.OnDragged();
                    }
                    else if (aliveTime >= spawnSoundLength || hasBeenDragged) {
                        soundController.OnIdle();
                    }
                }
            }
            if (particleController != null) {
                if (isDragged) {
                    particleController.OnDragged();
                }
                else {
                    particleController.OnIdle();
                }
            }
        }


        // Without an override, the trail length moves toward nemieTrailTime at trailTimeSpeed per
        // second while playing. When not playing it falls to -1. A value that overshoots the
        // target is set back to it.
        if (nemieTrail != null && !nemieTrailOverride) {
            if (nemieTrailPlaying) {
                if (nemieTrail.time < nemieTrailTime) {
                    nemieTrail.time += 1f * Time.deltaTime * trailTimeSpeed;
                }
                else if (nemieTrail.time > nemieTrailTime) {
                    nemieTrail.time = nemieTrailTime;
                }
            }
            else {
                if (nemieTrail.time > -1f) {
                    nemieTrail.time -= 1f * Time.deltaTime * trailTimeSpeed;
                }
                else if (nemieTrail.time < -1f) {
                    nemieTrail.time = -1f;
                }
            }
            
        }

        // This runs after spawning ends, so the scripted catch starts from the full spawned size.
        if (!spawning && completeAfterStart) {
            SimulateCaught(completeAfterStartIndex);
            completeAfterStart = false;
        }
    }
    
    void OnCollisionEnter(Collision collision) {
        // Passes the hit collider and relative velocity to the shared collision handler that
        // FakeCollision also uses.
        OnCollision(collision.collider, collision.relativeVelocity);
    }

    #endregion

    #region General Methods
    /// <summary>
    /// Physics on means gravity and a non-kinematic body. Off freezes the body for scripted
    /// movement. Collision detection is set separately and is on by default.
    /// </summary>
    private void SetPhysics(bool state, bool detectCollisions = true) {
        GetComponent<Rigidbody>().detectCollisions = detectCollisions;
        GetComponent<Rigidbody>().useGravity = state;
        GetComponent<Rigidbody>().isKinematic = !state;
    }
    /// <summary>
    /// E.g. nemieReadyDelay 5 and spawnSoundLength 3 at aliveTime 4: SoundIsDone and
    /// TimerOrSoundIsDone are true, while TimerIsDone and TimerAndSoundIsDone are false.
    /// </summary>
    private bool EvaluateReady() {
        bool cond1 = aliveTime >= this.nemieReadyDelay;
        bool cond2 = aliveTime >= this.spawnSoundLength;

        bool ready =
            (this.nemieReadyCondition == ReadyCondition.SoundIsDone && cond2) ||
            (this.nemieReadyCondition == ReadyCondition.TimerIsDone && cond1) ||
            (this.nemieReadyCondition == ReadyCondition.TimerOrSoundIsDone && (cond1 || cond2)) ||
            (this.nemieReadyCondition == ReadyCondition.TimerAndSoundIsDone && cond1 && cond2);

        return ready;
    }
    #endregion

    #region Update Animations
    private void UpdateTouched() {
        Vector3 mousePos = Input.mousePosition;

        // if we've dragged too far or we've held for too long, start a drag!
        this.dragTime += Time.deltaTime;
        // Distances are compared squared: minDragDistance 10 means 100 square pixels from the
        // touch-down point. Holding for holdSelectTime also starts the drag, but only once the
        // nemie is ready.
        if ((mousePos - lastMousePosition).sqrMagnitude >= (minDragDistance * minDragDistance) ||
            this.dragTime >= holdSelectTime)
        {
            if (IsReady) {
                StartDragging();
            }
        }
    }
    /// <summary>
    /// A drag has three phases: growing for destDragTime, then either the scripted caught flight or
    /// the nemie following the pointer. dragTime rises at the end, so the first frame uses percent
    /// 0.
    /// </summary>
    private void UpdateDragged() {
        Vector3 mousePos = Input.mousePosition;
        if (MobileHelper.IsHandheld) {
            if (MobileHelper.IsTablet) {
                mousePos += new Vector3(tabletDraggingOffset.x, tabletDraggingOffset.y, 0);
            }
            else {
                mousePos += new Vector3(phoneDraggingOffset.x, phoneDraggingOffset.y, 0);
            }
        }

        // Grow phase: the scale lerps from the pre-drag scale to dragDestScale along scaleInCurve.
        if (this.dragTime < this.destDragTime) {
            // we're growing to our drag scale

            float percent = this.dragTime / this.destDragTime;
            percent = Mathf.Clamp01(scaleInCurve.Evaluate(percent));

            this.transform.localScale = Vector3.Lerp(dragStartScale, dragDestScale, percent);
            // A caught nemie flies to one unit along the ray through simulateCenterPos and turns
            // to face the camera. The last facing is kept as the start of the next phase.
            if (isCaught) {
                // if we are being caught, animate to middle of screen and stay there
                Ray ray = mainCamera.ViewportPointToRay(this.simulateCenterPos);
                Vector3 pos = ray.origin + ray.direction;

                transform.position = Vector3.Lerp(dragStartPosition, pos, percent);
                Quaternion rot = Quaternion.LookRotation(mainCamera.transform.position - this.transform.position);
                transform.rotation = Quaternion.Lerp(startRotation, rot, percent);

                caughtStartRotation = rot;
            } else {
                // if we're not, just fly to focus the mouse
                Ray ray = mainCamera.ScreenPointToRay(mousePos);
                transform.position = ray.origin + ray.direction * (1 + dragDistance * (1 - percent));
                Quaternion rot = Quaternion.LookRotation(transform.position - mainCamera.transform.position);
                transform.rotation = Quaternion.Lerp(startRotation, rot, percent);
            }
        } else if (this.isCaught) {
            // we are caught, snap back to the original start position, then go back to place
            this.transform.localScale = dragDestScale;


            float timeSinceDragResting = this.dragTime - destDragTime;
            if (timeSinceDragResting < this.simulateCenterTime) {
                // E.g. offset 0.2, rotation time 1 and rest time 0.7 give percent 0.5. The clamp
                // keeps times before the offset at 0.
                float percent = (timeSinceDragResting - simulateCenterRotationOffset) / this.simulateCenterRotationTime;
                percent = Mathf.Clamp01(percent);

                Ray ray = mainCamera.ViewportPointToRay(this.simulateCenterPos);
                Vector3 pos = ray.origin + ray.direction;

                transform.position = pos;

                // rotate to face the camera
                Quaternion rot = mainCamera.transform.rotation;
                transform.rotation = Quaternion.Lerp(caughtStartRotation, rot, percent);
            } else if (timeSinceDragResting < (this.simulateCenterTime + this.destDragTime)) {
                float percent = (timeSinceDragResting - simulateCenterTime) / this.destDragTime;

                // The slot is projected from the GUI camera into viewport space, then placed one
                // unit along the main camera ray through that point. It lines up on screen with
                // the slot.
                Vector3 vTempDestination = this.guiCamera.WorldToViewportPoint(caughtDestination.position);
                Ray ray = mainCamera.ViewportPointToRay(vTempDestination);
                vTempDestination = ray.origin + ray.direction;

                ray = mainCamera.ViewportPointToRay(this.simulateCenterPos);
                Vector3 vCenterPos = ray.origin + ray.direction;
                transform.position = Vector3.Lerp(vCenterPos, vTempDestination, percent);

                Quaternion rot = Quaternion.LookRotation(transform.position - mainCamera.transform.position);
                transform.rotation = rot;
            } else {
                // finish dragging here!
                Vector3 vTempDestination = this.guiCamera.WorldToViewportPoint(caughtDestination.position);
                Ray ray = mainCamera.ViewportPointToRay(vTempDestination);
                vTempDestination = ray.origin + ray.direction;
                transform.position = vTempDestination;

                OnEndDrag();
            }
        } else {
            // standard dragging
            this.transform.localScale = dragDestScale;

            Vector3 vTempPos = mousePos;
            vTempPos.z = 1;
            vTempPos = mainCamera.ScreenToWorldPoint(vTempPos);
            transform.position = vTempPos;

            Quaternion rot = Quaternion.LookRotation(transform.position - mainCamera.transform.position);
            this.transform.localRotation = rot;

            // The slot under the nemie is highlighted only when it changes and the active prompt
            // allows completion. Leaving every slot clears the highlight with -1.
            int dragIndex = GetNemieDropIndex();
            if (dragIndex != -1) {
                if (dragIndex != this.lastDragOverIndex && WordPromptStoryAction.ActiveWordPrompt.AllowCompletion) {
                    this.lastDragOverIndex = dragIndex;
                    WordPromptController.instance.HighlightIndex(dragIndex);
                }
            } else if (this.lastDragOverIndex != -1) {
                this.lastDragOverIndex = -1;
                WordPromptController.instance.HighlightIndex(-1);
            }
        }
        this.dragTime += Time.deltaTime;
    }
    private void UpdateBouncing() {
        bool isVelShort = false;
        // Slow-velocity ending is checked only when physics is on. A nemie held still by a touch
        // keeps bouncing until usedBouncingTime.
        if (!GetComponent<Rigidbody>().isKinematic) {
            isVelShort = GetComponent<Rigidbody>().velocity.magnitude < 0.2f;
        }

        // Sideways exit: the viewport x sign matches the sideways velocity sign only when moving
        // further out. E.g. x 1.2 with side speed 3 and reflect 0.1 becomes -0.3.
        if (this.bounceOnViewport) {
            Vector3 vViewPos = mainCamera.WorldToViewportPoint(gameObject.transform.position);
            if (vViewPos.x < 0 || vViewPos.x > 1) {
                float fwdVel = Vector3.Dot(GetComponent<Rigidbody>().velocity, mainCamera.transform.forward);
                float sideVel = Vector3.Dot(GetComponent<Rigidbody>().velocity, mainCamera.transform.right);
                float upVel = Vector3.Dot(GetComponent<Rigidbody>().velocity, mainCamera.transform.up);

                if (Mathf.Sign(vViewPos.x) == Mathf.Sign(sideVel)) {
                    sideVel *= -viewportSideReflect;
                }

                GetComponent<Rigidbody>().velocity = mainCamera.transform.rotation * new Vector3(sideVel, upVel, fwdVel);
            }
            // Vertical exit while moving further out pushes the nemie horizontally away from the
            // camera instead of reflecting it.
            if (vViewPos.y < 0 || vViewPos.y > 1) {
                float upVel = Vector3.Dot(GetComponent<Rigidbody>().velocity, mainCamera.transform.up);

                if (Mathf.Sign(vViewPos.y) == Mathf.Sign(upVel)) {
                    Vector3 dirFromCam = this.transform.position - mainCamera.transform.position;
                    dirFromCam.y = 0;
                    dirFromCam.Normalize();
                    GetComponent<Rigidbody>().AddForce(dirFromCam * viewportForwardForce);
                }
            }
            // Closer than one unit to the camera: push along the camera's forward.
            if (vViewPos.z < 1) {
                GetComponent<Rigidbody>().AddForce(mainCamera.transform.forward * viewportForwardForce);
            }
        }

        dragTime += Time.deltaTime;
        // For the first resetTime seconds the scale lerps from the collision scale to the home
        // scale. After usedBouncingTime, or once speed drops below 0.2, the return home begins.
        if (dragTime < resetTime) {
            float percent = dragTime / resetTime;
            percent = Mathf.Clamp01(scaleInCurve.Evaluate(percent));
            this.transform.localScale = Vector3.Lerp(resetStartScale, dragResetScale, percent);
        }
        else if (dragTime >= usedBouncingTime || isVelShort) {
            // begin returning home!
            isResetting = true;
            isResettingScale = false;
            isBouncing = false;
            dragTime = 0;
            resetStartPosition = this.transform.position;
            resetStartRotation = this.transform.rotation;
            this.transform.localScale = dragResetScale;
            if (childAnimator != null) {
                childAnimator.SetBool("IsTossed", false);
            }

            if (moveOnGround) {
                nemieOffset.SetState(NemieState.Walking);
            } else if (moveClimbing) {
                nemieOffset.SetState(NemieState.Climbing);
            } else {
                nemieOffset.SetState(NemieState.Flying);
            }

            // E.g. 20 units home at 50 per second gives 0.4 s, clamped to 0.5–1.5 s with resetTime
            // 0.5. Under 0.01 units the reset takes 0.01 s.
            float resetDist = (dragResetPosition - this.transform.position).magnitude;
            usedResetTime = resetDist / this.resetDistPerSec;
            usedResetTime = Mathf.Clamp(usedResetTime, resetTime, this.resetTime * 3f);
            if (resetDist < 0.01f) {
                usedResetTime = 0.01f;
            }

            SetPhysics(false);
        }
        else {
            this.transform.localScale = dragResetScale;
        }
    }

    /// <summary>
    /// Eases position and rotation back to the home pose, and the scale too when the reset asked
    /// for it. It then snaps exactly to home and turns the overlay camera off.
    /// </summary>
    private void UpdateResetting() {
        dragTime += Time.deltaTime;
        if (dragTime < usedResetTime) {
            float percent = dragTime / usedResetTime;
            percent = Mathf.Clamp01(scaleInCurve.Evaluate(percent));
            transform.position = Vector3.Lerp(resetStartPosition, dragResetPosition, percent);
            transform.localRotation = Quaternion.Lerp(resetStartRotation, resetRotation, percent);
            if (isResettingScale) {
                transform.localScale = Vector3.Lerp(resetStartScale, dragResetScale, percent);
            }
        }
        else {
            isResetting = false;
            isResettingScale = false;

            transform.position = dragResetPosition;
            transform.localScale = dragResetScale;
            transform.localRotation = resetRotation;

            OverlayCamera.Disable();
        }
    }

    /// <summary>
    /// Tap spin: the target is looked up each frame, so the turn follows the camera. At
    /// showLetterTime the pre-tap rotation is restored.
    /// </summary>
    private void UpdateRotation() {
        this.rotatingTimer += Time.deltaTime;
        Quaternion rot = Quaternion.LookRotation(transform.position - mainCamera.transform.position);

        if (this.rotatingTimer >= showLetterTime) {
            isRotating = false;
            this.transform.rotation = this.startRotation;
        }
        else if (rotatingTimer < rotateTime) {
            float percent = rotatingTimer / rotateTime;
            transform.rotation = Quaternion.Lerp(startRotation, rot, percent);
        }
        else if (rotatingTimer >= showLetterTime - rotateTime) {
            float percent = (rotatingTimer - (showLetterTime - rotateTime)) / rotateTime;
            transform.rotation = Quaternion.Lerp(rot, startRotation, percent);
        }
        else {
            transform.rotation = rot;
        }
    }

    /// <summary>
    /// Turns the looked-along orientation a quarter turn about X so a climber lies against the
    /// climb surface.
    /// </summary>
    static Quaternion climbRotation = Quaternion.Euler(90, 0, 0);
    /// <summary>
    /// The roll smoothly follows destZRotation. The look direction faces the camera or away from it
    /// in turns of rotationSwitchTime. The turn is capped at rotationSpeed degrees per second.
    /// </summary>
    private void UpdateMoveAirRotation() {
        standardRotationTimer += Time.deltaTime;
        if (standardRotationTimer >= settings.rotationSwitchTime) {
            standardRotationTimer -= settings.rotationSwitchTime;
            standardRotationForward = !standardRotationForward;
        }

        curZRotation = Mathf.SmoothDampAngle(curZRotation, destZRotation, ref zRotationVel, settings.rotationZTime);

        Vector3 dir = mainCamera.transform.position - transform.position;
        if (!standardRotationForward) {
            dir = -dir;
        }
        Vector3 crossFront = Quaternion.Euler(0, 0, curZRotation) * Vector3.up;
        Quaternion rot = Quaternion.LookRotation(dir, crossFront);

        transform.rotation = Quaternion.RotateTowards(transform.rotation, rot,
            settings.rotationSpeed * Time.deltaTime);
    }

    private void UpdateMoveGroundRotation() {
        // Faces along the path's velocity at the current index. A zero velocity leaves the
        // rotation as it is.
        Vector3 vel = currentPath.GetWorldVelocityAtIndex(this.pathPosition);
        Vector3 velDir = vel.normalized;
        if (velDir.sqrMagnitude > 0) {
            Quaternion rot = Quaternion.LookRotation(velDir);
            
            transform.rotation = Quaternion.RotateTowards(transform.rotation, rot,
                settings.rotationSpeed * Time.deltaTime);
        }
    }

    /// <summary>
    /// Like ground rotation but uses the climb up vector, then applies climbRotation.
    /// </summary>
    private void UpdateMoveClimbRotation() {
        Vector3 vel = currentPath.GetWorldVelocityAtIndex(this.pathPosition);
        Vector3 velDir = vel.normalized;
        if (velDir.sqrMagnitude > 0) {
            Quaternion rot = Quaternion.LookRotation(velDir, moveClimbUp);
            rot *= climbRotation;

            transform.rotation = Quaternion.RotateTowards(transform.rotation, rot,
                settings.rotationSpeed * Time.deltaTime);
        }
    }

    /// <summary>
    /// Path mode goes in this order: wait, approach the first node, set the animation state, change
    /// speed, advance along the path, rotate, fire events, switch to a connected path. Random mode
    /// instead moves between picked targets.
    /// </summary>
    private void UpdateMovement() {
        if (currentPath != null) {
            // Time beyond a wait is not carried over: movement resumes on the next frame after the
            // timer crosses zero.
            if (waitTimer > 0) {
                waitTimer -= Time.deltaTime;
                if (waitTimer > 0) {
                    return;
                }
            }

            // A new path is first reached at minSpeed, turning to the camera, with ground movers
            // aiming at the snapped node. currentPosition takes the unsnapped node, because
            // UpdatePosition samples raw path points.
            if (onNewPath) {
                // start at the new path
                Vector3 startPos = currentPath.path[0].position;
                Vector3 actualStartPos = startPos;
                if (this.moveOnGround) {
                    startPos = GetGroundPosition(startPos);
                }

                Vector3 delta = startPos - transform.position;
                float dist = delta.magnitude;

                if (dist > 0.001f) {
                    transform.position = Vector3.MoveTowards(transform.position, startPos,
                        settings.minSpeed * Time.deltaTime);

                    // and make sure we look at the camera!
                    Quaternion rot = Quaternion.LookRotation(
                        mainCamera.transform.position - transform.position);
                    transform.rotation = Quaternion.RotateTowards(transform.rotation, rot,
                        settings.rotationSpeed * Time.deltaTime);

                    return;
                }
                else {
                    currentPosition = actualStartPos;
                    onNewPath = false;
                }
            }

            if (moveOnGround) {
                if (!isMovingOnGround) {
                    isMovingOnGround = true;
                    childAnimator.SetBool(WalkGroundAnimParam, true);
                    nemieOffset.SetState(NemieState.Walking);
                }
            } else if (moveClimbing) {
                if (!isClimbing) {
                    isClimbing = true;
                    childAnimator.SetBool(CustomBoolAnimParam, true);
                    nemieOffset.SetState(NemieState.Climbing);
                }
            } else {
                if (isMovingOnGround) {
                    isMovingOnGround = false;
                    childAnimator.SetBool(WalkGroundAnimParam, false);
                } if (isClimbing) {
                    isClimbing = false;
                    childAnimator.SetBool(CustomBoolAnimParam, false);
                }

                nemieOffset.SetState(NemieState.Flying);
            }

            // On the last node the speed falls at deacceleration down to minSpeed, not zero. With
            // deaccelerateAtEnd off, int.MaxValue keeps this branch from running.
            int nodesLeft = settings.deaccelerateAtEnd ? currentPath.GetNodesLeft(pathPosition) : int.MaxValue;
            if (nodesLeft <= 1) {
                // stop completely at the end
                this.currentSpeed -= settings.deacceleration * Time.deltaTime;
                if (this.currentSpeed < settings.minSpeed) {
                    currentSpeed = settings.minSpeed;
                }
            }
            else {
                // accelerate or deaccelerate to the desired speed
                float useSpeed = MaxSpeed;
                if (currentSpeed > useSpeed) {
                    currentSpeed -= settings.deacceleration * Time.deltaTime;
                    if (currentSpeed < useSpeed) {
                        currentSpeed = useSpeed;
                    }
                } else if (currentSpeed < useSpeed) {
                    currentSpeed += settings.acceleration * Time.deltaTime;
                    if (currentSpeed > useSpeed) {
                        currentSpeed = useSpeed;
                    }
                }
            }

            // The index before moving is kept, so TriggerEvents can find events crossed this
            // frame.
            float lastPos = pathPosition;

            UpdatePosition();
            if (moveOnGround) {
                UpdateMoveGroundRotation();
            }
            else if (moveClimbing) {
                UpdateMoveClimbRotation();
            }
            else {
                UpdateMoveAirRotation();
            }

            TriggerEvents(lastPos);

            // At the end of a non-looping path, the PathConnector on the last node supplies the
            // next path and its modes. Its start wait is added to any remaining wait. Without a
            // connector the nemie stays at the end.
            if (!currentPath.loopable && currentPath.IsPathFinished(pathPosition)) {
                if (currentPath.resetSpeedAtEnd) {
                    currentSpeed = 0;
                }

                // create new path (if connected)
                Transform[] nodes = currentPath.path;
                PathConnector connector = nodes[nodes.Length - 1].GetComponent<PathConnector>();
                if (connector != null) {
                    currentPath = connector.GetRandomPath() as NemiePath;
                    
                    moveOnGround = currentPath.moveOnGround;
                    moveClimbing = currentPath.moveClimbing;
                    moveClimbUp = new Vector3(Mathf.Cos(currentPath.climbAngle * Mathf.Deg2Rad),
                        0, Mathf.Sin(currentPath.climbAngle * Mathf.Deg2Rad));

                    this.pathPosition = 0;
                    this.onNewPath = true;
                    this.waitTimer += currentPath.startAfterTime;
                    this.usedMaxSpeed = settings.maxSpeed;
                }
            }
        }
        else if (randomMovement) {
            // Animation and offset state are switched only when the wanted ground mode differs
            // from the current one.
            if (randomMoveOnGround != isMovingOnGround) {
                isMovingOnGround = randomMoveOnGround;
                moveOnGround = randomMoveOnGround;
                childAnimator.SetBool(WalkGroundAnimParam, isMovingOnGround);
                if (randomMoveOnGround) {
                    nemieOffset.SetState(NemieState.Walking);
                }
                else {
                    nemieOffset.SetState(NemieState.Flying);
                }
            }

            if (isClimbing) {
                isClimbing = false;
                childAnimator.SetBool(CustomBoolAnimParam, false);
                nemieOffset.SetStateIfState(NemieState.Flying, NemieState.Climbing);
            }

            float useSpeed = MaxSpeed;
            if (currentSpeed < useSpeed) {
                currentSpeed += settings.acceleration * Time.deltaTime;
                if (currentSpeed > useSpeed) {
                    currentSpeed = useSpeed;
                }
            }
            else if (currentSpeed > useSpeed) {
                currentSpeed -= settings.deacceleration * Time.deltaTime;
                if (currentSpeed < useSpeed) {
                    currentSpeed = useSpeed;
                }
            }

            // Within one unit of the target a new one is picked. Otherwise the nemie turns and
            // moves toward it at currentSpeed. With neither camera view nor spheres, the new
            // target is the current position.
            bool atTarget = Vector3.Distance(transform.position, currentRandomMovementTarget) < 1;
            if (atTarget) {
                // pick a new random point
                Vector3 newTarget = transform.position;
                if (randomMoveInCameraView) {
                    newTarget = GetRandomPositionInsideCameraView(3, 25);
                }
                else if (randomMovementSpheres != null && randomMovementSpheres.Length > 0) {
                    SphereCollider sphere = Utility.Random(randomMovementSpheres);
                    newTarget = sphere.transform.position + Random.insideUnitSphere * sphere.radius;
                }

                // ground position change
                if (isMoveToCamera) {
                    // E.g. camera z 10 and target z 0 give a difference of 5, so the target moves
                    // to z 5.
                    float distanceFromCamera = mainCamera.transform.position.z - newTarget.z;
                    distanceFromCamera *= 0.5f;

                    newTarget.z += distanceFromCamera;
                }

                currentRandomMovementTarget = newTarget;
                if (moveOnGround) {
                    currentRandomMovementTarget = GetGroundPosition(currentRandomMovementTarget);
                }
            }
            else {
                // otherwise, move towards!
                if (moveOnGround) {
                    Vector3 dir = currentRandomMovementTarget - transform.position;
                    Quaternion rot = Quaternion.LookRotation(dir);
                    transform.rotation = Quaternion.RotateTowards(transform.rotation, rot,
                        settings.rotationSpeed * Time.deltaTime);
                }
                else {
                    UpdateMoveAirRotation();
                }

                transform.position = Vector3.MoveTowards(transform.position, currentRandomMovementTarget,
                    currentSpeed * Time.deltaTime);
            }
        }
    }

    Vector3 currentRandomMovementTarget = Vector3.zero;
    float trailTimeSpeed = 1f;

    /// <summary>
    /// Picks a random viewport column, height and depth. It casts from the top of the screen at
    /// that column down to the picked point; on a hit, y becomes the hit height plus 1.5 while x
    /// and z stay those of the picked point. If the camera's line to that spot is blocked, the spot
    /// is pulled 0.8 units back toward the camera from the hit.
    /// </summary>
    public Vector3 GetRandomPositionInsideCameraView(float minZ, float maxZ) {
        FarmCamera farmCamera = GlobalFarmManagers.instance.farmCamera;
        Camera camera = farmCamera.camera;

        float randomX = UnityEngine.Random.Range(0f, 1f);
        float randomY = UnityEngine.Random.Range(0f, 1f);
        float randomZ = UnityEngine.Random.Range(minZ, maxZ);

        Vector3 viewPortTop = new Vector3(randomX, 1f, randomZ);
        Vector3 viewPortBottom = new Vector3(randomX, randomY, randomZ);

        Vector3 top = camera.ViewportToWorldPoint(viewPortTop);
        Vector3 bottom = camera.ViewportToWorldPoint(viewPortBottom);

        float distance = Vector3.Distance(top, bottom);

        float yOffset = bottom.y;
        Vector3 endPosition = bottom;

        Ray ray = new Ray();
        ray.origin = top;
        ray.direction = (bottom - top).normalized;

        Debug.DrawLine(top, top + (bottom - top), Color.green, 5);

        RaycastHit hit;
        if (Physics.Raycast(ray, out hit, distance)) {
            Vector3 hitPosition = hit.point;
            yOffset = hitPosition.y + 1.5f;
            bottom = hitPosition;
        }

        float calculatedHeight = yOffset;
        endPosition = new Vector3(endPosition.x, calculatedHeight, endPosition.z);

        // now we need to check the distance between camera and our new spot, if any object is in the the line between us and this new spot
        ray = new Ray();
        ray.origin = camera.transform.position;
        ray.direction = (endPosition - camera.transform.position).normalized;
        float rayDistance = Vector3.Distance(endPosition, camera.transform.position);
        if (Physics.Raycast(ray, out hit, rayDistance)) {
            endPosition = hit.point - ((endPosition - camera.transform.position).normalized * 0.8f); // magic formula to move the point in a bit (backwards)
        }
        
        Debug.DrawLine(farmCamera.transform.position, endPosition, Color.red, 5);

        return endPosition;
    }

    /// <summary>
    /// The ray starts half the distance above the position and is the full distance long, so ground
    /// within ±half is found. With 20, that is 10 above to 10 below. On a miss the position is
    /// returned unchanged.
    /// </summary>
    private Vector3 GetGroundPosition(Vector3 position) {
        const float MaxRaycastDist = 20f;
        float raycastDist = MaxRaycastDist;
        if (currentPath != null && currentPath.useCustomRaycastDist) {
            raycastDist = currentPath.customRaycastDist;
        }

        Vector3 startPos = position + Vector3.up * raycastDist * 0.5f;
        RaycastHit hit;
        if (Physics.Raycast(new Ray(startPos, Vector3.down), out hit, raycastDist, groundMask)) {
            position = hit.point;
        }

        return position;
    }

    /// <summary>
    /// Advances the path index in small steps while the sampled point stays within this frame's
    /// travel distance of the start point. Both sides are squared: speed 2 and dt 0.05 give 0.1
    /// units, compared as 0.01. The loop stops after 500 steps. The transform moves only if at
    /// least one step was taken.
    /// </summary>
    private void UpdatePosition() {
        float prevDist = 0;

        int iterations = 0;
        Vector3 newCurrentPosition = this.currentPosition;
        float deltaTime = Time.deltaTime;
        float moveDist = currentSpeed * deltaTime;
        moveDist *= moveDist;
        bool changed = false;
        while (iterations < 500) {
            float nPathPos = pathPosition + settings.pathStepSize * SpeedMod * deltaTime;
            Vector3 nPos = currentPath.GetWorldPositionAtIndex(nPathPos);

            prevDist = (nPos - newCurrentPosition).sqrMagnitude;
            iterations++;
            if (prevDist < moveDist) {
                // we only go on to the next pos if we're going too fast
                pathPosition = nPathPos;
                currentPosition = nPos;
                changed = true;
            }
            else {
                break;
            }
        }

        if (changed) {
            if (moveOnGround) {
                transform.position = GetGroundPosition(currentPosition);
            } else if (moveClimbing) {
                transform.position = currentPosition + currentPath.GetPathOffset(pathPosition);
            } else {
                transform.position = currentPosition;
            }
        }
    }

    /// <summary>
    /// An event fires when its time lies strictly between the previous and the new index. An event
    /// at exactly the starting index 0 does not pass the second test.
    /// </summary>
    private void TriggerEvents(float lastPos) {
        NemiePath.Event[] events = currentPath.events;
        if (events != null && events.Length > 0) {
            for (int i = 0; i < events.Length; i++) {
                if (events[i].eventTime < pathPosition && lastPos < events[i].eventTime) {
                    OnPathEvent(events[i]);
                }
            }
        }
    }
    #endregion

    #region Event Methods
    /// <summary>
    /// A drag aborts every behaviour and stores the drag start pose. Unless it interrupts a bounce,
    /// the current pose becomes home. The nemie moves to the overlay layer without shadows, and
    /// water events are switched off.
    /// </summary>
    private void StartDragging() {
        AbortBehaviours();

        this.isTouched = false;
        this.isDragged = true;
        this.HasBeenDragged = true;
        dragStartPosition = this.transform.position;
        dragStartScale = transform.localScale;
        dragTime = 0;
        dragDistance = (this.transform.position - mainCamera.transform.position).magnitude;
        usedPositions = 0;
        lastPositionIndex = 0;
        this.nemieTrailPlaying = false;
        this.trailTimeSpeed = this.trailDisapearSpeed;
        // Grabbing mid-bounce keeps the home stored before the bounce, so the release returns to
        // the original spot.
        if (!isBouncing) {
            dragResetPosition = dragStartPosition;
            dragResetScale = dragStartScale;
        }
        isBouncing = false;
        if (childAnimator != null) {
            childAnimator.SetBool(TossedAnimParam, false);
        }

        nemieOffset.SetState(NemieState.Dragged);

        // set rotation
        resetRotation = isRotating ? startRotation : this.transform.rotation;
        startRotation = this.transform.rotation;
        isRotating = false;

        gameObject.layer = overlayLayer;
        for (int i = 0; i < childRenderers.Length; i++) {
            childRenderers[i].gameObject.layer = overlayLayer;
            childRenderers[i].shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            childRenderers[i].receiveShadows = false;
        }

        OverlayCamera.Enable();

        if (childAnimator != null) {
            childAnimator.SetBool(DraggedAnimParam, true);
        }

        this.unitWaterEvents.enabled = false;
    }

    /// <summary>
    /// Waits one frame before starting the drag; SimulateCaught uses this after activating an
    /// inactive object.
    /// </summary>
    private System.Collections.IEnumerator StartDraggingRoutine() {
        yield return null;
        StartDragging();
    }

    /// <summary>
    /// Plays a bounce sound, then routes the hit. Nemie hits can start a bounce unless ignored.
    /// Player-tagged hits go to PlayerSounds. Other hits start a bounce only when an active
    /// behaviour allows it.
    /// </summary>
    private void OnCollision(Collider otherCollider, Vector3 relativeVelocity) {
        if (bounceSounds != null && bounceSounds.Length > 0) {
            float vel = relativeVelocity.magnitude;
            // Impact speed maps linearly to volume: 7.5 gives half power, and 15 or more gives
            // full.
            float power = Mathf.Clamp01(vel / 15);

            AudioClip boingSound = Utility.Random(bounceSounds);
            GlobalCustomSound.PlayClipAtPoint(boingSound, this.transform.position,
                bounceVolume * power, 10, 250, 93, 1, "global");
        }

        if (otherCollider != null) {
            // if colliding with another nemie, call that the collision!
            Nemie nemie = otherCollider.GetComponent<Nemie>();
            if (nemie != null) {
                // don't collide with this object if we have already done so
                if (!ignoreCollisionWith.Contains(nemie)) {
                    // A nemie busy with a drag, reset, bounce or similar, and with no behaviour,
                    // ignores the hit.
                    if (IsBusyWithoutBehaviour && ActiveBehaviour == null) {
                        return;
                    }

                    isColliding = true;
                    // With no behaviour the hit always bounces. With one, its AbortedByCollision
                    // flag and OnCollidedWith reply decide, and a bounce aborts the behaviour.
                    bool proceedCollision = true;
                    bool hasThis = false;
                    if (ActiveBehaviour != null) {
                        hasThis = true;
                        proceedCollision = ActiveBehaviour.AbortedByCollision;
                        if (proceedCollision) {
                            proceedCollision = ActiveBehaviour.OnCollidedWith(nemie, relativeVelocity);
                            if (proceedCollision) {
                                AbortBehaviours();
                            }
                        }
                    }

                    if (proceedCollision) {
                        isBouncing = true;
                        isRotating = true;
                        dragTime = 0;
                        resetStartScale = transform.localScale;
                        if (childAnimator != null) {
                            childAnimator.SetBool(TossedAnimParam, true);
                        }

                        nemieOffset.SetState(NemieState.Tossed);

                        // Without a behaviour the home is the current pose. With one, SetBehaviour
                        // already stored the home.
                        if (!hasThis) {
                            dragStartPosition = transform.position;
                            dragStartScale = transform.localScale;
                            dragResetPosition = dragStartPosition;
                            dragResetScale = dragStartScale;
                        }

                        // A nearly zero relative velocity is replaced by a push of speed 5 away
                        // from the other body. If the centres are within about 0.32 units, the
                        // nemie steps one unit back along its forward and is pushed in a random
                        // direction.
                        if (relativeVelocity.sqrMagnitude < 0.1f) {
                            Vector3 pushDir = transform.position - otherCollider.transform.position;
                            if (pushDir.sqrMagnitude > 0.1f) {
                                relativeVelocity = pushDir.normalized;
                                relativeVelocity *= 5f;
                            }
                            else {
                                transform.position -= transform.forward;
                                relativeVelocity = UnityEngine.Random.rotation * Vector3.forward * 5;
                            }
                        }
                        SetPhysics(true);
                        GetComponent<Rigidbody>().velocity = relativeVelocity;
                        this.usedBouncingTime = bouncingTime;
                        GetComponent<Rigidbody>().angularVelocity = UnityEngine.Random.insideUnitSphere *
                            settings.rotationForceModifier;

                        OverlayCamera.Enable();
                    }
                    isColliding = false;
                }
            }
            else if (otherCollider.CompareTag("Player")) {
                // call player collision method if we're colliding with a player
                PlayerSounds player = otherCollider.GetComponent<PlayerSounds>();
                if (player != null) {
                    player.OnNemieCollision(this, relativeVelocity);
                }
            }
            else {
                if (IsBusyWithoutBehaviour && ActiveBehaviour == null) {
                    return;
                }
                isColliding = true;
                // Unlike a nemie hit, a scenery hit starts as no bounce, so scenery bounces only
                // through an active behaviour's consent.
                bool proceedCollision = false;
                bool hasThis = false;
                if (ActiveBehaviour != null) {
                    hasThis = true;
                    proceedCollision = ActiveBehaviour.AbortedByCollision;
                    if (proceedCollision) {
                        proceedCollision = ActiveBehaviour.OnCollided(otherCollider.gameObject, relativeVelocity);
                        if (proceedCollision) {
                            AbortBehaviours();
                        }
                    }
                }

                if (proceedCollision) {
                    isBouncing = true;
                    isRotating = true;
                    dragTime = 0;
                    resetStartScale = transform.localScale;
                    if (childAnimator != null) {
                        childAnimator.SetBool("IsTossed", true);
                    }

                    nemieOffset.SetState(NemieState.Tossed);

                    if (!hasThis) {
                        dragStartPosition = transform.position;
                        dragStartScale = transform.localScale;
                        dragResetPosition = dragStartPosition;
                        dragResetScale = dragStartScale;
                    }

                    if (relativeVelocity.sqrMagnitude < 0.1f) {
                        Vector3 pushDir = transform.position - otherCollider.transform.position;
                        if (pushDir.sqrMagnitude > 0.1f) {
                            relativeVelocity = pushDir.normalized;
                            relativeVelocity *= 5f;
                        }
                        else {
                            transform.position -= transform.forward;
                            relativeVelocity = UnityEngine.Random.rotation * Vector3.forward * 5;
                        }
                    }
                    SetPhysics(true);
                    GetComponent<Rigidbody>().velocity = relativeVelocity;
                    this.usedBouncingTime = bouncingTime;
                    GetComponent<Rigidbody>().angularVelocity = UnityEngine.Random.insideUnitSphere *
                        settings.rotationForceModifier;

                    OverlayCamera.Enable();
                }
                isColliding = false;
            }
        }
    }

    /// <summary>
    /// Physics was turned off when the bouncing nemie was touched. Setting dragTime to resetTime
    /// skips the scale-in and lets the bounce continue under physics.
    /// </summary>
    private void OnEndTouch(bool wasTap) {
        isTouched = false; // turn off touching

        if (isBouncing) {
            dragTime = resetTime;
            SetPhysics(true); // makes us get bounce logic
        }

        if (!this.IsReady) {
            return;
        }

        if (wasTap) {
            DoInteract(false);
        }
    }

    /// <summary>
    /// Resolves a finished drag. A caught nemie completes its slot; a plain drop over a slot is
    /// checked against the word. Success despawns the nemie. Otherwise it is thrown or sent home by
    /// the release speed, and it leaves the overlay layer.
    /// </summary>
    private void OnEndDrag() {
        isDragged = false;
        dragTime = 0;
        this.lastDragOverIndex = -1;
        if (childAnimator != null) {
            childAnimator.SetBool(DraggedAnimParam, false);
        }
        // The highlight is cleared only when the active prompt allows drag completion.
        if(WordPromptStoryAction.ActiveWordPrompt != null && 
              WordPromptStoryAction.ActiveWordPrompt.AllowDragCompletion) {
            WordPromptController.instance.HighlightIndex(-1);
        }

        bool dropTarget = false;
        int dropIndex = -1;
        // A drop over a slot guesses this letter at that index. A wrong letter counts as a failed
        // attempt. A prompt that forbids drag completion counts the drop as too early.
        if (!isCaught) {
            dropIndex = GetNemieDropIndex();
            if (dropIndex != -1) {
                // we've clicked down on a nemie box, so it counts

                StoryActionArea.StageWord activeWord = WordPromptStoryAction.ActiveWord;
                if (activeWord != null) {
                    // make sure we allow drag or slot completion to have multiple behaviours
                    // if not, send off bad letter placement
                    if (WordPromptStoryAction.ActiveWordPrompt.AllowDragCompletion) {
                        // we're asking this prompt to complete, roughly the same as tapping on the bubble
                        if (activeWord.GuessLetter(nemieCharacter[0], dropIndex)) {
                            WordPromptController.instance.SetLetterComplete(dropIndex);
                            dropTarget = true;
                        } else {
                            // we're way too early!
                            OnWrongLetterDrop(false);
                        }
                    }
                    else {
                        // drag prompt cannot be dragged on, so let's say it was too early
                        OnWrongLetterDrop(true);
                    }
                } else {
                    Debug.LogWarning("A word prompt story action is not currently active, so dragging nemies shouldn't be enabled!");
                }
            } 
        } else if (isCaught) {
            // if the word prompt is allowed to have these, tell it we did!
            StoryActionArea.StageWord activeWord = WordPromptStoryAction.ActiveWord;
            // A caught nemie completes its slot only if the prompt allows completion and the word
            // accepts the letter there.
            if(activeWord != null && WordPromptStoryAction.ActiveWordPrompt.AllowCompletion &&
                activeWord.GuessLetter(nemieCharacter[0], caughtSlotIndex)) {
                WordPromptController.instance.SetLetterComplete(caughtSlotIndex);
                dropTarget = true;
            }
        }

        // Success notifies every active NemieStoryCondition with this letter, plays the snap
        // effects and starts despawning. Update then shrinks and destroys the object.
        if (dropTarget) {
            NemieStoryCondition[] conds = StoryCondition.GetActiveConditions<NemieStoryCondition>();
            for (int i = 0; i < conds.Length; i++) {
                conds[i].Activate(nemieCharacter[0]);
            }
            if (soundController != null) {
                soundController.OnNemieSnapped();
            }
            if (particleController != null) {
                particleController.OnNemieSnapped();
            }

            this.despawning = true;
            this.spawning = false;
            this.spawnTimer = 0;
            this.unitWaterEvents.enabled = false;
        }
        else {
            this.unitWaterEvents.enabled = true;

            // launch in the air!
            isBouncing = true;
            dragTime = 0;
            resetStartScale = transform.localScale;
            if (childAnimator != null) {
                childAnimator.SetBool("IsTossed", true);
            }

            nemieOffset.SetState(NemieState.Tossed);

            // The wrong-spot sound plays only when the drop was over a slot.
            if (dropIndex != -1) {
                AudioClip clip = Utility.Random(wrongSpotSounds);
                GlobalCustomSound.Play2DClip(clip, Vector3.zero, 1, "global");
            }


            // Release velocity is the sum of (current position - stored sample) over the used
            // samples, divided by the full buffer length of 4. E.g. offsets of 0.1, 0.2, 0.3 and
            // 0.4 units give 0.25. It is then split into a unit direction and a magnitude.
            Vector3 velocity = Vector3.zero;
            Vector3 currPos = GetNemieDragPosition();
            for (int i = 0; i < lastPositions.Length && i < usedPositions; i++) {
                velocity += currPos - lastPositions[i];
            }

            velocity /= lastPositions.Length;
            float velocityMag = velocity.magnitude;
            if (velocityMag != 0) velocity /= velocityMag;

            // make it player power-based (how hard we drag)
            float forcePower = Mathf.Clamp01(velocityMag / bounceDragForMaxPower);
            float xComponent = Mathf.Clamp01(velocityMag / bounceDragForMaxSidePower);
            velocity *= xComponent;

            // A throw blends the drag direction with the direction away from the camera. Its speed
            // and its bounce duration both scale with forcePower.
            if (forcePower > minDragForce) {
                // engage bouncing mode
                SetPhysics(true);
                // push forward to the direction away from the player
                velocity += (transform.position - mainCamera.transform.position).normalized;
                velocity.Normalize();
                GetComponent<Rigidbody>().velocity = velocity * bounceLaunchVelocity * forcePower;
                this.usedBouncingTime = forcePower * bouncingTime;

                GetComponent<Rigidbody>().angularVelocity = UnityEngine.Random.insideUnitSphere * forcePower * 
                    settings.rotationForceModifier;
            } else {
                // slowly return home if we haven't thrown it...
                isBouncing = false;
                isResetting = true;
                isResettingScale = true;
                resetStartPosition = transform.position;
                resetStartRotation = transform.rotation;
                usedResetTime = resetTime;
                if (childAnimator != null) {
                    childAnimator.SetBool(TossedAnimParam, false);
                }

                if (moveOnGround) {
                    nemieOffset.SetState(NemieState.Walking);
                } else if (moveClimbing) {
                    nemieOffset.SetState(NemieState.Climbing);
                } else {
                    nemieOffset.SetState(NemieState.Flying);
                }
            }

            // Moved back to the start layer with shadows only on failure; a successful drop stays
            // on the overlay layer while it despawns.
            gameObject.layer = startLayer;
            for (int i = 0; i < childRenderers.Length; i++) {
                childRenderers[i].gameObject.layer = startLayer;
                childRenderers[i].shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On;
                childRenderers[i].receiveShadows = true;
            }
        }

        if (nemieTrail) {
            this.trailTimeSpeed = 1f;
        }
    }
    
    /// <summary>
    /// Counts a failed attempt on the active prompt, if any.
    /// </summary>
    private void OnWrongLetterDrop(bool tooEarly) {
        WordPromptStoryAction prompt = WordPromptStoryAction.ActiveWordPrompt;

        if (prompt != null) {
            // increment wrong action counter
            prompt.FailedAttempts++;
            StoryActionArea.StageWord activeWord = prompt.Word;
            if (!tooEarly) {
                int bestIndex;
                if (activeWord != null && activeWord.ContainsLetter(nemieCharacter[0], true, out bestIndex)) {
                    Vector3 fromPos = transform.position;
                    fromPos = mainCamera.WorldToViewportPoint(fromPos);
                    fromPos.z = 0;
                    Transform boxTransform = WordPromptController.instance.GetLetterTransform(bestIndex);
                    Vector3 toPos = guiCamera.WorldToViewportPoint(boxTransform.position);
                    toPos.z = 0;
                }
            }
        }
    }

    /// <summary>
    /// Path events change the speed cap, stop the nemie, pause it, or change its roll target. E.g.
    /// SetSpeedMod 0.5 with maxSpeed 5 caps at 2.5.
    /// </summary>
    private void OnPathEvent(NemiePath.Event ev) {
        switch (ev.eventType) {
            case NemiePath.EventTypes.SetSpeed: {
                this.usedMaxSpeed = ev.eventValue;
            }
            break;
        case NemiePath.EventTypes.SetDefaultSpeed: {
                this.usedMaxSpeed = settings.maxSpeed;
            }
            break;
        case NemiePath.EventTypes.SetSpeedMod: {
                this.usedMaxSpeed = settings.maxSpeed * ev.eventValue;
            }
            break;
        case NemiePath.EventTypes.ResetSpeed: {
                currentSpeed = 0;
            }
            break;
        case NemiePath.EventTypes.Wait: {
                waitTimer = ev.eventValue;
            }
            break;
        case NemiePath.EventTypes.RotateZ: {
                // The roll is kept in 0..360: 350 + 30 wraps to 20 and -30 wraps to 330.
                destZRotation += ev.eventValue;

                while (destZRotation < 0) {
                    destZRotation += 360;
                }
                while (destZRotation > 360) {
                    destZRotation -= 360;
                }
            }
            break;
        case NemiePath.EventTypes.SetZRotation: {
                destZRotation = ev.eventValue;
            }
            break;
        }

    }

    // returns the drop index, -1 if none
    private int GetNemieDropIndex() {
        // A caught nemie already has its slot, so no probing is done.
        if (isCaught) {
            return caughtSlotIndex;
        }

        if (WordPromptStoryAction.IsAnyActive) {
            if (WordPromptController.instance != null) {
                // The nemie's screen position is moved into GUI-camera world space, where the slot
                // colliders are checked.
                Vector3 tempPos = transform.position;
                // put tempPos in GUI coordinates
                tempPos = mainCamera.WorldToViewportPoint(tempPos);
                tempPos = guiCamera.ViewportToWorldPoint(tempPos);

                // 9 positions max
                Vector3[] checkPoints = new Vector3[9];
                int[] checkIndices = new int[9];
                float[] checkPointDists = new float[9];
                checkPoints[0] = tempPos;
                
                // The probes are the centre, an inner ring of four corners at half
                // guiCollisionSize, and an outer ring of four at the full size.
                checkPoints[1] = tempPos + new Vector3(-guiCollisionSize, -guiCollisionSize, 0) * 0.5f;
                checkPoints[2] = tempPos + new Vector3(+guiCollisionSize, -guiCollisionSize, 0) * 0.5f;
                checkPoints[3] = tempPos + new Vector3(-guiCollisionSize, +guiCollisionSize, 0) * 0.5f;
                checkPoints[4] = tempPos + new Vector3(+guiCollisionSize, +guiCollisionSize, 0) * 0.5f;

                checkPoints[5] = tempPos + new Vector3(-guiCollisionSize, -guiCollisionSize, 0);
                checkPoints[6] = tempPos + new Vector3(+guiCollisionSize, -guiCollisionSize, 0);
                checkPoints[7] = tempPos + new Vector3(-guiCollisionSize, +guiCollisionSize, 0);
                checkPoints[8] = tempPos + new Vector3(+guiCollisionSize, +guiCollisionSize, 0);

                int biggestIndex = 0;
                for (int i = 0; i < checkPoints.Length; i++) {
                    int ci;
                    if (WordPromptController.instance.CheckCollision(checkPoints[i], out ci, out checkPointDists[i])) {
                        checkIndices[i] = ci;
                        if (ci >= biggestIndex) {
                            biggestIndex = ci + 1;
                        }
                    } else {
                        checkIndices[i] = -1;
                    }
                }

                // Choice: a centre hit wins at once. Inner-ring hits get weight (i-1)/4*4 = 0, so
                // the first inner hit wins over any outer one. Outer hits count four times their
                // distance, and a weighted distance of 10000 or more is ignored.
                int minIndex = -1;
                float minDist = 10000;
                for (int i = 0; i < checkPoints.Length; i++) {
                    if (checkIndices[i] != -1) {
                        if (i == 0) {
                            // optimization shortcut
                            minIndex = checkIndices[i];
                            break;
                        }
                        else {
                            float ringOffset = ((i - 1) / 4) * 4f;
                            float curDist = checkPointDists[i] * ringOffset;
                            if (curDist < minDist) {
                                minIndex = checkIndices[i];
                                minDist = curDist;
                            }
                        }
                    }
                }

                return minIndex;
            }
        }
        return -1;
    }

    /// <summary>
    /// Moves the nemie onto the plane one unit in front of the camera, in camera space, so drag
    /// samples share one depth.
    /// </summary>
    private Vector3 GetNemieDragPosition() {
        Vector3 lastTransformPos = mainCamera.transform.InverseTransformPoint(transform.position);
        lastTransformPos.z = 1;
        return mainCamera.transform.TransformPoint(lastTransformPos);
    }
    #endregion

    #region FakeCaught
    /// <summary>
    /// Scripts a catch into a slot: it activates the object if needed and marks it caught. Abort
    /// behaviours, freeze physics, look up the slot, then start the drag now, or a frame later if
    /// the object was inactive. It does nothing if the nemie is already caught, despawning, touched
    /// or dragged.
    /// </summary>
    public void SimulateCaught(int slotIndex) {
        bool isEnabled = true;
        if(!gameObject.activeSelf) {
            isEnabled = false;
            gameObject.SetActive(true);
        }
        if (!isCaught && !despawning && !isTouched && !isDragged) {
            this.isCaught = true;
            this.spawning = false;
            this.spawnTimer = 0;
            this.caughtSlotIndex = slotIndex;
            AbortBehaviours();
            SetPhysics(false); // ignores all forces

            this.caughtDestination = null;
            if (WordPromptController.instance != null) {
                this.caughtDestination = WordPromptController.instance.GetLetterTransform(slotIndex);
            }

            if (isEnabled) {
                StartDragging();
            } else
                base.StartCoroutine(StartDraggingRoutine());
        }
    }
    #endregion

    #region Nemie Properties
    /// <summary>
    /// Plays or stops the particle system with its children; nothing happens if there is none.
    /// </summary>
    public void NemieParticles(bool play) {
        if (this.nemieParticles != null) {
            if (play) {
                nemieParticles.Play(true);
            }
            else {
                nemieParticles.Stop(true);
            }
        }
    }

    /// <summary>
    /// nemieTrailPlaying sets the direction of Update's trail growth. nemieTrailOverride stops
    /// Update from changing trail.time. nemieTrailTime is the full length to grow back to.
    /// </summary>
    private bool nemieTrailPlaying;
    private bool nemieTrailOverride;
    private float nemieTrailTime;
    /// <summary>
    /// Enables the trail and lets Update grow or shrink it, clearing any override.
    /// </summary>
    public void NemieTrail(bool play) {
        if (this.nemieTrail != null) {
            this.nemieTrail.enabled = true;
            this.nemieTrailPlaying = play;
            this.nemieTrailOverride = false;
        }
    }

    /// <summary>
    /// With play true, Update stops changing the trail so NemieTrailOverrideTime can set it
    /// directly. With play false, Update's shrinking resumes.
    /// </summary>
    public void NemieTrailOverride(bool play) {
        if (this.nemieTrail != null) {
            this.nemieTrail.enabled = true;
            this.nemieTrailPlaying = play;
            this.nemieTrailOverride = play;
        }
    }

    public void NemieTrailOverrideTime(float time) {
        if (this.nemieTrail != null) {
            // Set trail time is clamped to -1..1 seconds.
            this.nemieTrail.time = Mathf.Clamp(time, -1f, 1f);
        }
    }

    /// <summary>
    /// Can only shorten a bounce: dragTime 2, resetInSecs 1 and usedBouncingTime 5 give 3. A later
    /// end is ignored.
    /// </summary>
    public void NemieResetBouncing(float resetInSecs) {
        if (isBouncing) {
            float newTime = dragTime + resetInSecs;
            if (newTime < usedBouncingTime) {
                usedBouncingTime = newTime;
            }
        }
    }

    /// <summary>
    /// After Start it starts a timed bounce at once with the given velocities, and home is the
    /// first path node or the current pose. Before Start the arguments are stored and Start replays
    /// them.
    /// </summary>
    public void SetFalling(float fallTime, Vector3 velocity, Vector3 angularVelocity) {
        if (hasStarted) {
            this.isTouched = false;
            this.isDragged = false;
            this.isBouncing = true;
            dragTime = 0;
            this.usedBouncingTime = fallTime;
            if (childAnimator != null) {
                childAnimator.SetBool(TossedAnimParam, true);
            }

            nemieOffset.SetState(NemieState.Tossed);

            OverlayCamera.Enable();

            if (currentPath != null) {
                dragResetPosition = currentPath.path[0].position;
                dragResetScale = startScale;

                resetRotation = currentPath.path[0].rotation;
                startRotation = transform.rotation;
            }
            else {
                dragResetPosition = transform.position;
                dragResetScale = startScale;

                resetRotation = isRotating ? startRotation : this.transform.rotation;
                startRotation = this.transform.rotation;
            }
            isRotating = false;
            this.unitWaterEvents.enabled = true;
            resetStartScale = transform.localScale;

            SetPhysics(true);
            GetComponent<Rigidbody>().velocity = velocity;
            GetComponent<Rigidbody>().angularVelocity = angularVelocity;
        }
        else {
            // waits until the nemie has started to begin falling - fixes some weird bugs
            startFalling = true;
            this.fallingTime = fallTime;
            startVelocity = velocity;
            startAngularVelocity = angularVelocity;
        }
    }

    /// <summary>
    /// A null other nemie gives a null collider, so only the bounce sound runs.
    /// </summary>
    public void FakeCollision(Nemie otherNemie, Vector3 relativeVelocity) {
        Collider otherCollider = null;
        if (otherNemie != null) {
            otherCollider = otherNemie.GetComponent<Collider>();
        }

        OnCollision(otherCollider, relativeVelocity);
    }

    #region Nemie Ignore Collision
    public void IgnoreCollision(Nemie nemie) {
        // List add and remove: two IgnoreCollision calls for the same nemie need two CollideWith
        // calls before hits count again.
        ignoreCollisionWith.Add(nemie);
    }
    public void CollideWith(Nemie nemie) {
        ignoreCollisionWith.Remove(nemie);
    }
    #endregion
    #endregion

    #region Nemie Mini-Games
    /// <summary>
    /// Installs the behaviour, which from now on owns movement and makes IsBusy true. The home is
    /// stored unless bouncing, and the rotation to reset to is recorded.
    /// </summary>
    public void SetBehaviour(NemieBehaviour behaviour) {
        if (ActiveBehaviour != null) {
            Debug.LogWarning("Nemie already has a behaviour active, replacing with new one! [existing: " +
                ActiveBehaviour.GetType().Name + "  new: " + behaviour.GetType().Name + "]", this); 
        }

        ActiveBehaviour = behaviour;
        if (!isBouncing) {
            dragResetPosition = this.transform.position;
            dragResetScale = startScale;
        }

        resetRotation = isRotating ? startRotation : this.transform.rotation;
        startRotation = this.transform.rotation;
        isRotating = false;
        unitWaterEvents.enabled = true;
        resetStartScale = transform.localScale;
    }

    /// <summary>
    /// Clears the behaviour. Unless a collision is being handled, it turns physics off and starts a
    /// reset home with scale, restoring layers and shadows. During OnCollision, isColliding is
    /// true, so the bounce set up there is left in place.
    /// </summary>
    public void ResetBehaviour() {
        if (ActiveBehaviour != null) {
            // remove the behaviour
            ActiveBehaviour = null;

            // don't try to reset to the game if we're currently colliding with the object
            if (!isColliding) {
                SetPhysics(false);
                OverlayCamera.Enable();
                unitWaterEvents.enabled = true;
                isTouched = false;
                isDragged = false;
                isRotating = false;
                isBouncing = false;
                isResetting = true;
                isResettingScale = true;
                dragTime = 0;
                resetStartPosition = transform.position;
                resetStartRotation = this.transform.rotation;
                resetStartScale = transform.localScale;
                dragResetScale = this.startScale;
                if (childAnimator != null) {
                    childAnimator.SetBool(TossedAnimParam, false);
                }

                if (moveOnGround) {
                    nemieOffset.SetState(NemieState.Walking);
                }
                else if (moveClimbing) {
                    nemieOffset.SetState(NemieState.Climbing);
                }
                else {
                    nemieOffset.SetState(NemieState.Flying);
                }

                float resetDist = (dragResetPosition - this.transform.position).magnitude;
                usedResetTime = resetDist / resetDistPerSec;
                // Reset time is distance over resetDistPerSec, capped at three times resetTime.
                // Below 0.3 s the current rotation is kept instead of turning back.
                usedResetTime = Mathf.Clamp(usedResetTime, 0, resetTime * 3f);
                if (usedResetTime < 0.3f) {
                    resetRotation = this.transform.rotation;
                }

                gameObject.layer = startLayer;
                for (int i = 0; i < childRenderers.Length; i++) {
                    childRenderers[i].gameObject.layer = startLayer;
                    childRenderers[i].shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On;
                    childRenderers[i].receiveShadows = true;
                }
            }
        }
        else {
            Debug.LogWarning("Nemie behaviour failed to reset, as no behaviour is set!", this);
        }
    }

    // passive behaviours that don't kick the nemie out of his normal behaviour!
    List<NemieBehaviour> passiveBehaviours;
    /// <summary>
    /// Passive behaviours run next to normal movement. The list is created on demand, refuses
    /// duplicates and is dropped once empty.
    /// </summary>
    public void AddPassiveBehaviour(NemieBehaviour behaviour) {
        if (passiveBehaviours == null) {
            passiveBehaviours = new List<NemieBehaviour>();
        }

        if (!passiveBehaviours.Contains(behaviour)) {
            passiveBehaviours.Add(behaviour);
        }
    }

    public void RemovePassiveBehaviour(NemieBehaviour behaviour) {
        if (passiveBehaviours == null) {
            return;
        }
        passiveBehaviours.Remove(behaviour);
        if (passiveBehaviours.Count == 0) {
            passiveBehaviours = null;
        }
    }

    /// <summary>
    /// Aborts the active behaviour and every passive one. Passive ones are copied to an array
    /// first, because Abort may call RemovePassiveBehaviour, which changes the list and can set it
    /// to null. That is why it is checked again.
    /// </summary>
    public void AbortBehaviours() {
        if (ActiveBehaviour != null) {
            ActiveBehaviour.Abort();
            ActiveBehaviour = null;
        }
        if (passiveBehaviours != null) {
            NemieBehaviour[] behaviours = passiveBehaviours.ToArray();
            for (int i = 0; i < behaviours.Length; i++) {
                behaviours[i].Abort();
            }

            if (passiveBehaviours != null) {
                passiveBehaviours.Clear();
                passiveBehaviours = null;
            }
        }
    }
    #endregion

    #region Nemie Interact
    /// <summary>
    /// Taps do nothing until the nemie is ready and idle. A special interaction that returns true
    /// replaces the default spin toward the camera; a spin already running is not restarted.
    /// </summary>
    public void DoInteract(bool withNFC) {
        if (!IsReady || IsBusy) {
            return;
        }

        if (soundController != null) {
            soundController.OnTapped();
        }

        if (specialInteraction != null && specialInteraction.OnInteraction()) {
            // okay
        }
        else {

            // play animations on nemie
            if (!isRotating) {
                isRotating = true;
                startRotation = transform.rotation;
                rotatingTimer = 0;
            }
        }
    }



    #endregion

    #region Nemie Defines
    /// <summary>
    /// String tags on the nemie. With unique false, duplicates are kept and each must be consumed
    /// separately.
    /// </summary>
    public void AddDefine(string define, bool unique) {
        if (nemieDefines == null) {
            nemieDefines = new List<string>();
        }
        if (!unique || !nemieDefines.Contains(define)) {
            nemieDefines.Add(define);
        }
    }

    /// <summary>
    /// A positive time also adds a RemoveNemieDefine component with that timer. A unique define
    /// already present instead raises the first matching component's timer to the longer time. Zero
    /// or less adds the tag without a timer.
    /// </summary>
    public void AddDefine(string define, bool unique, float time) {
        if (time > 0) {
            if (nemieDefines == null) {
                nemieDefines = new List<string>();
            }

            if (!unique || !nemieDefines.Contains(define)) {
                nemieDefines.Add(define);
                RemoveNemieDefine obj = this.gameObject.AddComponent<RemoveNemieDefine>();
                obj.timeLeft = time;
                obj.define = define;
            } else {
                RemoveNemieDefine[] tempDefines = this.gameObject.GetComponents<RemoveNemieDefine>();
                for (int i = 0; i < tempDefines.Length; i++) {
                    if(tempDefines[i].define == define) {
                        if(tempDefines[i].timeLeft < time) {
                            tempDefines[i].timeLeft = time;
                        }
                        break;
                    }
                }
            }
        } else {
            AddDefine(define, unique);
        }
    }

    public bool HasDefine(string define) {
        if (nemieDefines == null) {
            return false;
        }
        return nemieDefines.Contains(define);
    }

    /// <summary>
    /// Removes one occurrence of the tag and destroys the first matching timer component. Returns
    /// whether the tag was present.
    /// </summary>
    public bool ConsumeDefine(string define) {
        if (nemieDefines == null) {
            return false;
        }
        bool rem = nemieDefines.Remove(define);
        if (rem) {
            // if we're going to consume a define with a timer, it will get chopped out
            RemoveNemieDefine[] defines = this.gameObject.GetComponents<RemoveNemieDefine>();
            for(int i = 0; i < defines.Length; i++) {
                if(defines[i].define == define) {
                    Destroy(defines[i]);
                    break;
                }
            }
        }
        return rem;
    }
    #endregion

    #region Touch Callbacks
    /// <summary>
    /// A touch starts only when the nemie is idle, ready, has no behaviour and is not forced busy.
    /// A bouncing nemie is frozen in place. Ending a touch becomes a tap or a cut-short hold, and
    /// ending a drag resolves the drop.
    /// </summary>
    void OnTouch(TouchEvent ev) {
        if (ev.beginTouch) {
            if (!isResetting && !spawning && !despawning && this.ActiveBehaviour == null && this.IsReady && !forceBusy) {
                this.isTouched = true;
                this.dragTime = 0;
                this.lastMousePosition = Input.mousePosition;
                if (isBouncing) {
                    SetPhysics(false); // ignore gravity, etc; we are being held in place
                }
            }
        }
        else if (ev.endTouch || ev.tap) {
            if (isTouched) {
                OnEndTouch(ev.tap);
            }
            else if (isDragged) {
                OnEndDrag();
            }
        }
    }
    #endregion

    #region Static Methods
    /// <summary>
    /// Every nemie between Awake and OnDestroy, active or not.
    /// </summary>
    static List<Nemie> s_nemies = new List<Nemie>();

    public static Nemie GetNemie(char nemieCharacter, bool getEnabledFirst = true,
        List<Nemie> skipList = null)
    {
        // Upper-cased to match GetFirstBestNemie's comparison. Active nemies are tried first, then
        // inactive ones if none matched.
        nemieCharacter = char.ToUpper(nemieCharacter);

        if (getEnabledFirst) {
            Nemie firstNemie = GetFirstBestNemie(nemieCharacter, true, skipList);
            if (firstNemie != null) {
                return firstNemie;
            }
        }

        Nemie nemie = GetFirstBestNemie(nemieCharacter, false, skipList);
        return nemie;
    }

    public static bool HasAllNemies(StoryActionArea.StageWord word, out int notIndex) {
        return HasAllNemies(word.UnfinishedLetters, 0, out notIndex);
    }

    /// <summary>
    /// Each found nemie is added to the skip list, so repeated letters need different nemies: "AA"
    /// needs two A nemies. notIndex is the first letter with none left, or -1.
    /// </summary>
    public static bool HasAllNemies(List<char> letters, int startIndex, out int notIndex) {
        List<Nemie> skipList = new List<Nemie>();
        for (int i = startIndex; i < letters.Count; i++) {
            Nemie nemie = GetNemie(letters[i], true, skipList);
            if (nemie != null) {
                skipList.Add(nemie);
            }
            else {
                notIndex = i;
                return false;
            }
        }

        notIndex = -1;
        return true;
    }

    /// <summary>
    /// Completed letters are skipped. The search starts at the word's progress.
    /// </summary>
    public static Nemie[] GetAllNemies(StoryActionArea.StageWord word) {
        bool[] completed = new bool[word.Letters.Length];
        for (int i = 0; i < completed.Length; i++) {
            completed[i] = word.IsLetterCompleted(i);
        }
        return GetAllNemies(word.Letters, completed, word.Progress);
    }

    /// <summary>
    /// Returns one entry per letter from startIndex on, with null for skipped or unmatched letters.
    /// Entry k matches letter startIndex + k. Found nemies are reserved so they are not reused.
    /// </summary>
    public static Nemie[] GetAllNemies(char[] letters, bool[] skipLetters, int startIndex) {
        List<Nemie> returnVal = new List<Nemie>();
        for (int i = startIndex; i < letters.Length; i++) {
            if (skipLetters == null || !skipLetters[i]) {
                Nemie nemie = GetNemie(letters[i], true, returnVal);
                if (nemie != null) {
                    returnVal.Add(nemie);
                }
                else {
                    returnVal.Add(null);
                }
            }
            else {
                returnVal.Add(null);
            }
        }

        return returnVal.ToArray();
    }

    public static Nemie[] GetNemies(bool includeBusy = false, bool includeDisabled = false, 
        Nemie skipNemie = null) 
    {
        return GetNemies(null, includeBusy, includeDisabled, skipNemie);
    }

    public static Nemie[] GetNemies(string letterFilter, bool includeBusy = false, bool includeDisabled = false, 
        Nemie skipNemie = null) 
    {
        // An empty filter means no filter. A nemie matches when its one-character string is
        // contained in the filter, with case sensitive.
        if (letterFilter != null && letterFilter.Length == 0) {
            letterFilter = null;
        }
        List<Nemie> nemies = new List<Nemie>();
        for (int i = 0; i < s_nemies.Count; i++) {
            if (includeDisabled || s_nemies[i].gameObject.activeSelf) {
                if (s_nemies[i].nemieCharacter.Length > 0 && !s_nemies[i].despawning) {
                    if(letterFilter == null || letterFilter.Contains(s_nemies[i].nemieCharacter)) {
                        if (includeBusy || !s_nemies[i].IsBusy) {
                            if (s_nemies[i] != skipNemie) {
                                nemies.Add(s_nemies[i]);
                            }
                        }
                    }
                }
            }
        }
        return nemies.ToArray();
    }

    // if stage index is below time will be out of bounds because it uses other values as default
    private static Nemie GetFirstBestNemie(char nemieCharacter, bool onlyEnabled, List<Nemie> skipList) {
        // A single pass keeps a candidate only if it has lived longer than the current best and
        // has a stage index no higher. E.g. A (alive 5, stage 2) then B (alive 8, stage 1) gives
        // B. The result depends on list order, and a nemie with aliveTime 0 is never chosen.
        float currentAliveTime = 0;
        int stageIndex = int.MaxValue;

        Nemie currBestNemie = null;
        for(int i = 0; i < s_nemies.Count; i++) {
            if (onlyEnabled == false || s_nemies[i].gameObject.activeSelf) { // if false or is enabled, the first item in this expression would be true
                if (!s_nemies[i].despawning) {
                    if (s_nemies[i].nemieCharacter.Length > 0 &&
                        char.ToUpper(s_nemies[i].nemieCharacter[0]) == nemieCharacter)
                    {
                        if(s_nemies[i].aliveTime > currentAliveTime && s_nemies[i].stageIndex <= stageIndex) {
                            if (skipList != null && skipList.Contains(s_nemies[i])) {
                                continue;
                            }
                            currentAliveTime = s_nemies[i].aliveTime;
                            stageIndex = s_nemies[i].StageIndex;
                            currBestNemie = s_nemies[i];
                        }
                    }
                }
            }
        }

        return currBestNemie;
    }

    /// <summary>
    /// Looks through the current stage's actions, in order, for the variable gating the spawn of
    /// this letter. Returns null when the current area is not a StoryActionArea or nothing matches.
    /// </summary>
    public static StoryVariable GetNemieSpawnVariable(char nemieCharacter) {
        StoryActionArea actionArea = Map.CurrentArea as StoryActionArea;
        if (actionArea != null) {
            StoryActionArea.StoryStage stage = actionArea.CurrentStage;
            for (int i = 0; i < stage.stageActions.Count; i++) {
                StoryVariable des = Nemie.AnalyzeAction(stage.stageActions[i], nemieCharacter);
                if (des != null) {
                    return des;
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Searches nested groups depth-first, passing the group as parent. A spawn action whose first
    /// character equals the letter (case-sensitive) gives the variable of its first wait condition
    /// when that is a VariableStoryCondition. Its own conditions are used when it has any;
    /// otherwise the parent group's first condition is checked.
    /// </summary>
    public static StoryVariable AnalyzeAction(StoryAction action, char nemieCharacter, StoryGroupAction parent = null) {
        if (action == null) {
            return null;
        }

        StoryGroupAction groupAction = action as StoryGroupAction;
        if (groupAction != null) {
            for (int i = 0; i < groupAction.groupStage.stageActions.Count; i++) {
                StoryVariable des = Nemie.AnalyzeAction(
                    groupAction.groupStage.stageActions[i], nemieCharacter, groupAction);
                if (des != null) {
                    return des;
                }
            }
        }

        SpawnNemieStoryAction spawn = action as SpawnNemieStoryAction;
        if (spawn != null) {
            if (spawn.nemieCharacter[0] == nemieCharacter) {
                if(action.waitForConditions.Length > 0) {
                    VariableStoryCondition variableCondition = action.waitForConditions[0] as 
                        VariableStoryCondition;
                    if(variableCondition != null) {
                        IntStoryVariable desVar = variableCondition.condition.variable;
                        return desVar;
                    }
                }
                else if(parent != null && parent.waitForConditions.Length > 0) {
                    VariableStoryCondition variableCondition = parent.waitForConditions[0] as
                        VariableStoryCondition;
                    if(variableCondition != null) {
                        IntStoryVariable desVar = variableCondition.condition.variable;
                        return desVar;
                    }
                }
            }
        }

        return null;
    }
    #endregion
}
