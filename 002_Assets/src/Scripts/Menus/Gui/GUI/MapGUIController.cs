/*
 * Runs the map window. It shows or hides the map button as the player's area becomes available or
 * busy, colours and enables one teleport button per map area, places the player marker over the
 * current area's button, and turns button presses into teleports or purchase prompts. Show
 * refreshes the button states, opens the window and then refreshes the marker and overlays, in
 * that order, because the second pass reads the flag arrays that the first pass fills. Action
 * buttons are registered only while the window is open and on top. Buttons for areas that can be
 * both seen and teleported to get a bump animation every two seconds.
 */
using UnityEngine;
using System.Collections;

public class MapGUIController : MonoBehaviour
{
    public GUIWindow window;

    public Button mapButton;
    public MapPlayerMarker playerMarker;
    public Button[] teleportButtons;

    private static Color unlockedColor = Color.white;
    /// <summary>
    /// Locked buttons are tinted grey and made partly transparent.
    /// </summary>
    private static Color lockedColor = new Color(0.70f, 0.70f, 0.70f, 0.70f);

    public AudioClip unableToTeleportAudio;

    private bool mapButtonVisible;

    /// <summary>
    /// Only the first controller to wake becomes the instance, and it clears the field when
    /// destroyed.
    /// </summary>
    private static MapGUIController instance;

    /// <summary>
    /// Number of consecutive frames the player's area must fail the visibility test before the map
    /// button hides.
    /// </summary>
    private const int MinReqBusyFrames = 3;
    private int busyFrames;

    private Map map;
    /// <summary>
    /// Parallel to teleportButtons: ownAreas marks areas that can be teleported to, and
    /// unlockedAreas marks areas visible on the map. Both are rebuilt by UpdateVisuals and left
    /// null when there is no map.
    /// </summary>
    private bool[] ownAreas;
    private bool[] unlockedAreas;
    private bool buttonsRegistered;

    // Returns the singleton instance of this controller.
    public static MapGUIController GetInstance () {
        return instance;
    }

    public bool IsOpen {
        get { return window.isOpen; }
    }

    void Awake () {
        // The button starts hidden, and Update shows it once an area is available and not busy.
        mapButton.Hide(false);

        if (instance == null) {
            instance = this;
        }
        
        if (GlobalFarmManagers.instance != null) {
            map = GlobalFarmManagers.instance.map;
        }
    }

    void Start () {
        UpdateVisuals();
    }

    void OnEnable ()
    {
        // Calls AnimateButtons by name after two seconds and every two seconds after that.
        // CancelInvoke in OnDisable stops it.
        InvokeRepeating("AnimateButtons",2f, 2f);
    }

    void OnDisable ()
    {
        CancelInvoke();
        UnregisterActionButtons();
    }

    void OnDestroy () {
        if (instance == this) {
            instance = null;
        }
    }

    void Update () {
        // Registers once when the window is open and on top, and unregisters as soon as it is
        // closed or covered by another window. The flag stops either step from repeating every
        // frame.
        if (!buttonsRegistered && window.isOpen && GUIWindow.IsWindowTop(window) == true) {
            RegisterActionButtons();
            buttonsRegistered = true;
        }
        else if ((buttonsRegistered && GUIWindow.IsWindowTop(window) == false) || (window.isOpen == false && buttonsRegistered)) {
            UnregisterActionButtons();
            buttonsRegistered = false;
        }

        PlayerActionArea playerArea = Map.CurrentArea;
        StoryActionArea player = playerArea as StoryActionArea;
        bool parentsWindowOpen = (StorytimeGUIController.instance.Parents != null) && StorytimeGUIController.instance.Parents.parentOptions.isOpen;

        // The map button may show only when there is an area that is not busy and no teleport is
        // in progress. The choices window, the parent options and the current stage's hide flag
        // must also all be inactive.
        if (playerArea != null && !playerArea.IsBusy && (map == null || !map.IsTeleporting) &&
            !(StorytimeGUIController.instance.ChoicesHud.choicesWindow.isOpen ||
              parentsWindowOpen ||
              (player != null && player.CurrentStage.hideAreaControlButtons))) {
            if (!mapButtonVisible) {
                mapButtonVisible = true;
                mapButton.Show(true);
            }

            busyFrames = 0;
        }
        else {
            if (playerArea != null)
            {
                // While an area exists, the button hides only on the third consecutive failing
                // frame, because frames one and two return early. Without an area it hides at
                // once.
                if (++busyFrames < MinReqBusyFrames)
                {
                    return;
                }
            }
            else
            {
                busyFrames = 0;
            }

            if (mapButtonVisible) {
                mapButtonVisible = false;
                mapButton.Hide(true);
            }
        }
    }

