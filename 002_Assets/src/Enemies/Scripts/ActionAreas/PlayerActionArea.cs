using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Storytime;

/// <summary>
/// An action area that the player can enter and play through course of the game.
/// Only one such area is active at a time while the player is in the level.
/// </summary>
public abstract class PlayerActionArea : MonoBehaviour
{
	/// <summary>
	/// Ties a set of scene interactables to one NFC disk type. AddNfcListener copies nfcDisk onto
	/// each of them before registering it.
	/// </summary>
	[System.Serializable]
	public class NFCInteractables
	{
		public InteractibleObject[] interactables;
		public Toys.ToyType nfcDisk;		
	}

	[System.Serializable]
	public class NFCNemieSpawn
	{
		/// <summary>
		/// Pairs special interactions with the NFC disk type that triggers them.
		/// </summary>
		public NemieSpecialInteraction[] nemie;
		public Toys.ToyType nfcDisk;
	}

    private const string AmbienceSoundGroup = "ambience";
    private const string MusicSoundGroup = "music";

    public const string AnalyticEnterArea = "enter-";
    public const string AnalyticTeleportArea = "teleport-";

    public bool IsExiting { get; private set; }

	[Tooltip("The camera settings if overridden.")]
    public FarmCamera.CameraConfiguration cameraSettings = new FarmCamera.CameraConfiguration();

    [Tooltip("The area ID.")]
    public ActionAreaID areaID;

    [Tooltip("If this area is safe to teleport to without resetting any area when leaving.")]
    public bool safeTeleporting = false;

	[Tooltip("The next area that comes after this one.")]
	public PlayerActionArea NextArea;

	[Tooltip("The previous area that comes before this one.")]
	public PlayerActionArea PreviousArea;

	[Tooltip("If camera settings are to be overridden.")]
	public bool overrideCameraSettings = false;

    [Tooltip("If active music is set for this area.")]
    public bool useActiveMusic = false;

    [Tooltip("If player interaction is allowed in this area.")]
    public bool allowPlayerInteraction = true;

    [Tooltip("If player click events is allowed in this area.")]
    public bool defaultInteraction = true;

    [Tooltip("The list of interactables that can be triggered with NFC scans.")]       
    public List<NFCInteractables> nfcInteractables = new List<NFCInteractables>();

    [Tooltip("The required scene groups when teleporting to this area.")]
    public List<string> requiredSceneGroups = new List<string>();

    [Tooltip("The active ambience sounds for this area.")]
    public List<SoundGroup> activeAmbience = new List<SoundGroup>();

    [Tooltip("The active music sounds for this area.")]
    public List<SoundGroup> activeMusic = new List<SoundGroup>();

    [Tooltip("True if this area should allow touch input.")]
    [SerializeField]
	private bool alwaysAllowTouch;
	
	/// <summary>
	/// Set by subclasses while they are in the middle of something that must not be interrupted.
	/// IsBusy also reports true while IsExiting is set.
	/// </summary>
	protected bool isBusy;
	/// <summary>
	/// Set by a subclass from inside OnExitArea to abort a forward move or a repeat. The routine
	/// that reads it clears it again.
	/// </summary>
	private bool cancelLeaveArea;
	private bool waitingForSceneLoading;

	/// <summary>
	/// Gets a value indicating whether this <see cref="PlayerActionArea"/> is busy and cannot be stopped at the moment.
	/// </summary>
	public virtual bool IsBusy 
    { 
        get
            {
                // Exit transitions count as busy, so JokerDiskScanned does nothing while an area
                // is being left.
                return isBusy || IsExiting;
            }
    }

	/// <summary>
	/// Gets a value indicating whether this <see cref="PlayerActionArea"/> is a major area (Court, Weaponry, etc)
	/// </summary>
	public virtual bool IsMajor
	{
		get { return false; }
	}

