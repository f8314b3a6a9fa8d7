/*
 * Shows the choices HUD with one icon per visible choice and waits for the player to pick one; the
 * action counts as done once the HUD callback fires. Visibility comes from maskVariable, where a
 * set bit i means choice i is offered. A pick writes the real choice index to returnVariable,
 * clears that choice's bit so it is not offered again, and activates the choice's condition.
 */
using UnityEngine;
using Toys;

//Makes the player choose between different conditions
public class ChooseConditionStoryAction : StoryAction
{
	[System.Serializable]
	public class Choice
	{
		public BoolStoryCondition condition;
		public Sprite icon;
        public ToyType actionDisk;
        public string analyticEventName;
	}

	public Transform parent;
	public Choice[] choices;
	public bool useCustomActionDisks;
	public Vector3 localPosition = Vector3.zero;
	public Vector3 localRotation = Vector3.zero;
	public Transform promptTransform;
	public Vector2 promptScreenSpaceOffset = Vector2.zero;
	public Vector2 promptViewportOffset = Vector2.zero;
	public IntStoryVariable returnVariable;
	public IntStoryVariable maskVariable;
	public AudioClip choiceSound;
	private bool hasChosen;
	
	/// <summary>
	/// Maps HUD slot positions to indices in choices; it is rebuilt on every execute and read by
	/// ItemChoosen.
	/// </summary>
	private int[] usedChoices;
	
	public override void InitializeAction( bool repeated )
	{
		hasChosen = false;

		if( promptTransform == null ) {
			Debug.LogError( "ChooseConditionStoryAction doesn't have a prompt transform set.", this );
		}
		for( int i = 0; i < choices.Length; i++ ) {
			if( choices[ i ].condition == null ) {
				Debug.LogError( "ChooseConditionStoryAction missing choice condition at index " + i, this );
			}
			if( choices[ i ].icon == null ) {
				Debug.LogError( "ChooseConditionStoryAction missing choice icon at index " + i, this );
			}
		}
	}



	public override void ExecuteAction()
	{
		hasChosen = false;
		ChoicesHudGUIController choicesHud = StorytimeGUIController.instance.ChoicesHud;
		
		//Select what choices the player should see
		if( maskVariable != null ) {
			// Bits at or above choices.Length are ignored. With mask 5 (binary 101) and three
			// choices, usedChoices becomes [0, 2].
			int mask = maskVariable.value;
			int numActive = 0;
			for( int i = 0; i < choices.Length; i++ ) {
				if( ( mask & ( 1 << i ) ) != 0 ) {
					numActive++;
				}
			}
			
			//Create a new array
			usedChoices = new int[ numActive ];
			int numSet = 0;
			for( int i = 0; i < choices.Length; i++ ) {
				if( ( mask & ( 1 << i ) ) != 0 ) {
					usedChoices[ numSet++ ] = i;
				}
			}
		}
		else {
			usedChoices = new int[ choices.Length ];
			for( int i = 0; i < choices.Length; i++ ) {
				usedChoices[ i ] = i;
			}
		}
		
		
		
		//Pick out the icons to display
		Sprite[] chosenIcons = new Sprite[ usedChoices.Length ];
		// Without custom disks a null array is passed, while icons and analytics names always get
		// one entry per shown slot.
		ToyType[] actionDisks = useCustomActionDisks ? new ToyType[ usedChoices.Length ] : null;
		string[] analyticEventName = new string[usedChoices.Length];
		for( int i = 0; i < usedChoices.Length; ++i ) {
			int index = usedChoices[ i ];
			chosenIcons[ i ] = choices[ index ].icon;
            if( useCustomActionDisks ) {
                actionDisks[ i ] = choices[ index ].actionDisk;
            }
			analyticEventName[ i ] = choices[ index ].analyticEventName;
		}
		
		//Display the prompt!
		choicesHud.SetIcons( chosenIcons, actionDisks, analyticEventName, false );
		choicesHud.SetPosition( promptTransform.position, promptScreenSpaceOffset, promptViewportOffset );
		choicesHud.DisplayChoices( new ChoicesHudGUIController.ChoiceCallback( ItemChoosen ) );
	}

	/// <summary>
	/// The HUD passes the slot index, not the choice index. Continuing the mask example, slot 1
	/// maps to choice 2, so returnVariable becomes 2 and the mask drops from 5 to 1.
	/// </summary>
	private void ItemChoosen( int index )
	{
		// Set before the range check, so even an out-of-range index finishes the action and hides
		// the HUD.
		hasChosen = true;

		//Get the real index
		if( index >= 0 && index < usedChoices.Length ) {
			int foundIndex = usedChoices[ index ];

			//Set the variable!
			if( returnVariable != null ) {
				returnVariable.value = foundIndex;
			}
			
			//And the mask if it is being used
			if( maskVariable != null ) {
				maskVariable.value &= ~( 1 << foundIndex );
			}

			//Activate the condition
			if( choices[ foundIndex ].condition != null ) {
				choices[ foundIndex ].condition.Activate();
			}
			
			if( choiceSound != null ) {
				GlobalCustomSound.Play2DClip( choiceSound, Vector3.zero, 1.0f, "global" );
			}
		}
		else {
			Debug.LogError( "A choice outside of the range was choosed: " + index );
		}

		//Hide it
		ChoicesHudGUIController choicesHud = StorytimeGUIController.instance.ChoicesHud;
		choicesHud.UnregisterActionButtonListeners();
		choicesHud.Hide();
	}

	public override bool IsActionDone()
	{
		return hasChosen;
	}

	/// <summary>
	/// Hides the HUD in case the action is torn down before the player picked anything.
	/// </summary>
	public override void DeinitializeAction( bool reset = false )
	{
		ChoicesHudGUIController choicesHud = StorytimeGUIController.instance.ChoicesHud;
		choicesHud.Hide();
		hasChosen = false;

		base.DeinitializeAction( reset );
	}
}
