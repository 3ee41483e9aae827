using System;
using Newtonsoft.Json.Linq;

namespace MediaMonkey_Remote_Library.Communication.Client
{
    public class RemoteClient
    {
        public RemoteClient(string id, Permissions permissions)
        {
            Id = id;
            Permissions = permissions;
        }

        /// <summary>
        /// The client's uuid, or its IP when it sent none.
        /// </summary>
        public string Id { get; private set; }

        public DateTime LastSeen { get; set; }

        public Permissions Permissions { get; private set; }

        /// <summary>
        /// What the client reports about itself (UpdateClientInfo).
        /// </summary>
        public JObject Data { get; set; }

        /// <summary>
        /// Online while the client has sent a request within the last minute.
        /// </summary>
        public RemoteClientStatus Status => DateTime.Now.Subtract(LastSeen).TotalMinutes < 1 ? RemoteClientStatus.Online : RemoteClientStatus.Offline;
    }
}
