/*
 * Shows a window of up to three choice buttons. SetIcons sets up, places and NFC-binds the buttons
 * for the current choices, and SetPosition places the window over a world position. DisplayChoices
 * opens the window with a callback, which ChoiceButtonPressed calls with the index parsed from the
 * pressed button's data. Hide closes the window and drops the callback.
 */
using UnityEngine ;
using Toys;

public class	ChoicesHudGUIController : MonoBehaviour {
	#region	public stuff
	public delegate void	ChoiceCallback(int choiceIndex) ;
	
	public GUIWindow	choicesWindow ;
	public Button[]	buttons ;
	public SpriteRenderer[]	buttonBackgrounds ;
	public Sprite[]		backgroundIcons ;
	public float	distanceBetweenButtons = 160 ;
	#endregion
	
	#region	private stuff
	private ChoiceCallback	currentChoiceCallback ;
	#endregion
	
	public void	SetIcons(Sprite[] choices, ToyType[] disks = null, string[] analyticChoiceNames = null, bool extendedDisks = false) {
		
		// Capped at three because extendedDiskOptions has three entries.
		int actualIcons = Mathf.Min(3, choices.Length, buttons.Length) ;
		ArrangeButtonPositions(actualIcons) ;
		
		ToyType[]	extendedDiskOptions = new ToyType[] {ToyType.CONTAINER, ToyType.DISK, ToyType.EXTRA_ACTION} ;
		
		for (int i = 0 ; i < actualIcons ; i++) {
			// With extended disks, a slot reacts to its fixed option and to the given disk. With
			// plain disks, it reacts only to the given disk. With no disks, it reacts only to its
			// fixed option, without the extended flag.
			if (disks != null) {
				if (extendedDisks) {
					//we dont need to support multiple extended disks as of right now
					buttons[i].actionNFC = extendedDiskOptions[i] ;
					buttons[i].additionalNFC = disks[i] ;
					buttons[i].actionNFCEnabled = true ;
					buttons[i].extendedAction = true ;
				} else {
					buttons[i].actionNFC = disks[i] ;
					buttons[i].additionalNFC = ToyType.UNKNOWN ;
					buttons[i].actionNFCEnabled = true ;
					buttons[i].extendedAction = true ;
				}
			} else {
				buttons[i].actionNFC = extendedDiskOptions[i] ;
				buttons[i].additionalNFC = ToyType.UNKNOWN ;
				buttons[i].actionNFCEnabled = true ;
				buttons[i].extendedAction = false ;
			}
			buttons[i].Show(false, true) ;
			buttons[i].RegisterActionButton() ;
			
			if (analyticChoiceNames != null && !string.IsNullOrEmpty(analyticChoiceNames[i])) {
				buttons[i].analyticEventName = analyticChoiceNames[i] ;
			} else {
				buttons[i].analyticEventName = string.Empty ;
			}
			buttonBackgrounds[i].enabled = true ;
			// Plain disks pick the background by disk type, so a DISK choice in slot 0 gets
			// backgroundIcons[1]. Otherwise the background follows the slot.
			if (disks != null && !extendedDisks) {
				buttonBackgrounds[i].sprite = GetBackgroundSprite(i, disks[i]) ;
			} else {
				buttonBackgrounds[i].sprite = backgroundIcons[i] ;
			}
			// The choice icon goes into the first SpriteRenderer under the button, inactive ones
			// included.
			SpriteRenderer	toggle = buttons[i].GetComponentInChildren<SpriteRenderer>(true) ;
			if (toggle != null) {
				toggle.sprite = choices[i] ;
			}
		}
		// Unused buttons are hidden and taken off NFC listening, so a leftover toy cannot trigger
		// them.
		for (int i = actualIcons ; i < buttons.Length ; i++) {
			buttons[i].Hide(false) ;
			buttons[i].UnregisterActionButton() ;
			buttons[i].analyticEventName = string.Empty ;
			buttonBackgrounds[i].enabled = false ;
		}
	}
	