    /// <summary>
    /// If this area always opens up touch input, either by itself, or through any touch overrides.
    /// </summary>
    public bool AlwaysAllowTouch 
    { 
        get
            {               
                // The serialized flag is OR-ed with the global touch override, so either one is
                // enough to allow touch.
                return alwaysAllowTouch || AllowTouchOverride.ShouldOverrideTouch();                
            }
    }

	/// <summary>
	/// Called when we exited an area manually, so that areas can setup itself at the end of OnExitArea
	/// </summary>
	protected virtual void AfterExitArea() { }

	/// <summary>
	/// The base ignores reset and only runs the exit routine as a coroutine. It does not wait for
	/// it to finish.
	/// </summary>
	protected virtual void OnForceLeaveArea(bool toNext, bool reset)
	{
		StartCoroutine(OnExitArea(toNext));
	}

    /// <summary>
    /// Called before player enters an area.
    /// </summary>
    public virtual void PrepareArea() { }

    /// <summary>
    /// Called when the area is unloaded.
    /// </summary>
    public virtual void UnloadArea() { }

    /// <summary>
    /// Loads the required scenes for this area.
    /// </summary>
    public virtual IEnumerator LoadRequiredScenes() 
    {
        // With no required groups this returns at once, and the area's own scene group is not
        // added either.
        if (requiredSceneGroups.Count > 0)
        {
            RuntimeSceneManager runtimeSceneMgr = FindObjectOfType<RuntimeSceneManager>();
            if (runtimeSceneMgr != null)
            {
                // Always include area's scene group to prevent issue when trying to resume from quit
                var areaInfo = AreaManager.GetAreaInfo(name);
                // The area's own group is appended to the serialized list itself, so the change
                // persists on this instance. The Contains check keeps repeated calls from adding
                // it twice. "root" is never added.
                if (areaInfo != null && !string.IsNullOrEmpty(areaInfo.sceneGroup)
                    && !string.Equals(areaInfo.sceneGroup, "root")
                    && !requiredSceneGroups.Contains(areaInfo.sceneGroup))
                {
                    requiredSceneGroups.Add(areaInfo.sceneGroup);
                }

                waitingForSceneLoading = false;                
                runtimeSceneMgr.UpdateAndLoadGroups(delegate() { waitingForSceneLoading = false; }, requiredSceneGroups);
                while (waitingForSceneLoading)
                {
                    yield return null;
                }

                // Remembers which groups have already been found, so each pass only re-checks the
                // ones still missing.
                bool[] doneLoading = new bool[requiredSceneGroups.Count];
                for (int i = 0; i < doneLoading.Length; i++) { doneLoading[i] = false; }

                while (true)
                {
                    bool allLoaded = true;
                    for (int i = 0; i < requiredSceneGroups.Count; i++)
                    {
                        if (doneLoading[i])
                        {
                            continue;
                        }

                        // Stops at the first group that is still missing and polls again next
                        // frame. The method returns only once every group in requiredSceneGroups
                        // can be found.
                        if (SceneGroup.FindGroup(requiredSceneGroups[i]) != null)
                        {
                            doneLoading[i] = true;
                        }
                        else
                        {
                            allLoaded = false;
                            break;
                        }
                    }

                    if (allLoaded)
                    {
                        break;
                    }

                    yield return null;
                }
            }
        }
    }

    /// <summary>
    /// Gets the beginning or ending position if needed.
    /// </summary>
    /// <param name="start">True to get the position of the starting position, false to get the position of the ending position.</param>
    /// <param name="position">Out. position</param>
    /// <param name="rotation">Out. rotation</param>
    /// <returns>True if set in the out variable position/rotation, false if not possible to determine (no path or no track)</returns>
    public virtual bool GetEndPosition(bool start, out Vector3 position, out Quaternion rotation)
    {
        position = Vector3.zero;
        rotation = Quaternion.identity;
        return false;
    }

