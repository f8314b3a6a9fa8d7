// Stand-in for the CalmCentral communicator's IComChannelListener: what a user implements to receive channel messages.
namespace CalmCentral
{
    public interface IComChannelListener
    {
        void OnComMessageReceived(ComChannel channel, ComUser sender, int messageID, object[] args);
        void OnComMessageReceived(ComChannel channel, ComUser sender, string messageName, object[] args);
    }
}
