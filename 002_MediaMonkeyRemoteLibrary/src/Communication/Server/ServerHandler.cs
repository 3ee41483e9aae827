/*
 * Starts, stops and restarts the server's listeners on the port from the settings.
 * StartListenServers opens a TCP server and records the outcome in TcpStatus. It then binds a UDP
 * socket on the same port, served by a background thread that answers each datagram with a JSON
 * description of the server. A failure of either is logged, and the other is still attempted.
 * ServerStatusChanged fires at the end of a start, so views such as RemoteStatus refresh. The UDP
 * answer is cached until InvalidateAutoDetectCache clears it.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using MediaMonkey_Remote_Library.Communication.Helpers;
using Newtonsoft.Json.Linq;
using NLog;

namespace MediaMonkey_Remote_Library.Communication.Server
{
    /// <summary>
    /// Runs the listeners on the port of the settings: the TCP server for requests, and a UDP
    /// listener that answers any datagram with the auto-detect answer.
    /// </summary>
    public class ServerHandler
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        private TcpServer _tcp;
        private UdpClient _udp;
        private byte[] _autoDetectAnswer;

        public ListenerStatus TcpStatus { get; private set; } = ListenerStatus.NotStarted;

        public event Action<ServerHandler> ServerStatusChanged;

        public void StartListenServers()
        {
            var port = MMRS.Instance.Settings.Port;
            try
            {
                _tcp = new TcpServer(port);
                TcpStatus = ListenerStatus.Ok;
                logger.Info("Listening on port " + port + ".");
            }
            catch (SocketException e)
            {
                logger.Error(e, "Couldn't listen on port " + port + ".");
                // Maps the socket error to a status: AddressAlreadyInUse gives TooManyUsed,
                // AccessDenied gives AccessDenied, and any other error leaves NotStarted.
                TcpStatus = e.SocketErrorCode == SocketError.AddressAlreadyInUse ? ListenerStatus.TooManyUsed
                    : e.SocketErrorCode == SocketError.AccessDenied ? ListenerStatus.AccessDenied
                    : ListenerStatus.NotStarted;
            }

            try
            {
                _udp = new UdpClient(port);
                // The socket is passed as the thread's state, so the thread serves the socket it
                // was started with even after _udp is replaced or cleared.
                new Thread(AnswerAutoDetect) { IsBackground = true, Name = "UDP auto-detect" }.Start(_udp);
            }
            catch (SocketException e)
            {
                logger.Error(e, "Couldn't listen for auto-detect on port " + port + ".");
            }

            ServerStatusChanged?.Invoke(this);
        }

        public void StopListenServers()
        {
            // Stopping the TCP listener and closing the UDP socket make their blocked accept and
            // receive calls throw, which ends those threads.
            _tcp?.Kill();
            _tcp = null;
            _udp?.Close();
            _udp = null;
            TcpStatus = ListenerStatus.NotStarted;
        }

        public void RestartListenServers()
        {
            // Stopping first frees the port before it is bound again.
            StopListenServers();
            StartListenServers();
        }

        /// <summary>
        /// The auto-detect answer is built again at the next datagram, e.g. after the server's
        /// name changed.
        /// </summary>
        public void InvalidateAutoDetectCache()
        {
            _autoDetectAnswer = null;
        }

        private void AnswerAutoDetect(object state)
        {
            var udp = (UdpClient)state;
            try
            {
                while (true)
                {
                    // Receive fills in the sender, so the answer goes back to whoever sent the
                    // datagram; the datagram's content is not read.
                    var sender = new IPEndPoint(IPAddress.Any, 0);
                    udp.Receive(ref sender);
                    // Built on the first datagram after a start or invalidation, then reused.
                    var answer = _autoDetectAnswer ?? (_autoDetectAnswer = CreateAutoDetectAnswer());
                    udp.Send(answer, answer.Length, sender);
                }
            }
            catch (Exception e)
            {
                // Reached when StopListenServers closes the socket, or on any other socket error;
                // the thread then ends.
                logger.Debug("Stopped auto-detect: " + e.Message);
            }
        }

        private static byte[] CreateAutoDetectAnswer()
        {
            var settings = MMRS.Instance.Settings;
            // One line of JSON with name, port, ip (all IPv4 addresses joined by commas), v, cv
            // and uuid.
            return Encoding.UTF8.GetBytes(new JObject
            {
                ["name"] = settings.ServerName,
                ["port"] = settings.Port,
                ["ip"] = string.Join(",", IPHelper.GetIPv4Addresses()),
                ["v"] = MMRS.Version,
                ["cv"] = MMRS.CommunicationVersion,
                ["uuid"] = settings.UniqueId
            }.ToString(Newtonsoft.Json.Formatting.None));
        }
    }
}
