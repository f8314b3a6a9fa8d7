// Stand-in for the Toys NFC SDK's IToyEventReceiver: what a subscriber to toy scans implements.
namespace Toys
{
    public interface IToyEventReceiver
    {
        void OnToyRead(ToyEventData toyData, out bool consumeEvent);
    }
}
