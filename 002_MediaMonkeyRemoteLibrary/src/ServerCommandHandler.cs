/*
 * Pairs a server command with a callback that takes a network request, and tags the pair with a
 * short random ID.
 */
using MediaMonkey_Remote_Library.Communication;
using System.Linq;
using System;
using static MediaMonkey_Remote_Library.Communication.Network.NetworkRequest;

namespace MediaMonkey_Remote_Library
{
    public class ServerCommandHandler
    {
        public ServerCommand Command { get; set; }
        public string ID { get; set; }
        public Action<Communication.Network.NetworkRequest> Callback { get; set; }

        public ServerCommandHandler(ServerCommand cmd, Action<Communication.Network.NetworkRequest> callback)
        {
            Command = cmd;
            Callback = callback;
            // Keeps the first six letters or digits of a new GUID's text, which come from its
            // first hex group; "3f2a9c1b-…" gives "3f2a9c". Such a short ID can repeat.
            this.ID = new string(Guid.NewGuid().ToString().Where(char.IsLetterOrDigit).Take(6).ToArray());
        }
    }
}
