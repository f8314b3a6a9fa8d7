/*
 * Lets the player pick an equipment item for a character through the choices HUD and equips it on
 * that character's CharacterEquip. When playerTarget is set, the target comes from the active
 * player at initialization; otherwise it is the serialized equipment or, failing that, the
 * CharacterEquip found under actor at execution. The target's toyType string selects which list of
 * up to three items is shown, and if no list matches, the action finishes at once without a
 * prompt.
 */
using UnityEngine;

public class ChooseEquipmentStoryAction : StoryAction
{
	[System.Serializable]
	public class EquipItem
	{
		[Tooltip("Item ID")]
		public int itemID;

		[Tooltip("Item Icon")]
		public Sprite itemIcon;

		[Tooltip("Choice name in analytics")]
		public string analyticEventName;
	}

	[System.Serializable]
	public class EquipmentChoices
	{
		[Tooltip("These choices is displayed for this character type")]
		public string characterType;

		[Tooltip( "List of equipment choices" )]
		public EquipItem[] choices;
	}

	[Tooltip("If this is checked the equipment will be put on currently active player")]
    [SerializeField]
	private bool playerTarget;

	[Tooltip("Target to equip item to")]
	[SerializeField]
	private CharacterEquip equipment;

	[Tooltip("The actor object to collect the equipment script from at execute")]
	[SerializeField]
	private GameObject actor;

	[Tooltip("List of available equipment to choose between")]
	[SerializeField]
	private EquipmentChoices[] equipmentChoices;

	[Tooltip("Sound to play when equipment is chosen")]
	[SerializeField]
	private AudioClip choiceSound;
	
	[Tooltip("Attachment transform for the Choice HUD in world space")]
	[SerializeField]
	private Transform promptTransform;

	/// <summary>
	/// The list shown by the last execute; EquipmentChoosen reads it to turn the HUD slot back into
	/// an item.
	/// </summary>
	private EquipmentChoices currentEquipmentChoice;
	private bool choosen;

	[Tooltip("Prompt GUI offset in screen space")]
    [SerializeField]
	private Vector2 PromptScreenSpaceOffset = Vector2.zero;

	[Tooltip("Prompt GUI offset in viewport space")]
	[SerializeField]
	private Vector2 PromptViewportOffset = Vector2.zero;

	public override void InitializeAction( bool repeated )
	{
		if( promptTransform == null ) {
			Debug.LogError( "ChooseEquipmentStoryAction doesn't have a prompt transform set.", this );
		}

        // Resolved here so each initialization picks up the character active at that moment;
        // DeinitializeAction clears it again.
        if( playerTarget ) {
            PlayerManager.SpawnedCharacterInfo spawnedCharacter = GlobalFarmManagers.instance.playerManager.GetCurrentActiveCharacter();
            GameObject characterObj = spawnedCharacter != null ? spawnedCharacter.characterObject : null;
            if( characterObj != null ) {
                equipment = characterObj.GetComponentInChildren<CharacterEquip>();
			}
		}

		choosen = false;
	}

	public override void ExecuteAction()
	{
		ChoicesHudGUIController choices = StorytimeGUIController.instance.ChoicesHud;

		if( equipment == null ) {
			if( actor != null ) {
				equipment = actor.GetComponentInChildren<CharacterEquip>();
			}
		}

		string toyType = string.Empty;
		if( equipment != null ) {
			toyType = equipment.toyType;
		}

		EquipmentChoices choosenChoice = null;
		// An empty toyType, including the case where no CharacterEquip was found, skips the
		// search; otherwise the first list whose characterType matches is used.
		if( toyType.Length > 0 ) {
			for( int i = 0; i < equipmentChoices.Length; ++i ) {
				if( equipmentChoices[ i ].characterType == toyType ) {
					choosenChoice = equipmentChoices[ i ];
					break;
				}
			}
		}

		currentEquipmentChoice = choosenChoice;
		if( choosenChoice != null ) {
			//Pick out the icons to display
			Sprite[] chosenIcons = new Sprite[ 3 ];
			string[] analyticEventName = new string[3];
			for( int i = 0; i < choosenChoice.choices.Length && i < 3; ++i ) {
				chosenIcons[ i ] = choosenChoice.choices[ i ].itemIcon;
				analyticEventName[ i ] = choosenChoice.choices[ i ].analyticEventName;
			}

			//Display the prompt!
			choices.SetIcons( chosenIcons, null, analyticEventName, false );
			choices.SetPosition( promptTransform.position, PromptScreenSpaceOffset, PromptViewportOffset );
			choices.DisplayChoices( new ChoicesHudGUIController.ChoiceCallback( EquipmentChoosen ) );
		} else {
			// With no matching list there is nothing to choose, so IsActionDone returns true
			// straight away.
			choosen = true;
		}
	}

	public override bool IsActionDone()
	{
		return choosen;
	}

	public override void DeinitializeAction( bool reset = false )
	{
		ChoicesHudGUIController choicesHud = StorytimeGUIController.instance.ChoicesHud;
		choicesHud.Hide();

        // Only the player-derived target is dropped; a serialized or actor-derived one is kept for
        // the next run.
        if( playerTarget ) {
            equipment = null;
		}

		choosen = false;

		base.DeinitializeAction( reset );
	}

	private void EquipmentChoosen( int index )
	{
		// A slot beyond the list's item count equips nothing but still finishes the action and
		// hides the prompt.
		if( index < currentEquipmentChoice.choices.Length ) {
			EquipItem item = currentEquipmentChoice.choices[ index ];

			if( equipment != null ) {
				// Reload is called first when ToyCustomize is null so the equip call has an object
				// to work on, and again after equipping.
				if( equipment.ToyCustomize == null ) {
					equipment.Reload(); //make sure it is initialized first
				}

				equipment.ToyCustomize.EquipItem( CustomizeItems.GetItem( item.itemID ) );
				equipment.Reload();
			}
		}

		choosen = true;
		
		//Hide it
		if( choiceSound != null ) {
			GlobalCustomSound.Play2DClip( choiceSound, Vector3.zero, 1.0f, "global" );
		}

		ChoicesHudGUIController choicesHud = StorytimeGUIController.instance.ChoicesHud;
		choicesHud.UnregisterActionButtonListeners();
		choicesHud.Hide();
	}
}
