// Stand-in for the Nfc SDK's Nfc: tells listeners that the set of NFC readers changed (when the player connects or disconnects a reader).
using System;

namespace Nfc
{
    public static class Nfc
    {
        public static event Action ReadersUpdated;

        public static void UpdateReaders()
        {
            ReadersUpdated?.Invoke();
        }

        public static void Reset()
        {
            ReadersUpdated = null;
        }
    }
}