    /// <summary>
    /// Enter the area. Called internally when the player enters it, or when a teleporter moves the player here.
    /// </summary>
    public virtual void EnterArea(bool teleported)
    {
        // This only warns. Map.CurrentArea is still overwritten and entry goes ahead.
        if (Map.CurrentArea != null)
        {
            Debug.LogWarning("PlayerActionArea.EnterArea should only be used when the player is not in an area already!");
        }

        Debug.Log("Entering action area: " + gameObject.name);
        Map.CurrentArea = this;        
        IsExiting = false;
		TouchHelper.ReEvaluateAllowTouch();
		WarnAboutTouch();

		if (overrideCameraSettings)
		{
			FarmCamera farmCamera = GlobalFarmManagers.instance.farmCamera;
			if (farmCamera != null)
				farmCamera.OverrideSettings(cameraSettings);
		}
		else
		{
			FarmCamera farmCamera = GlobalFarmManagers.instance.farmCamera;
			if (farmCamera != null)
				farmCamera.OverrideSettings(null); // reset anything from previous areas.
		}

        // Setup NFC listener
        AddNfcListener();

		// Always treated as coming from the previous area with no fast-forward, whether or not the
		// player teleported.
		OnEnterArea(true, false);

        // Background sounds
        SetupActiveSounds();

        // Prepare prerequisites of the next area (Optional and depends on implementation)
		if (NextArea != null)
        {
			// Only the area directly after this one is prepared.
			NextArea.PrepareArea();
        }
    }    

    /// <summary>
    /// Leave the area. Called internally when the player wants to go to the next/previous area, or when a teleporter moves the player to another area.
    /// </summary>
    /// <param name="toNext">if set to <c>true</c> means going to the next area; otherwise going to the previous.</param>
    /// <param name="reset">if set to <c>true</c> resets this area when leaving. Use false when teleporting or when triforcing to a different area, and intend to return back again.</param>
    public void LeaveArea(bool toNext = true, bool reset = true)
    {
        // Both guards return without doing anything, so calling this on a non-current area leaves
        // all state untouched.
        if (Map.CurrentArea == null)
        {
            Debug.LogWarning("PlayerActionArea.LeaveArea can only be used once the player is in an area.");
            return;
        }

        if (Map.CurrentArea != this)
        {
            Debug.LogWarning("PlayerActionArea.LeaveArea can only be used on the current area.");
            return;
        }

        // Figure out if leaving when done or if leaving due to teleporting
        bool areaDone = false;
        // Only StoryActionArea tracks completion. For any other area type areaDone stays false.
        if (this is StoryActionArea)
        {
            areaDone = (this as StoryActionArea).AreaDone;
        }

        Debug.Log("Leaving action area: " + gameObject.name);
        Map.CurrentArea = null;

        // Keep track of the last area exited for a choice of teleport/useMorty to reenter the area
        Map.lastArea = (areaDone && NextArea != null) ? NextArea : this;
        Map.lastAreaKey = Map.lastArea.areaID.key;
        Map.lastAreaLeave = Map.LeaveType.Teleport;
        Map.lastAreaDone = areaDone;

        IsExiting = false;

        // The exit routine runs as a coroutine and may still be running when AfterExitArea and the
        // cleanup below execute.
        OnForceLeaveArea(toNext, reset);
        AfterExitArea();

        // Disable quick reset - if it's available (like when PowerUp is done)
        AreaControlsGUIController.instance.resetButtonAvailable = false;

		FarmCamera farmCamera = GlobalFarmManagers.instance.farmCamera;
		if (farmCamera != null)
			farmCamera.OverrideSettings(null);

        RemoveNfcListener();
    }

