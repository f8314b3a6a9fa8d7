using UnityEngine;

/// <summary>
/// Holds references to the scene's GUI controllers. The first instance wins, and later ones leave
/// it unchanged.
/// </summary>
public class StorytimeGUIController : MonoBehaviour {

    public static StorytimeGUIController instance = null;

    public IAPGUIController IAP;

    public ExitDialogue ExitDialogue;

    public ChoicesHudGUIController ChoicesHud;

    public ParentLockWindow ParentLock;

    public GUIParentLayerController Parents;

    public MapGUIController Map;

    public CountingHudNumber CountingNumber;

    public ProgressGUIController ProgressBar;

    /// <summary>
    /// The warning GUI controller for notifying the user when no device is connected in a given area.
    /// </summary>
    public DeviceInputWarning DeviceInputWarning;

    public Camera guiCamera;

    private void Awake() {
        if( instance == null ) {
            instance = this;
        }
    }
}
