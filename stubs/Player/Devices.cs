// Stand-in for the devices of the player's tablet that the input script drives: NFC toy scans, Bluetooth pens and readers.
using System;
using System.Text.Json;
using CalmBlue;
using Toys;

namespace Player
{
    static class Devices
    {
        internal static void Register()
        {
            PlayerRun.Devices["nfc"] = e => ToyEventManager.Scan(Enum.Parse<ToyType>(e.GetProperty("nfc").GetString()));
            PlayerRun.Devices["device"] = Device;
        }

        internal static void Reset()
        {
            ToyEventManager.Reset();
            BLE.Reset();
            Nfc.Nfc.Reset();
            CalmCentral.Communicator.Reset();
            CalmAndroid.AndroidOBB.Reset();
        }

        static void Device(JsonElement e)
        {
            var type = Enum.Parse<BLEDeviceType>(e.GetProperty("device").GetString());
            string name = e.TryGetProperty("name", out JsonElement n) ? n.GetString() : type.ToString();
            if (!e.TryGetProperty("connected", out JsonElement connected) || connected.GetBoolean())
                BLE.Connect(type, name);
            else
                BLE.Disconnect(type, name);
            if (type == BLEDeviceType.Reader)
                Nfc.Nfc.UpdateReaders();
        }
    }
}
