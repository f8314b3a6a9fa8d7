// Stand-in for the Toys NFC SDK's ToyEventData: what a scan reports to the receivers.
namespace Toys
{
    public class ToyEventData
    {
        public ToyType type;

        public ToyEventData(ToyType type)
        {
            this.type = type;
        }
    }
}
