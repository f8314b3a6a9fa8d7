/*
 * Presents a set of sprite choices in the choices HUD and only finishes when the player picks the
 * correct one. The choices are shuffled at every initialization, and correctChoise is updated to
 * follow the right sprite. A wrong pick activates the wrong-choice condition and plays its sound,
 * but leaves the prompt open for another try.
 */
using UnityEngine;

public class ChooseCureStoryAction : StoryAction
{
	public int correctChoise;
	public Sprite[] choices;
	public Transform worldSpaceTransform;
	public Vector2 worldSpaceOffset = Vector2.zero;
	public Vector2 viewportOffset = Vector2.zero;
	public BoolStoryCondition successCondition;
	public BoolStoryCondition wrongChoiceCondition;
	public AudioClip correctChoiceSound;
	public AudioClip wrongChoiceSound;
	private bool pickedCorrectChoice;
	
	
	public override void InitializeAction( bool repeated )
	{
		pickedCorrectChoice = false;
		
		// Ten random pairwise swaps; whenever a swap moves the correct sprite, correctChoise
		// follows it. For example, with correctChoise 0 and a swap of slots 0 and 2, correctChoise
		// becomes 2. Draws where both indices are equal are skipped.
		for( int i = 0; i < 10; ++i ) {
			int first = Random.Range( 0, choices.Length );
			int second = Random.Range( 0, choices.Length );
			if( first != second ) {
				if( first == correctChoise ) {
					correctChoise = second;
				}
				else if( second == correctChoise ) {
					correctChoise = first;
				}
				
				Sprite tempSprite = choices[ second ];
				choices[ second ] = choices[ first ];
				choices[ first ] = tempSprite;
			}
		}
	}
	
	public override void DeinitializeAction( bool reset = false )
	{
		ChoicesHudGUIController choicesHud = StorytimeGUIController.instance.ChoicesHud;
		choicesHud.Hide();
		pickedCorrectChoice = false;

		base.DeinitializeAction( reset );
	}
	
	
	public override void ExecuteAction()
	{
		pickedCorrectChoice = false;

		//Show the choices prompt
		ChoicesHudGUIController choicesHud = StorytimeGUIController.instance.ChoicesHud;
		if( choicesHud != null ) {
			PlayerManager.SpawnedCharacterInfo activeCharacter = GlobalFarmManagers.instance.playerManager.GetCurrentActiveCharacter();

			//Huds
			if( worldSpaceTransform ) {
				choicesHud.SetPosition( worldSpaceTransform.position, worldSpaceOffset, viewportOffset );
			}
			else if( activeCharacter != null ) {
				choicesHud.SetPosition( activeCharacter.characterObject.transform.position, worldSpaceOffset, viewportOffset );
			}
			choicesHud.SetIcons( choices, null, null, false );
			choicesHud.DisplayChoices( new ChoicesHudGUIController.ChoiceCallback( UserChoiceCallback ) );
		}
	}
		
	public override bool IsActionDone()
	{
		return pickedCorrectChoice;
	}

	private void UserChoiceCallback( int choiceIndex )
	{
		//Right choice!
		if( choiceIndex == correctChoise ) {
			pickedCorrectChoice = true;
			ChoicesHudGUIController choicesHud = StorytimeGUIController.instance.ChoicesHud;
			if( choicesHud != null ) {
				choicesHud.UnregisterActionButtonListeners();
				choicesHud.Hide();
			}
			if( successCondition != null )
				successCondition.Activate();
			if( correctChoiceSound != null ) {
				GlobalCustomSound.Play2DClip( correctChoiceSound, Vector3.zero, 1.0f, "global" );
			}
		}
		else {
			if( wrongChoiceCondition != null ) {
				wrongChoiceCondition.Activate();
			}
			if( wrongChoiceSound != null ) {
				GlobalCustomSound.Play2DClip( wrongChoiceSound, Vector3.zero, 1.0f, "global" );
			}
		}
	}
}
