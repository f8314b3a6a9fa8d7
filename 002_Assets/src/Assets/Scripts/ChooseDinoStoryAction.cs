/*
 * Extends the spawn choice so that, after a pick, the chosen dinosaur's localized name is stored
 * as a text story parameter.
 */
using UnityEngine;

/// <summary>
/// Chooose Dinosaur story action.
/// </summary>
public class ChooseDinoStoryAction : ChooseSpawnStoryAction
{
	[Tooltip("The story parameter index.")]
	[SerializeField]
	private int parameterIndex;

	[Tooltip("If the name of the dinosaur is set to a story parameter.")]
	[SerializeField]
	private bool setStoryParameter = true;

	protected override void OnChosen( int index )
	{
		base.OnChosen( index );

		if( setStoryParameter ) {
			ChooseSpawnStoryAction.Choice choice = choices[ index ];
			if( choice != null && choice.prefab != null ) {
				// Reads the default prefab of the choice, not a character-specific one; the name
				// is uppercased before it is used as the localization key.
				DinosaurActor dino = choice.prefab.GetComponent<DinosaurActor>();
				if( dino != null ) {
					string dinoName = dino.DinoName.ToUpper();
					string localizedName = Localization.LT( dinoName );
					DisplayTextStoryAction.SetStoryParameter( parameterIndex, localizedName );
				}
			}
		}
	}
}