    /// <summary>
    /// Enters the next area.
    /// </summary>
    /// <param name="fastForward">If the area is restoring from the game, was pressed while busy with a scene, this functions as to immediately end certain things, like dialog and correct answers, and just proceed to advance the story clock.</param>
    public virtual void EnterNextArea(bool fastForward = false)
    {
        // IsExiting blocks a second move while one is already running. This lets callers such as
        // per-frame Update loops call this repeatedly.
        if (NextArea != null && !IsExiting)
        {
            bool nextAreaUnlocked = true;
            bool paygateFound = false;
            // True when this area is itself a paygate. Such an area always lets the player move
            // on, whatever the lock state.
            bool paypalFound = this as PaygateActionArea != null;

            var actionAreaDB = GlobalFarmManagers.instance.actionAreaDB;
            if (actionAreaDB != null)
            {
                PlayerActionArea nextValidArea = null;

                // Search for the next non-transition area that has an area ID 
                for (PlayerActionArea loop = NextArea; nextValidArea == null && loop != null; loop = loop.NextArea)
                {
                    StoryActionArea nextNonTransitionArea = loop as StoryActionArea;
                    PaygateActionArea paygateArea = loop as PaygateActionArea;
                    if (nextNonTransitionArea != null && !nextNonTransitionArea.areaID.Empty)
                    {
                        nextValidArea = loop;                       
                        break;
                   }
                    else if (paygateArea != null)
                    {
                        nextValidArea = loop;
                        paygateFound = true;
                        break;
                    }
                }

                // Check if area is unlocked (unless following is true)
                //	1. If between valid areas there's a paygate, always let player through.
                if (paygateFound) 
                {
                    nextAreaUnlocked = true;
                }
                else if (nextValidArea != null && nextValidArea.areaID != null && !nextValidArea.areaID.Empty)
                {
                    // Only the first valid area's lock state matters. Without an actionAreaDB, or
                    // with no valid area ahead, nextAreaUnlocked stays true.
                    nextAreaUnlocked = actionAreaDB.IsAreaUnlocked(nextValidArea.areaID.ID);
                }
            }

            // If this returns without starting the routine, a caller polling every frame will try
            // again and log this error each time.
            if (nextAreaUnlocked || paygateFound || paypalFound)
            {
                StartCoroutine(EnterNextAreaRoutine(fastForward));
            }
            else
            {
                Debug.LogError("Next area is locked");
            }
        }
    }

    /// <summary>
    /// Open joker disk is scanned, by default, it catches a mouse if available.
    /// </summary>
	public virtual bool JokerDiskScanned()
	{
		// By default it catches a mouse
        bool success = false;
        // Priority order is: auto-continue first, then a random ready action-button condition,
        // then the word prompt, then a random dialog choice.
        if (!IsBusy)
        {
            // Check if we can auto-continue first.
            AreaControlsGUIController areaControlGUICtrl = AreaControlsGUIController.instance;
            if (areaControlGUICtrl != null)
            {
                // Continuing the story takes precedence over everything else, and reports success
                // without checking any other state.
                if (areaControlGUICtrl.rightArrowAvailable || areaControlGUICtrl.extraContinueCount > 0)
                {
                    areaControlGUICtrl.rightArrow.SimulateClick();
                    return true;
                }
            }

            bool hasWordPrompt = WordPromptStoryAction.IsAnyActive;
            StorytimeGUIController guiController = StorytimeGUIController.instance;
            ChoicesHudGUIController choicesController = guiController != null ? guiController.ChoicesHud : null;
            bool hasOpenDialog = choicesController != null ? choicesController.choicesWindow.isOpen : false;
            // If a word prompt and a dialog are both open, only the word prompt is handled.
            if (!hasWordPrompt && !hasOpenDialog)
            {
                // Gets a random ready, actionbutton condition to trigger
                var conditions = StoryCondition.GetActiveAndReadyConditions<ActionButtonStoryCondition>();
                if (conditions.Length > 0)
                {
                    var condition = Utility.Random(conditions);
                    if (condition != null)
                    {
                        condition.Trigger();
                        success = true;
                    }
                }                    
            }
            else if (hasWordPrompt)
            {
                // Catch the mouse or a letter based on the location of the joker disk? Default to mouse for now
                if (WordPromptStoryAction.ActiveWordPrompt != null)
                {
                    WordPromptStoryAction.ActiveWordPrompt.AutoCatchOne = true;
                    success = true;
                }                    
            }
            else if (hasOpenDialog)
            {
                // Pick a random option
                List<Button> activeButtons = new List<Button>();

                for (int i = 0; i < choicesController.buttons.Length; ++i)
                {
                    if (choicesController.buttons[i].gameObject.activeSelf)
                    {
                        activeButtons.Add(choicesController.buttons[i]);
                    }
                }

                if (activeButtons.Count == 1)
                {
                    activeButtons[0].SimulateClick();
                    success = true;
                }
                else if (activeButtons.Count > 1)
                {
                    // The int overload excludes the maximum. With 3 active buttons the index is 0,
                    // 1 or 2.
                    int buttonIndex = UnityEngine.Random.Range(0, activeButtons.Count);
                    activeButtons[buttonIndex].SimulateClick();
                    success = true;
                }
            }
        }

        return success;
	}

