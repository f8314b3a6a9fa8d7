// Stand-in for the CalmCentral communicator's ComChannel: a named channel and the users listening to it.
using System.Collections.Generic;

namespace CalmCentral
{
    public class ComChannel
    {
        public readonly string Name;
        internal readonly List<ComUser> Listeners = new List<ComUser>();

        internal ComChannel(string name)
        {
            Name = name;
        }
    }
}