    /// <summary>
    /// With the default argument both passes run. Passing false refreshes only button colours and
    /// enabled states.
    /// </summary>
    public void ReloadVisuals (bool updateVisualsAfter = true) {
        UpdateVisuals();

        if (updateVisualsAfter) {
            UpdateVisualsAfter();
        }
    }

    private void RegisterActionButtons () {
        for (int i = 0; i < teleportButtons.Length; i++)
        {
            // Hidden buttons are skipped here, but unregistering covers every button.
            if (teleportButtons[i].isShown)
            {
                teleportButtons[i].RegisterActionButton();
            }
        }
    }

    private void UnregisterActionButtons () {
        for (int i = 0; i < teleportButtons.Length; i++)
        {
            teleportButtons[i].UnregisterActionButton();
        }
    }

    private void UpdateVisuals () {
        // Update the locked / unlocked states of the map button visuals.
        // Set up teleport button actions based on their area names.
        ownAreas = null;
        unlockedAreas = null;

        if (map != null) {
            ownAreas = new bool[teleportButtons.Length];
            unlockedAreas = new bool[teleportButtons.Length];

            for (int i = 0; i < teleportButtons.Length; i++) {
                // Reset first, so null buttons keep false flags and are never bumped.
                ownAreas[i] = false;
                unlockedAreas[i] = false;
                if (teleportButtons[i] != null)
                {
                    // Show the button beneath the covering curtain.
                    teleportButtons[i].Show(true);

                    // Get the teleport button's corresponding map area.
                    string buttonKey = teleportButtons[i].buttonData;
                    Map.Area area = map.GetAreaKey(buttonKey);
                    SpriteRenderer spriteRenderer = teleportButtons[i].GetComponent<SpriteRenderer>();
                    ownAreas[i] = (area != null && map.CanTeleportTo(area));
                    unlockedAreas[i] = (area != null && map.CanSeeOnMap(area));


                    // Set the appropriate locked / unlocked state for this teleport button.
                    if (spriteRenderer != null)
                    {
                        if (map.CanSeeOnMap(area) == true)
                        {
                            spriteRenderer.color = unlockedColor;
                            teleportButtons[i].Enable();
                        }
                        else
                        {
                            // A hidden area stays pressable unless it is already owned, so a press
                            // can still reach the purchase path in OnMapAreaPress.
                            spriteRenderer.color = lockedColor;

                            //don't disable buyable buttons
                            if (area != null && area.IsOwned == true)
                            {
                                teleportButtons[i].Disable();    
                            }
                            else
                            {
                                teleportButtons[i].Enable();
                            }
                        }
                    }
                }
            }
        }
    }