    /// <summary>
    /// Enters the previous area.
    /// </summary>
    /// <param name="fastForward">If the area is restoring from the game, was pressed while busy with a scene, this functions as to immediately end certain things, like dialog and correct answers, and just proceed to advance the story clock.</param>
    public void EnterPreviousArea(bool fastForward = false)
    {
        Debug.LogError("EnterPreviousArea is deprecated!!!!");
        // The log line reports only. The move still runs when PreviousArea is set.
        if (PreviousArea != null && !IsExiting)
        {
            StartCoroutine(EnterPreviousAreaRoutine(fastForward));
        }
    }

	/// <summary>
	/// Repeat the area, by default this just restarts the area - no exit/enter is involved
	/// </summary>
    public void RepeatArea()
    {
        // Re-runs exit and enter on this same area. Map.CurrentArea, sounds and NFC listeners are
        // left as they are.
        if (!IsExiting)
        {
            StartCoroutine(RepeatAreaRoutine());
        }        
    }    

    /// <summary>
    /// Called when player is leaving the area.
    /// </summary>
	protected void ProcessExitArea()
	{
		// Drives the exit routine synchronously within this frame. Anything it yields (waits,
		// nested routines) is stepped past rather than awaited.
		var onExitArea = OnExitArea(true);
		// Caps the loop at 10001 steps, so a routine that never ends cannot hang the frame.
		for (int i = 10000; onExitArea.MoveNext() && i >= 0; i--)
		{
			// empty loop, in case OnExitArea() have multiple yields to left the area over time, do all here.
		}
	}

	/// <summary>
	/// Cancels the leaving of the current area.
	/// </summary>
	protected void CancelLeaveArea()
	{
		cancelLeaveArea = true;
	}

	/// <summary>
	/// When in editor this verifies keys on the action area
	/// </summary>
	public void VerifyKeys()
	{
		if (areaID.Empty)
			Debug.LogWarning("PlayerActionArea is missing area ID.", this);
	}

	/// <summary>
	/// Gets the first active action area instance in the scene that contains the given key.
	/// This is useful for resuming the game at certain areas.
	/// </summary>
	/// <returns>The action area if found with active state set to true, or null if not.</returns>
	/// <param name="id">The ID to search for.</param>
	public static PlayerActionArea FindActionArea(string id)
	{
        // The first match in the returned array wins, so duplicate IDs give whichever instance
        // comes first. Returns null when none match.
        PlayerActionArea[] actionAreas = FindObjectsOfType<PlayerActionArea>();
        for (int i = 0; i < actionAreas.Length; i++)
        {
            if (actionAreas[i].areaID.ID == id)
            {
                return actionAreas[i]; // return even if inactive for now. It can still be used for positioning the player.            
            }
        }

        return null;        
	}

	/// <summary>
	/// Adds a listener for the Action Button NFC.
	/// </summary>
	protected void AddNfcListener()
	{
		// Setup NFC listener
		var manager = GlobalFarmManagers.instance;
		var nfc = manager.actionButtonNFC;
		if (nfc != null)
        {
            foreach (var nfcInteractable in nfcInteractables)
            {
                foreach (var interactible in nfcInteractable.interactables)
                {
                    // The disk type is written onto the interactable before registering. An
                    // interactable listed under two entries keeps the last entry's disk.
                    interactible.inputToyType = nfcInteractable.nfcDisk;
                    nfc.AddListener(interactible.gameObject, false);
                }
            }
        }
	}

