using UnityEngine;
using Toys;

public class GenerateCharacterMaskStoryAction : SimpleStoryAction
{
	public IntStoryVariable maskVariable;
	public bool keepOriginalMask = false;

	public override void ExecuteAction()
	{
		base.ExecuteAction();
		int maskValue = 0;
		
		if (keepOriginalMask && maskVariable != null) {
			//remember the original mask
			maskValue = maskVariable.value;
		}

		//get the current characters
		PlayerManager pm = GlobalFarmManagers.instance.playerManager;
		// With no player manager or no active character, the stored value is 0, or the original
		// value without the bit filtering.
		if (pm != null) {
			//get the current mascot and indices
			PlayerManager.SpawnedCharacterInfo current;
			current = pm.GetCurrentActiveCharacter();
			if (current != null) {
				//get the index for the active mascot.
				ToyType cT = current.characterType;
				int cI = ToyHelper.GetCharacterIndex(cT);
				// There is one bit per playable character. With 4 playable characters, maxBit is
				// 15 (binary 1111).
				int maxBit = (1 << ToyHelper.PlayableCharacters.Length) - 1;

				// And the current player mask with the original,
				// to allow the duplication of the original player mask bits.
				maskValue = keepOriginalMask ? (maskValue & maxBit) : maxBit;

				// Remove the current player from the mask.
				maskValue &= ~(1 << cI);
			}
		}
		if (maskVariable != null) {
			//store the actual mask
			maskVariable.value = maskValue;
		}
	}

	/// <summary>
	/// Evaluates the errors.
	/// </summary>
	/// <returns><c>true</c> if this instance evaluate errors; otherwise, <c>false</c>.</returns>
	public override bool EvaluateErrors()
	{
		if (base.EvaluateErrors()) return true;
		return (maskVariable == null);
	}
}
