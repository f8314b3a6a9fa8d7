/*
 * Swaps the material on the currently active player character when the story action runs, and can
 * undo it when the action is deinitialized. Each step goes through the global player manager to
 * find the active character, then looks for a PlayerMaterialControl in that character's children;
 * if either is missing, nothing happens. A non-empty predefinedKey overrides the per-character
 * material table.
 */
using UnityEngine;
using Toys;

public class ChangePlayerMaterialStoryAction : SimpleStoryAction
{
	[Tooltip("The character materials. One for each playable character.")]
	public CharacterMaterial[] characterMaterials;

    [Tooltip("The pre-defined material key. Setup on the character prefabs.")]
    public string predefinedKey = string.Empty;

	[Tooltip("If the material is reset at deinitialization.")]
	public bool resetAtDeinit = true;

	[System.Serializable]
	public class CharacterMaterial
	{
		[Tooltip("The toy type for the material.")]
		public ToyType toyType;

		[Tooltip("The material.")]
		public Material material;
	}

	/// <summary>
	/// Linear search that returns the material of the first entry whose toyType matches, so later
	/// entries with the same toy type are never reached; null means no entry matched.
	/// </summary>
	private Material GetCharacterMaterial( ToyType toyType )
	{
		for( int i = 0; i < characterMaterials.Length; i++ ) {
			if( characterMaterials[i].toyType == toyType ) {
				return characterMaterials[i].material;
			}
		}
		
		return null;
	}

	private PlayerManager.SpawnedCharacterInfo GetCurrentCharacter()
	{
		PlayerManager playerManager = GlobalFarmManagers.instance.playerManager;
		if( playerManager != null ) {
			return playerManager.GetCurrentActiveCharacter();
		}

		return null;
	}

	private PlayerMaterialControl GetMaterialControl( GameObject characterObj )
	{
		return characterObj.GetComponentInChildren<PlayerMaterialControl>();
	}

	public override void ExecuteAction()
	{
		base.ExecuteAction();

		PlayerManager.SpawnedCharacterInfo spawnedCharacter = GetCurrentCharacter();
		if( spawnedCharacter != null ) {
			PlayerMaterialControl materialControl = GetMaterialControl( spawnedCharacter.characterObject );
			if( materialControl != null ) {

                // A key set on the action wins, so characterMaterials is not consulted at all in
                // that case.
                if( !string.IsNullOrEmpty( predefinedKey ) ) {
                    materialControl.ChangeMaterial( predefinedKey );
                }
                else {
				    Material newMaterial = GetCharacterMaterial( spawnedCharacter.characterType );
				    if( newMaterial != null ) {
					    materialControl.ChangeMaterial( newMaterial );
				    }
				    else {
					    Debug.LogWarning( "Unable to find material for toy type: " + spawnedCharacter.characterType, this );
				    }
                }
			}
		}
	}

	/// <summary>
	/// The character is looked up again here, so the reset applies to whichever character is active
	/// at deinitialization; the reset happens before the base class deinitializes.
	/// </summary>
	public override void DeinitializeAction( bool reset = false )
	{
		if( resetAtDeinit ) {
			PlayerManager.SpawnedCharacterInfo spawnedCharacter = GetCurrentCharacter();
			if( spawnedCharacter != null ) {
				PlayerMaterialControl materialControl = GetMaterialControl( spawnedCharacter.characterObject );
				if( materialControl != null ) {
					materialControl.ResetMaterial();
				}
			}
		}

		base.DeinitializeAction( reset );
	}
}
