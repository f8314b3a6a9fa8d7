/*
 * Shows a short-lived status icon when the first pen or reader connects and when the last one of
 * that type disconnects or is removed. Connected devices are kept per type in two lists, so only
 * changes between none and some produce an icon. Icons sit in a row of slots. A new icon for a
 * type first retires that type's old icon, and an icon that is destroyed calls RemoveIcon to free
 * its slot.
 */
using CalmBlue;
using UnityEngine;
using System.Collections.Generic;

public class DeviceEvents : MonoBehaviour
{
    [System.Serializable]
    public class DeviceSprites
    {
        public BLEDeviceType deviceType;
        public Sprite connectedSprite;
        public Sprite disconnectedSprite;
    }

    public DeviceSprites[] deviceSprites;
    public GameObject statusIconPrefab;
    public float iconSpacing = 120f;
    public float iconSpawnYOffset = 120f;

    /// <summary>
    /// A null entry is a free slot, and an icon's x position is its index times iconSpacing.
    /// </summary>
    private List<DeviceStatusIcon> iconSpots = new List<DeviceStatusIcon>();
    private List<BLEDevice> connectedPens = new List<BLEDevice>();
    private List<BLEDevice> connectedReaders = new List<BLEDevice>();

    void OnEnable()
    {
        BLE.DeviceConnected += BLE_DeviceConnected;
        BLE.DeviceDisconnected += BLE_DeviceDisconnected;
        // Removal uses the disconnect handler, so a removed device also counts toward the
        // last-device check.
        BLE.DeviceRemoved += BLE_DeviceDisconnected;
    }

    void OnDisable()
    {
        BLE.DeviceConnected -= BLE_DeviceConnected;
        BLE.DeviceDisconnected -= BLE_DeviceDisconnected;
        BLE.DeviceRemoved -= BLE_DeviceDisconnected;
    }
	
	private void DisplayStatusSprite(BLEDeviceType type, Sprite sprite) {
        // Remove any previous icons of the same type.
        for( int i = 0; i < iconSpots.Count; i ++ ) {
            // Remove only starts the old icon's slide-out, so its slot is nulled now. The new icon
            // may reuse this index, and the old icon's later RemoveIcon call then matches nothing
            // and leaves the new one in place.
            if( iconSpots[i] != null && iconSpots[i].DeviceType == type ) {
                iconSpots[i].Remove();
                iconSpots[i] = null;
            }
        }

        int freeSlot = GetEmptySlotIndex();

        // Align icons by spacing around current slots
        GameObject go = Instantiate(statusIconPrefab);
        go.transform.parent = transform;
        // The icon starts below its target so it can slide up; for example, slot 2 with the
        // default values starts at (240, -120) and rises to (240, 0).
        go.transform.localPosition = new Vector3(iconSpacing * freeSlot, -iconSpawnYOffset, 0f);
        go.transform.localRotation = Quaternion.identity;
        go.transform.localScale = Vector3.one;

        Vector3 desiredPos = new Vector3(iconSpacing * freeSlot, 0f, 0f);
        DeviceStatusIcon deviceIcon = go.GetComponent<DeviceStatusIcon>();
        // If the prefab has no DeviceStatusIcon, the slot stays null and is handed out again. Init
        // reads the position set above as the start of the slide.
        if( deviceIcon != null ) {
            deviceIcon.Init(this, type, desiredPos);
            iconSpots[freeSlot] = deviceIcon;
        }

        SpriteRenderer spRend = go.GetComponent<SpriteRenderer>();
        if (spRend != null)
        {
            spRend.sprite = sprite;
        }
    }

    int GetEmptySlotIndex() {
        for( int i = 0; i < iconSpots.Count; i ++ ) {
            if( iconSpots[i] == null ) {
                return i;
            }
        }

        int addIndex = iconSpots.Count;
        iconSpots.Add(null);

        return addIndex;
    }

    private void BLE_DeviceConnected(BLEDevice device) {
        BLEDeviceType deviceType = device.DeviceType;
        bool isFirstDevice = false;

        if(deviceType == BLEDeviceType.Pen) {
            // Checked before adding, so only the first pen shows the connected sprite. Device
            // types other than Pen and Reader show nothing.
            isFirstDevice = connectedPens.Count == 0;
            connectedPens.Add(device);
        }
        else if(deviceType == BLEDeviceType.Reader) {
            isFirstDevice = connectedReaders.Count == 0;
            connectedReaders.Add(device);
        }

        if(isFirstDevice) {
            DeviceSprites deviceSprites = GetDeviceSprites(device.DeviceType);
            if (deviceSprites != null)
            {
                DisplayStatusSprite(device.DeviceType, deviceSprites.connectedSprite);
            }
        }
    }

    private void BLE_DeviceDisconnected(BLEDevice device) {
        // Captured before removal, so a device that was never tracked, removed while its list is
        // already empty, shows no disconnected sprite.
        bool hadPens = connectedPens.Count > 0;
        bool hadReaders = connectedReaders.Count > 0;

        connectedPens.Remove(device);
        connectedReaders.Remove(device);

        BLEDeviceType deviceType = device.DeviceType;
        bool isLastDevice = false;

        if(deviceType == BLEDeviceType.Pen) {
            isLastDevice = connectedPens.Count == 0 && hadPens;
        }
        else if(deviceType == BLEDeviceType.Reader) {
            isLastDevice = connectedReaders.Count == 0 && hadReaders;
        }

        if(isLastDevice) {
            DeviceSprites deviceSprites = GetDeviceSprites(device.DeviceType);
            if (deviceSprites != null)
            {
                DisplayStatusSprite(device.DeviceType, deviceSprites.disconnectedSprite);
            }
        }
    }

    private DeviceSprites GetDeviceSprites(BLEDeviceType type)
    {
        if (deviceSprites != null)
        {
            for(int i = 0; i < deviceSprites.Length; i ++)
            {
                if (deviceSprites[i].deviceType == type)
                {
                    return deviceSprites[i];
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Compares by reference rather than Unity's overloaded equality, and clears only the first
    /// slot holding this exact icon.
    /// </summary>
    public void RemoveIcon(DeviceStatusIcon icon) {
        for(int i = 0; i < iconSpots.Count; i ++) {
            if(ReferenceEquals(iconSpots[i], icon)) {
                iconSpots[i] = null;
                break;
            }
        }
    }
}
