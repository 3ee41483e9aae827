/*
 * Accepts TCP connections on a port and reads UTF-8 lines from each. Every non-blank line becomes
 * a NetworkRequest handed to the base class through OnRequestReceived, with a Connection as the
 * source that replies go to. One background thread accepts clients. Each connection gets its own
 * thread, which reads until the client closes or the socket fails. Open connections are kept in a
 * locked list, so Kill can close them along with the listener.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using MediaMonkey_Remote_Library.Communication.Network;
using NLog;

namespace MediaMonkey_Remote_Library.Communication.Server
{
    /// <summary>
    /// Listens on a TCP port; each connection sends one JSON request per UTF-8 line and gets one
    /// answer per line, and stays open.
    /// </summary>
    public class TcpServer : AServer
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        private readonly TcpListener _listener;
        /// <summary>
        /// Shared by three parties under its own lock: the accept thread adds, connection threads
        /// remove, and Kill closes and clears.
        /// </summary>
        private readonly List<TcpClient> _connections = new List<TcpClient>();

        /// <summary>
        /// Throws a SocketException when the port can't be taken.
        /// </summary>
        public TcpServer(int port)
        {
            _listener = new TcpListener(IPAddress.Any, port);
            // Start throws here if the port can't be taken, before the accept thread is started.
            _listener.Start();
            new Thread(AcceptConnections) { IsBackground = true, Name = "TCP server" }.Start();
        }

        public override void Kill()
        {
            // Stopping the listener makes the blocked AcceptTcpClient throw, which ends the accept
            // loop; closing each client ends its reading loop.
            _listener.Stop();
            lock (_connections)
            {
                _connections.ForEach(p => p.Close());
                _connections.Clear();
            }
        }

        private void AcceptConnections()
        {
            try
            {
                while (true)
                {
                    // Blocks until a client connects.
                    var client = _listener.AcceptTcpClient();
                    lock (_connections)
                    {
                        _connections.Add(client);
                    }
                    new Thread(() => Serve(client)) { IsBackground = true, Name = "TCP connection" }.Start();
                }
            }
            catch (Exception e)
            {
                logger.Debug("Stopped listening: " + e.Message);
            }
        }

        private void Serve(TcpClient client)
        {
            var connection = new Connection(client);
            try
            {
                using (var reader = new StreamReader(client.GetStream(), new UTF8Encoding(false)))
                {
                    string line;
                    // ReadLine accepts \n, \r\n or \r as a line end, and returns null once the
                    // client closes the connection.
                    while ((line = reader.ReadLine()) != null)
                    {
                        // Blank lines are skipped. Any other line, even one that is not JSON,
                        // becomes a request, which is invalid if it can't be parsed.
                        if (line.Trim().Length > 0)
                        {
                            OnRequestReceived(connection, NetworkRequest.Deserialize(line));
                        }
                    }
                }
            }
            catch (Exception e)
            {
                logger.Debug("Connection closed: " + e.Message);
            }
            // Runs after a clean close and after an error alike, so a finished connection always
            // leaves the list.
            lock (_connections)
            {
                _connections.Remove(client);
            }
            client.Close();
        }

        private class Connection : ISource
        {
            private readonly TcpClient _client;
            private readonly string _ip;

            public Connection(TcpClient client)
            {
                _client = client;
                // Read once at connect time and kept for GetIp.
                _ip = ((IPEndPoint)client.Client.RemoteEndPoint).Address.ToString();
            }

            public void Send(byte[] bytes)
            {
                // Locking the connection keeps answers written from different threads from
                // interleaving on the stream, so each answer line arrives whole.
                lock (this)
                {
                    _client.GetStream().Write(bytes, 0, bytes.Length);
                }
            }

            public string GetIp()
            {
                return _ip;
            }
        }
    }
}
