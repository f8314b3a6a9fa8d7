/*
 * Holds one character's customization: a clamped scale, a texture index and the ids of equipped
 * items. The id array is either null or non-empty, because every removal path sets it to null when
 * nothing is left, and null is how "nothing equipped" is tested. Equipping and removal look ids up
 * in the CustomizeItems table and enforce per-type limits, and Validate repairs stored values
 * against those limits and the toy type.
 */
using UnityEngine;
using System.Collections.Generic;

public class CustomizeData {
    /// <summary>
    /// Scale range enforced by the setter and by Validate, e.g. 2 becomes 1.15 and 0.5 becomes
    /// 0.75.
    /// </summary>
    public const float MinScale = 0.75f;
    public const float MaxScale = 1.15f;
    float scale = 1f;
    int[] equippedItems;

    public CustomizeData() {
        TextureIndex = 0;
    }

    public float Scale {
        get {
            return scale;
        }
        set {
            scale = Mathf.Clamp(value, MinScale, MaxScale);
        }
    }

    public int TextureIndex { get; set; }

    public bool IsCustomized {
        get {
            // The 0.01 tolerance keeps float noise around 1 from counting; any equipped item makes
            // the data customized since the array is never left empty.
            return Mathf.Abs(1f - scale) > 0.01f || TextureIndex != 0 || equippedItems != null;
        }
    }

    /// <summary>
    /// Resolves ids to item records, skipping ids missing from the table; returns an empty array
    /// rather than null.
    /// </summary>
    public CustomizeItems.Item[] GetEquippedItems() {
        if (equippedItems == null) {
            return new CustomizeItems.Item[0];
        }

        var items = new List<CustomizeItems.Item>();
        for (int i = 0; i < equippedItems.Length; i++) {
            var item = CustomizeItems.GetItem(equippedItems[i]);
            if (item != null) {
                items.Add(item);
            }
        }
        return items.ToArray();
    }

    /// <summary>
    /// Returns the stored array itself, so changes made through it alter this data.
    /// </summary>
    public int[] GetEquippedItemIDs() {
        if (equippedItems == null) {
            return new int[0];
        }
        return equippedItems;
    }

    public void EquipItem(CustomizeItems.Item item) {
        // Need to unequip previous item with same type if:
        // - Not allowed to have more than 1 item of that tpye i.e. hats, face accessories.
        // - Already equipped maximum number of items
        //   e.g. Gloria has a max count of 2, i.e. glowball + halo
        if (equippedItems != null) {
            // Frees enough slots for the new item: with two glorias on and a max of two, 2 - 2 + 1
            // = 1, so the first gloria in the array goes; a second hat likewise replaces the
            // first.
            int maxCount = CustomizeItems.GetTypeMaxCount(item.type);
            int count = GetItemCountOfType(item.type);
            if (count >= maxCount) {
                UnequipItemsWithType(item.type, count-maxCount+1);
            }

            // Checked again because the unequip above sets the array to null when it removed the
            // only item.
            if (equippedItems != null) {
                var items = new List<int>(equippedItems);
                // An id already equipped isn't added twice.
                if (!items.Contains(item.id)) {
                    items.Add(item.id);
                    equippedItems = items.ToArray();
                }
            }
            else {
                equippedItems = new[] { item.id };
            }
        }
        else {
            equippedItems = new [] { item.id };
        }
    }

    public void ToggleEquipItem(CustomizeItems.Item item) {
        if (HasItemEquipped(item)) {
            UnequipItem(item);
        }
        else {
            EquipItem(item);
        }
    }

    public void UnequipAll() {
        equippedItems = null;
    }

    public void UnequipItem(CustomizeItems.Item item) {
        if (equippedItems == null) {
            return;
        }
        var items = new List<int>(equippedItems);
        items.Remove(item.id);
        if (items.Count > 0) {
            equippedItems = items.ToArray();
        }
        else {
            equippedItems = null;
        }
    }

    /// <summary>
    /// Removes the first count items of the given type in array order. Ids missing from the item
    /// table are dropped as well, whatever the count.
    /// </summary>
    public void UnequipItemsWithType(string type, int count) {
        if (equippedItems == null || count <= 0) {
            return;
        }
        var items = new List<int>();
        for (int i = 0; i < equippedItems.Length; i++) {
            var item = CustomizeItems.GetItem(equippedItems[i]);
            if (item != null) {
                if (count > 0 && item.type == type) {
                    count--;
                }
                else {
                    items.Add(item.id);
                }
            }
        }
        if (items.Count > 0) {
            equippedItems = items.ToArray();
        }
        else {
            equippedItems = null;
        }
    }

    /// <summary>
    /// Keeps only ids found in the table that the toy type may use.
    /// </summary>
    public void UnequipUneligibleItems(string toyType) {
        if (equippedItems == null) {
            return;
        }
        var items = new List<int>();
        for (int i = 0; i < equippedItems.Length; i++) {
            var item = CustomizeItems.GetItem(equippedItems[i]);
            if (item != null && item.CanToyUseItem(toyType)) {
                items.Add(item.id);
            }
        }
        if (items.Count > 0) {
            equippedItems = items.ToArray();
        }
        else {
            equippedItems = null;
        }
    }

    public bool HasItemEquipped(CustomizeItems.Item item) {
        if (equippedItems == null) {
            return false;
        }
        for (int i = 0; i < equippedItems.Length; i++) {
            if (equippedItems[i] == item.id) {
                return true;
            }
        }
        return false;
    }

    public int GetItemEquippedCount() {
        return equippedItems != null ? equippedItems.Length : 0;
    }

    /// <summary>
    /// Ids missing from the table aren't counted.
    /// </summary>
    public int GetItemCountOfType(string type) {
        if (equippedItems == null) {
            return 0;
        }
        int result = 0;
        for (int i = 0; i < equippedItems.Length; i++) {
            var item = CustomizeItems.GetItem(equippedItems[i]);
            if (item != null && item.type == type) {
                result++;
            }
        }
        return result;
    }

    /// <summary>
    /// Repairs stored values: clamps scale and texture index, trims each type to exactly its
    /// maximum (count - max, so three glorias lose one, whereas EquipItem frees one more for the
    /// newcomer), then drops items the toy can't use.
    /// </summary>
    public void Validate(string toyType) {
        scale = Mathf.Clamp(scale, MinScale, MaxScale);
        TextureIndex = Mathf.Clamp(TextureIndex, 0, 255);

        if (equippedItems != null) {
            // itemTypes and itemTypeMaxCount are read by the same index, so they must stay
            // aligned.
            for (int i = 0; i < CustomizeItems.itemTypes.Length; i++) {
                var itemType = CustomizeItems.itemTypes[i];
                int maxCount = CustomizeItems.itemTypeMaxCount[i];
                int count = GetItemCountOfType(itemType);
                if (count > maxCount) {
                    UnequipItemsWithType(itemType, count - maxCount);
                }
            }

            UnequipUneligibleItems(toyType);
        }
    }
}
