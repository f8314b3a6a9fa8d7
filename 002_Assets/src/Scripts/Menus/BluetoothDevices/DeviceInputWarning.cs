/*
 * Opens or closes a warning window according to device state, which is re-checked on the frame
 * after any BLE device event, NFC reader update or message on the NFC channel. Each of those only
 * sets timeToUpdate, and Update runs UpdateDeviceState at most once per frame however many events
 * arrived. The channel listener is registered in Awake and unregistered in OnDestroy, while the
 * event handlers are attached only while the component is enabled.
 */
using CalmBlue;
using CalmCentral;
using Nfc;
using UnityEngine;

public class DeviceInputWarning : MonoBehaviour, IComChannelListener
{
    private const string COM_USER_NAME = "BST_DEVICE_WARNING";
    private const string NFC_CHANNEL_NAME = "NFC";

    public GUIWindow window;

    public GameObject[] enableOnNonMobile;
    public GameObject[] disableOnNonMobile;

    private bool hasAnyDeviceConnected;
    private bool timeToUpdate;

    /// <summary>
    /// Null when registration fails, in which case listening and unregistering are skipped.
    /// </summary>
    private ComUser user;

    void Awake()
    {
        user = Communicator.RegisterUser(COM_USER_NAME, this);
        if(user != null) {
            Communicator.ListenToChannel(user, NFC_CHANNEL_NAME);
        }

        // Runs unconditionally, so these objects are switched on and off in every build.
        for(int i = 0; i < enableOnNonMobile.Length; i ++) {
            enableOnNonMobile[i].SetActive(true);
        }

        for(int i = 0; i < disableOnNonMobile.Length; i ++) {
            disableOnNonMobile[i].SetActive(false);
        }
    }

    void OnDestroy() {
        if(user != null) {
            Communicator.UnregisterUser(user);
        }
    }

    void OnEnable()
    {
        BLE.DeviceDetected += BLE_DeviceDetected;
        BLE.DeviceRemoved += BLE_DeviceRemoved;
        BLE.DeviceConnected += BLE_DeviceConnected;
        BLE.DeviceDisconnected += BLE_DeviceDisconnected;

        Nfc.Nfc.ReadersUpdated += Nfc_ReadersUpdated;

        // Evaluates at once on enable, because events raised while the component was disabled
        // reached no handler.
        UpdateDeviceState();
    }

    void OnDisable()
    {
        BLE.DeviceDetected -= BLE_DeviceDetected;
        BLE.DeviceRemoved -= BLE_DeviceRemoved;
        BLE.DeviceConnected -= BLE_DeviceConnected;
        BLE.DeviceDisconnected -= BLE_DeviceDisconnected;

        Nfc.Nfc.ReadersUpdated -= Nfc_ReadersUpdated;
    }

    void Update()
    {
        if(timeToUpdate)
        {
            // Cleared before the update, so an event raised during it schedules another pass on
            // the next frame.
            timeToUpdate = false;
            UpdateDeviceState();
        }
    }

    private void Show()
    {
        // Opens only while no device is flagged as connected.
        if (!hasAnyDeviceConnected)
        {
            window.SetOpen(true);
        }
    }

    private void Hide()
    {
        window.SetOpen(false);
    }

    public void UpdateDeviceState()
    {
        hasAnyDeviceConnected = false;

        // Non-mobile builds need no connected device.
        hasAnyDeviceConnected = true;

        if (!hasAnyDeviceConnected)
        {
            BLEDevice[] devices = BLE.GetDeviceList();
            if(devices != null)
            {
                for(int i = 0; i < devices.Length; i ++)
                {
                    if(devices[i].IsConnected)
                    {
                        hasAnyDeviceConnected = true;
                        break;
                    }
                }
            }
        }

        // If a device is connected, hide the bluetooth warning.
        if (hasAnyDeviceConnected)
        {
            Hide();
        }
        else if (Map.CurrentArea != null)
        {
            bool hasDependencies = false;
            if (!hasDependencies)
            {
                Show();
            }
        }
    }

    private void BLE_DeviceDetected(BLEDevice device)
    {
        timeToUpdate = true;
    }

    private void BLE_DeviceRemoved(BLEDevice device)
    {
        timeToUpdate = true;
    }

    private void BLE_DeviceConnected(BLEDevice device)
    {
        timeToUpdate = true;
    }

    private void BLE_DeviceDisconnected(BLEDevice device)
    {
        timeToUpdate = true;
    }

    private void Nfc_ReadersUpdated()
    {
        timeToUpdate = true;
    }

    #region Com System

    /// <summary>
    /// Both message overloads ignore their contents and only schedule a re-evaluation.
    /// </summary>
    public void OnComMessageReceived(ComChannel channel, ComUser sender, int messageID, object[] args) {
        timeToUpdate = true;
    }

    public void OnComMessageReceived(ComChannel channel, ComUser sender, string messageName, object[] args) {
        timeToUpdate = true;
    }

    #endregion

    #region Button Press

    private void OnRestartButtonPress() {
        // Sends the player to the area keyed "start" through the global map.
        GlobalFarmManagers.instance.map.TeleportKey("start", true, false, true);
    }

    #endregion
}
