/*
 * Gives its object a fresh default customization on Awake, after making sure the item table is
 * loaded.
 */
using UnityEngine;

public class CustomizeDataHolder : MonoBehaviour {

    private CustomizeData customizeData;

    public CustomizeData Data {
        get {
            return customizeData;
        }
        internal set {
            customizeData = value;
        }
    }

    void Awake() {
        CustomizeItems.Load();
        customizeData = new CustomizeData();
        Data = customizeData;
    }
}