    private void UpdateVisualsAfter () {
        if (map != null) {
            // Move the player marker above the correct icon based on our current active player.
            Map.Area playerArea = map.GetCurrentPlayerArea();
            Button playerAreaButton = null;

            if (playerArea != null) {
                playerAreaButton = GetTeleportButton(playerArea.areaKey);

                // If the current area has no matching button, the marker is left as it was.
                if (playerAreaButton != null) {
                    // Decide which character model this should be.
                    PlayerManager.SpawnedCharacterInfo info = GlobalFarmManagers.instance.playerManager.GetCurrentActiveCharacter();
                    if (info != null)
                    {
                        playerMarker.SetCurrentCharacter(info.characterType.ToString().ToLower());
                    }

                    // Move the marker to be right above the corresponding teleport button.
                    playerMarker.transform.localPosition = playerAreaButton.transform.localPosition;
                    // The current area's button is hidden so the marker stands in its place, and
                    // the loop below skips that button.
                    playerAreaButton.Hide(false);
                    playerMarker.Show(true);
                }
            }
            else
            {
                playerMarker.Hide(false);
            }

            // Figure out which ones to hide / show / curtain.
            for (int i = 0; i < teleportButtons.Length; i ++) {
                if (teleportButtons[i] != null) {
                    string buttonKey = teleportButtons[i].buttonData;
                    Map.Area area = map.GetAreaKey(buttonKey);

                    if (area != null) {
                        bool canSee = map.CanSeeOnMap(area);
                        bool canTeleport = map.CanTeleportTo(area);

                        // A visible area gets the inactive overlay only when it cannot be
                        // teleported to. A hidden area gets it unless it is owned.
                        if (canSee)  {
                            if (teleportButtons[i] != playerAreaButton)
                            {
                                teleportButtons[i].Show(true);

                                // Only run bump if area is both unlocked AND owned.
                                if (unlockedAreas[i] && ownAreas[i])
                                {
                                    teleportButtons[i].guiAnimation.QueueBump(0.1f, 2f);
                                }

                                if (teleportButtons[i].stateInactive != null) {
                                    teleportButtons[i].stateInactive.SetActive(!canTeleport);
                                }
                            }
                        }
                        else {
                            if (teleportButtons[i].stateInactive != null) {
                                teleportButtons[i].stateInactive.SetActive(!area.IsOwned);
                            }
                        }
                    }
                }
            }
        }
    }

