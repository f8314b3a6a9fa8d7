/*
 * Equips customization items onto a character's CharacterEquip. InitializeAction picks the target,
 * using the active player's CharacterEquip when playerEquipment is set, and logs warnings for
 * missing setup. ExecuteAction then copies every non-null item equipped on copyEquipment, equips
 * each item listed in equipItemIDs, and reloads the target.
 */
using UnityEngine;

public class EquipStoryAction : SimpleStoryAction
{
	public bool playerEquipment;
	public CharacterEquip equipment;
	public int[] equipItemIDs;
	public CharacterEquip copyEquipment;

	public override void InitializeAction(bool repeated)
	{
		base.InitializeAction(repeated);
		if (playerEquipment) {
			PlayerManager.SpawnedCharacterInfo current;

			current = GlobalFarmManagers.instance.playerManager.GetCurrentActiveCharacter();
			if (current != null)
				equipment = current.characterObject.GetComponentInChildren<CharacterEquip>();
		}
		if (equipment == null) {
			Debug.LogWarning("EquipStoryAction requires equipment set up!", this);
		}
		if (copyEquipment == null && equipItemIDs.Length == 0) {
			Debug.LogWarning("EquipStoryAction doesn't equip anything right now.", this);
		}
	}

	public override void ExecuteAction()
	{
		base.ExecuteAction();
		if (equipment != null) {
			// Reload runs first when ToyCustomize is null, so the EquipItem calls below have a
			// ToyCustomize to use.
			if (equipment.ToyCustomize == null)
				equipment.Reload();

			if (copyEquipment != null) {
				CustomizeItems.Item[] items;
				items = copyEquipment.ToyCustomize.GetEquippedItems();

				for (int i = 0; i < items.Length; ++i) {
					if (items[i] != null)
						equipment.ToyCustomize.EquipItem(items[i]);
				}
			}
			// These IDs are equipped after the copied items.
			for (int i = 0; i < equipItemIDs.Length; ++i) {
				equipment.ToyCustomize.EquipItem(CustomizeItems.GetItem(equipItemIDs[i]));
			}
			equipment.Reload();
		}
	}
}