	private	Sprite	GetBackgroundSprite(int index, ToyType toyType) {
		if (toyType == ToyType.CONTAINER) {
			return backgroundIcons[0] ;
		} else if (toyType == ToyType.DISK) {
			return backgroundIcons[1] ;
		} else if (toyType == ToyType.EXTRA_ACTION) {
			return backgroundIcons[2] ;
		} else {
			return backgroundIcons[index] ;
		}
	}
	
	/// <summary>
	/// Centres the buttons on x = 0. With the default spacing of 160, two buttons go to -80 and 80,
	/// and three go to -160, 0 and 160. A count of zero moves nothing.
	/// </summary>
	private	void	ArrangeButtonPositions(int choiceCount) {
		if (choiceCount == 1) {
			SetButtonPosition(0, 0) ;
		} else if (choiceCount % 2 == 0) {
			int	pivot = choiceCount / 2 ;
			for (int i = 0 ; i < choiceCount ; i++) {
				SetButtonPosition(i, (i - pivot + 0.5f) * distanceBetweenButtons) ;
			}
		} else {
			int	pivot = (choiceCount - 1) / 2 ;
			
			for (int i = 0 ; i < choiceCount ; i++) {
				SetButtonPosition(i, (i - pivot) * distanceBetweenButtons) ;
			}
		}
	}
	
	private	void	SetButtonPosition(int index, float x) {
		Vector3	pos = buttons[index].transform.localPosition ;
		pos.x = x ;
		buttons[index].transform.localPosition = pos ;
		// awakePosition is updated so that effects returning the button to its rest position use
		// the new x. It is kept in local or world space, as the button's localAnimations requires.
		buttons[index].awakePosition = buttons[index].localAnimations ? pos : buttons[index].transform.position ;
		buttonBackgrounds[index].transform.localPosition = pos + new Vector3(0, 0, 3) ;
	}
	
	
	public void	SetPosition(Vector3 worldPosition, Vector2 screenSpaceOffset, Vector2 viewportOffset) {		
		Camera mainCamera = Camera.main ;
		Camera guiCamera = StorytimeGUIController.instance.guiCamera ;
		
		// The point is projected through the main camera into viewport space, shifted there, and
		// mapped back through the GUI camera. screenSpaceOffset is then added in GUI world units,
		// keeping this object's z.
		Vector3	objectPos = mainCamera.WorldToViewportPoint(worldPosition) ;
		objectPos.x += viewportOffset.x ;
		objectPos.y += viewportOffset.y ;
		
		Vector3	guiPos = guiCamera.ViewportToWorldPoint(objectPos) ;
		
		Vector3	screenSpacePos = guiPos ;
		screenSpacePos.z = transform.position.z ;
		screenSpacePos.x += screenSpaceOffset.x ;
		screenSpacePos.y += screenSpaceOffset.y ;
		
		choicesWindow.transform.position = screenSpacePos ;
	}
	
	public void	DisplayChoices(ChoiceCallback callback) {
		currentChoiceCallback = callback ;
		choicesWindow.SetOpen(true, true) ;
	}
	
	public void	Hide() {
		currentChoiceCallback = null ;
		choicesWindow.SetOpen(false, true) ;
	}
	
	// Hack, to remove listeners when choicesStoryAction is manually completed.
	// Because we have no system for toggling NFCs, so better clear them here (temporary choice window, better stop it after StoryAction is forcefully done!
	public void UnregisterActionButtonListeners ()
	{
		// GetComponentsInChildren is called with its default, which leaves out inactive objects.
		Button[] buttons = choicesWindow.gameObject.GetComponentsInChildren<Button>() ;
		for (int i = 0 ; i < buttons.Length ; i++) {
			buttons[i].UnregisterActionButton() ;
		}
	}

	void	ChoiceButtonPressed(Button.Event ev) {
		if (currentChoiceCallback != null) {
			// int.Parse throws if buttonData is not an integer. Presses after Hide are ignored,
			// since the callback is cleared.
			currentChoiceCallback(int.Parse(ev.data)) ;
		}
	}
}