    private void AnimateButtons() {
        // The repeating call also fires while the window is closed, so this check confines bumps
        // to an open window.
        if (gameObject.activeInHierarchy && window.isOpen) {
            for (int i = 0; i < teleportButtons.Length; i++) {
                if (teleportButtons[i] != null && teleportButtons[i].gameObject.activeInHierarchy && teleportButtons[i].isShown && teleportButtons[i].enabled)
                {
                    // Only run bump if area is both unlocked AND owned.
                    if (unlockedAreas[i] && ownAreas[i])
                    {
                        teleportButtons[i].guiAnimation.QueueBump(0.1f, 2f);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Returns the first button whose data equals the area key, or null.
    /// </summary>
    private Button GetTeleportButton (string areaKey) {
        for (int i = 0; i < teleportButtons.Length; i++) {
            if (teleportButtons[i].buttonData == areaKey) {
                return teleportButtons[i];
            }
        }

        return null;
    }

    /// Show / hide map.
    public void Toggle () {
        if (window.isOpen) {
            Hide();
        }
        else {
            Show();
        }
    }

    // Shows the map.
    public void Show () {
        UpdateVisuals();
        window.SetOpen(true);
        UpdateVisualsAfter();
    }

    // Hides the map.
    public void Hide () {
        window.SetOpen(false);
    }

    // Called by the map GUI object when an area is podded.
    // The event data holds the area key.
    private void OnMapAreaPress (Button.Event ev) {
        string areaKey = ev.data;
        if (map != null) {
            // Handle pod press on player's current area
            // by playing press animation, but not calling map.TeleportKey
            if (areaKey == "PlayerMarker")
            {
                // Resolved through Map.CurrentArea, so the lookup below finds the player's own
                // area.
                areaKey = Map.CurrentArea.areaID.key;
            }

            Map.Area area = map.GetAreaKey(areaKey);

            if (area != null) {
                if (map.CanTeleportTo(area)) {
                    // If we're teleporting to a Safe Teleporting location, we need to stash both the player and camera positions.
                    // If we're teleporting via a purchase, don't override the stored positions.
                    bool overwriteExitPosition = true;
                    if (area.safeTeleporting) {
                        GlobalFarmManagers.instance.map.SavePlayerPos();
                        GlobalFarmManagers.instance.map.SaveCameraPos();
                        overwriteExitPosition = false;
                    }

                    // On failure the window stays open and the optional clip plays instead.
                    if(map.Teleport(area, false, false, overwriteExitPosition)){
                        Hide();
                    }
                    else {
                        if (unableToTeleportAudio != null) {
                            GlobalCustomSound.Play2DClip(unableToTeleportAudio, Vector3.zero);
                        }
                    }
                }
                else {
                    // Areas that cannot be teleported to go to the purchase flow, which runs as a
                    // coroutine because it waits across frames for windows to close.
                    StartCoroutine( PurchaseArea(areaKey) );
                }
            }
            else {
                Debug.LogWarning("Unable to find map area by key: " + areaKey);
            }
        }
    }

    private void ParentOptionsButton(Button.Event ev)
    {
        StorytimeGUIController gui = StorytimeGUIController.instance;
        ParentLockWindow parentLock = gui.ParentLock;
        GUIParentLayerController parents = gui.Parents;

        // A new challenge starts only when neither the parent lock nor the parent options are
        // already open.
        bool showParentOptions = !parentLock.isOpen && !parents.parentOptions.isOpen;
        if (showParentOptions)
        {
            ParentLockWindow.ParentPromptChallenge challenge = ParentLockWindow.RandomChallenge();
            // ParentLockComplete runs as the callback and opens the parent options unless they are
            // already open.
            parentLock.DisplayParentPrompt(challenge, ParentLockComplete);
        }
    }

    private void ParentLockComplete()
    {
        StorytimeGUIController gui = StorytimeGUIController.instance;
        GUIParentLayerController parents = gui.Parents;

        if (!parents.parentOptions.isOpen)
        {
            parents.Open();
        }
    }

    // Displays the automatic IAP popup using the store data passed by areaKey.
    IEnumerator PurchaseArea (string areaKey) {
        Map.Area mapArea = map.GetAreaKey(areaKey);
        // Nothing happens if the area, or a product for it, cannot be found.
        if (mapArea != null) {

            ActionAreaDatabase areaDB = GlobalFarmManagers.instance.actionAreaDB;
            StorytimeGUIController gui = StorytimeGUIController.instance;

            ActionAreaDatabase.ProductGroup[] products = areaDB.FindProductsContainingArea(mapArea.areaID);
            if (products != null && products.Length > 0) {
                // Only the first product group containing the area is used.
                string productID = products[0].productID;
                bool playerOwnProduct = areaDB.IsProductPurchased(productID);

                if (playerOwnProduct) {
                    // They already own the product, so all we need to do is re-teleport them.
                    // Don't override the exit position since this isn't a safe teleport.
                    if( map.TeleportKey(areaKey, false, false, true) ) {
                        Hide();
                    }
                }
                else {
                    // Begin the purchase popup for this product ID.
                    gui.IAP.BuyProduct(productID);

                    // Wait for user to complete purchase.
                    while(gui.IAP.PurchaseProductWindow.isOpen) {
                        yield return null;
                    }

                    // Wait for the ParentLock to exit out, if it was on
                    while(gui.ParentLock.isOpen) {
                        yield return null;
                    }

                    // Wait for the parent options to close, if they were open
                    while(gui.Parents.parentOptions.isOpen) {
                        yield return null;
                    }

                    // Update visuals
                    UpdateVisuals();
                    // Reached only after all three waits. Both passes run so a purchased area gets
                    // its new colours, overlay and bump flags.
                    UpdateVisualsAfter();
                }
            }
        }
    }
}
