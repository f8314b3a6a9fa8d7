// Stand-in for the CalmBlue BLE SDK's BLE: the devices the player's input script connects and disconnects, and their events.
using System;
using System.Collections.Generic;

namespace CalmBlue
{
    public static class BLE
    {
        static readonly List<BLEDevice> devices = new List<BLEDevice>();

        public static event Action<BLEDevice> DeviceDetected;
        public static event Action<BLEDevice> DeviceConnected;
        public static event Action<BLEDevice> DeviceDisconnected;
        public static event Action<BLEDevice> DeviceRemoved;

        public static BLEDevice[] GetDeviceList()
        {
            return devices.ToArray();
        }

        static BLEDevice Find(BLEDeviceType type, string name)
        {
            return devices.Find(d => d.DeviceType == type && d.Name == name);
        }

        public static BLEDevice Connect(BLEDeviceType type, string name)
        {
            BLEDevice device = Find(type, name);
            if (device == null)
            {
                device = new BLEDevice(type, name);
                devices.Add(device);
                DeviceDetected?.Invoke(device);
            }
            if (!device.IsConnected)
            {
                device.IsConnected = true;
                DeviceConnected?.Invoke(device);
            }
            return device;
        }

        public static BLEDevice Disconnect(BLEDeviceType type, string name)
        {
            BLEDevice device = Find(type, name);
            if (device != null && device.IsConnected)
            {
                device.IsConnected = false;
                DeviceDisconnected?.Invoke(device);
            }
            return device;
        }

        public static void Reset()
        {
            devices.Clear();
            DeviceDetected = DeviceConnected = DeviceDisconnected = DeviceRemoved = null;
        }
    }
}