	/// <summary>
	/// Removes all the nfc listeners.
	/// </summary>
	protected void RemoveNfcListener()
	{
		// Cleanup Nfc listener
		var manager = GlobalFarmManagers.instance;
		var nfc = manager.actionButtonNFC;
		if (nfc != null)
        {
            foreach (var nfcInteractable in nfcInteractables)
            {
                foreach (var interactible in nfcInteractable.interactables)
                {
                    // Mirrors AddNfcListener over the same lists, so the lists must not change
                    // between entering and leaving the area.
                    nfc.RemoveListener(interactible.gameObject);
                }
            }
		}
	}

    private void SetupActiveSounds()
    {
        BackgroundSounds.SetActiveAudios(AmbienceSoundGroup, activeAmbience);
        // Ambience is always replaced, even with an empty list. Music is changed only when
        // useActiveMusic is set; otherwise the previous area's music keeps playing.
        if (useActiveMusic)
        {
            BackgroundSounds.SetActiveAudios(MusicSoundGroup, activeMusic);
        }
    }

    private void WarnAboutTouch()
    {
        DeviceInputWarning deviceInputWarning = StorytimeGUIController.instance.DeviceInputWarning;
        if (deviceInputWarning != null)
        {
            // Update the device input warning, so it shows/hides based on the new area's touch permission settings
            deviceInputWarning.UpdateDeviceState();
        }
    }

	private IEnumerator EnterNextAreaRoutine(bool fastForward)
	{
        // Kept true for the whole exit so other move or repeat requests are rejected until
        // OnExitArea finishes.
        IsExiting = true;

		// Finish up anything we're doing before moving on
		yield return StartCoroutine( OnExitArea(true) );

        IsExiting = false;

		// A subclass can veto the move during OnExitArea (a paygate does so when the product is
		// not owned). The player then stays in this area.
		if (cancelLeaveArea)
		{
			cancelLeaveArea = false;
			yield break;
		}
       
        Debug.Log("Entering action area: " + NextArea.gameObject.name);

        // Disable quick reset - if it's available (like when PowerUp is done)
        AreaControlsGUIController.instance.resetButtonAvailable = false;

        // The camera is configured for the next area before its OnEnterArea runs.
        if (NextArea.overrideCameraSettings)
        {
            FarmCamera farmCamera = GlobalFarmManagers.instance.farmCamera;
            if (farmCamera != null)
                farmCamera.OverrideSettings(NextArea.cameraSettings);
        }
        else
        {
            FarmCamera farmCamera = GlobalFarmManagers.instance.farmCamera;
            if (farmCamera != null)
                farmCamera.OverrideSettings(null); // reset anything from previous areas.
        }

        // Keep track of the last area exited for a choice of teleport/useMorty to reenter the area
        Map.lastArea = this;
        Map.lastAreaKey = areaID.key;
        Map.lastAreaLeave = Map.LeaveType.MoveNext;
        if (this is StoryActionArea)
        {
            Map.lastAreaDone = (this as StoryActionArea).AreaDone;
        }
        else
        {
            Map.lastAreaDone = false;
        }

        // Do the enter (do before unload since some unloaded components might still be used for Enter - e.g. Earl)
        Map.CurrentArea = NextArea;        
        NextArea.OnEnterArea(true, fastForward);        

        // Background sounds
        NextArea.SetupActiveSounds();        

        // Prepare prerequisites of the next area (Optional and depends on implementation)
        if (NextArea.NextArea != null)
        {
            NextArea.NextArea.PrepareArea();
        }

        // Unload last area
        if (PreviousArea != null)
        {
            // Hack, some paygates, when used gets player stuck, so unloading any leftover transition areas
            if (this as PaygateActionArea != null)
            {
                if (PreviousArea.PreviousArea != null)
                    PreviousArea.PreviousArea.UnloadArea();
            }
            else
            {
                PreviousArea.UnloadArea();
            }           
        }

		TouchHelper.ReEvaluateAllowTouch();
		WarnAboutTouch();

		// AfterExitArea runs one frame after the next area has been entered.
		yield return null;

		AfterExitArea();
	}

