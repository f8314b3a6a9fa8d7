// Stand-in for the CalmBlue BLE SDK's BLEDevice and BLEDeviceType: a Bluetooth pen or reader the player connects.
namespace CalmBlue
{
    public enum BLEDeviceType
    {
        Pen,
        Reader
    }

    public class BLEDevice
    {
        public readonly BLEDeviceType DeviceType;
        public readonly string Name;
        public bool IsConnected { get; internal set; }

        public BLEDevice(BLEDeviceType deviceType, string name)
        {
            DeviceType = deviceType;
            Name = name;
        }
    }
}
