// Stand-in for the CalmCentral communicator's ComUser: a registered user, its listener and the channels it listens to.
using System.Collections.Generic;

namespace CalmCentral
{
    public class ComUser
    {
        public readonly string Name;
        public readonly IComChannelListener Listener;
        internal readonly List<ComChannel> Channels = new List<ComChannel>();

        internal ComUser(string name, IComChannelListener listener)
        {
            Name = name;
            Listener = listener;
        }
    }
}
