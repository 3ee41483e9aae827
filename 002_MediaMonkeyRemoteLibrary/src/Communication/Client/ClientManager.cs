/*
 * Tracks each client that has sent a request. IncomingRequest finds or creates the client's entry
 * by key and stamps LastSeen, which RemoteClient.Status reads. SetData attaches what a client
 * reports about itself. The list is guarded by its own lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MediaMonkey_Remote_Library.Communication.Network;
using Newtonsoft.Json.Linq;

namespace MediaMonkey_Remote_Library.Communication.Client
{
    /// <summary>
    /// The clients that have sent requests, known by uuid, or by IP when they send none.
    /// </summary>
    public class ClientManager
    {
        private readonly List<RemoteClient> _clients = new List<RemoteClient>();

        public IEnumerable<RemoteClient> Clients
        {
            get
            {
                lock (_clients)
                {
                    // Returns a copy, so callers can enumerate it while requests on other threads
                    // add clients.
                    return _clients.ToArray();
                }
            }
        }

        public RemoteClient IncomingRequest(NetworkRequest req, JsonNetworkResponse resp)
        {
            var id = string.IsNullOrEmpty(req.Uuid) ? req.Source?.GetIp() ?? "" : req.Uuid;
            lock (_clients)
            {
                var client = _clients.FirstOrDefault(p => p.Id == id);
                if (client == null)
                {
                    // A client seen for the first time gets the permissions held in the settings.
                    client = new RemoteClient(id, MMRS.Instance.Settings.Permissions);
                    _clients.Add(client);
                }
                client.LastSeen = DateTime.Now;
                return client;
            }
        }

        public void SetData(string uuid, JObject json)
        {
            // Searches a snapshot; an unknown uuid is ignored and no client is created.
            var client = Clients.FirstOrDefault(p => p.Id == uuid);
            if (client != null)
            {
                client.Data = json;
            }
        }
    }
}