	/// <summary>
	/// Routine for going to the previous area.
	/// </summary>
	/// <param name="fastForward">If set to <c>true</c> fast forward.</param>
    private IEnumerator EnterPreviousAreaRoutine(bool fastForward)
    {
        // This path never checks cancelLeaveArea, so a cancel request raised here is left pending
        // for the next forward move or repeat.
        IsExiting = true;

		// Finish up anything we're doing before moving on
		yield return StartCoroutine( OnExitArea(false) );

        IsExiting = false;

        Debug.Log("Entering action area: " + PreviousArea.gameObject.name);
                
        if (PreviousArea.overrideCameraSettings)
        {
            FarmCamera farmCamera = GlobalFarmManagers.instance.farmCamera;
            if (farmCamera != null)
                farmCamera.OverrideSettings(PreviousArea.cameraSettings);
        }
        else
        {
            FarmCamera farmCamera = GlobalFarmManagers.instance.farmCamera;
            if (farmCamera != null)
                farmCamera.OverrideSettings(null); // reset anything from previous areas.
        }

        // Keep track of the last area exited for a choice of teleport/useMorty to reenter the area
        Map.lastArea = this;
        Map.lastAreaKey = areaID.key;
        Map.lastAreaLeave = Map.LeaveType.MovePrevious;
        if (this is StoryActionArea)
        {
            Map.lastAreaDone = (this as StoryActionArea).AreaDone;
        }
        else
        {
            Map.lastAreaDone = false;
        }

        // Do the enter (do before unload since some unloaded components might still be used for Enter - e.g. Earl)
        Map.CurrentArea = PreviousArea;        
        PreviousArea.OnEnterArea(false, fastForward);

        // Mirrors the forward move: the area beyond the new one is prepared, and the one past this
        // area is unloaded.
        if (PreviousArea.PreviousArea != null)
        {
            PreviousArea.PreviousArea.PrepareArea();
        }

        if (NextArea != null)
        {
            NextArea.UnloadArea();
        }
    }

	/// <summary>
	/// Routine for repeating an area.
	/// </summary>
	private IEnumerator RepeatAreaRoutine()
	{
        IsExiting = true;

		// Finish up anything we're doing before moving on
		yield return StartCoroutine( OnExitArea(true) );

        IsExiting = false;

		if (cancelLeaveArea)
		{
			cancelLeaveArea = false;
			yield break;
		}

        Debug.Log("Restarting action area: " + gameObject.name);

        // Disable quick reset - if it's available (like when PowerUp is done)
        AreaControlsGUIController.instance.resetButtonAvailable = false;

        if (overrideCameraSettings)
        {
            FarmCamera cam = GlobalFarmManagers.instance.farmCamera;
            if (cam != null)
                cam.OverrideSettings(cameraSettings);
        }
        else
        {
            FarmCamera cam = GlobalFarmManagers.instance.farmCamera;
            if (cam != null)
                cam.OverrideSettings(null); // reset anything from previous areas.
        }

        OnEnterArea(true, false);
	}

	/// <summary>
	/// Called when the player enter this area.
	/// </summary>
	/// <param name="fromPrevious">If set to <c>true</c> the player enters this area from the previous.</param>
	/// <param name="fastForward">If set to <c>true</c> fast forward.</param>
	protected abstract void OnEnterArea(bool fromPrevious, bool fastForward);

	/// <summary>
	/// Called when the player exits this area going to the next or the previous one.
	/// </summary>
	/// <param name="toNext">If set to <c>true</c> to next, otherwise to previous.</param>
	protected abstract IEnumerator OnExitArea(bool toNext);
}
