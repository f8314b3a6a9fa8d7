// Stand-in for the Toys NFC SDK's ToyEventManager: delivers the player's "NFC scan" inputs to subscribed receivers.
using System.Collections.Generic;

namespace Toys
{
    public static class ToyEventManager
    {
        static readonly List<IToyEventReceiver> receivers = new List<IToyEventReceiver>();

        public static void SubscribeReadEvents(IToyEventReceiver receiver)
        {
            if (receiver != null && !receivers.Contains(receiver))
                receivers.Add(receiver);
        }

        public static void UnsubscribeReadEvents(IToyEventReceiver receiver)
        {
            receivers.Remove(receiver);
        }

        public static void Reset()
        {
            receivers.Clear();
        }

        public static void Scan(ToyType type)
        {
            foreach (IToyEventReceiver receiver in receivers.ToArray())
            {
                if (!receivers.Contains(receiver))
                    continue;
                receiver.OnToyRead(new ToyEventData(type), out bool consume);
                if (consume)
                    return;
            }
        }
    }
}
