// Stand-in for the CalmCentral Communicator: registers users by unique name and the channels they listen to.
using System.Collections.Generic;

namespace CalmCentral
{
    public static class Communicator
    {
        static readonly Dictionary<string, ComUser> users = new Dictionary<string, ComUser>();
        static readonly Dictionary<string, ComChannel> channels = new Dictionary<string, ComChannel>();

        public static ComUser RegisterUser(string name, IComChannelListener listener)
        {
            if (string.IsNullOrEmpty(name) || users.ContainsKey(name))
                return null;
            var user = new ComUser(name, listener);
            users[name] = user;
            return user;
        }

        public static void UnregisterUser(ComUser user)
        {
            if (user == null || !users.TryGetValue(user.Name, out ComUser known) || known != user)
                return;
            users.Remove(user.Name);
            foreach (ComChannel channel in user.Channels)
                channel.Listeners.Remove(user);
            user.Channels.Clear();
        }

        public static void ListenToChannel(ComUser user, string channelName)
        {
            if (user == null || !users.ContainsKey(user.Name))
                return;
            if (!channels.TryGetValue(channelName, out ComChannel channel))
                channels[channelName] = channel = new ComChannel(channelName);
            if (!channel.Listeners.Contains(user))
            {
                channel.Listeners.Add(user);
                user.Channels.Add(channel);
            }
        }

        public static void Reset()
        {
            users.Clear();
            channels.Clear();
        }
    }
}
