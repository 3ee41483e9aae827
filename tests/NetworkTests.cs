/*
 * Covers the TCP request protocol and the server's surrounding services: how incoming lines are
 * checked for syntax, command and version; server info and the connection string; client records
 * keyed by the request's uuid; refusals when the player or a permission is missing; server
 * commands attached to answers; the UDP auto-detect reply and its cache; and a second listener
 * finding its port taken. Several tests change shared state on MMRS.Instance, namely the
 * controller's SDBA, permissions and the server name, and restore it in finally blocks. Every
 * class in the "server" collection talks to that same running server.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using MediaMonkey_Remote_Library.Communication;
using MediaMonkey_Remote_Library.Communication.Server;
using Newtonsoft.Json.Linq;
using Xunit;
using static MediaMonkey_Remote_Library.Communication.Network.NetworkRequest;

namespace MediaMonkey_Remote_Library.Tests
{
    [Collection("server")]
    public class NetworkTests
    {
        private readonly ServerFixture _server;

        public NetworkTests(ServerFixture server)
        {
            _server = server;
        }

        [Fact]
        public void RequestOverTcpGetsItsAnswer()
        {
            // GetVersion answers with its own command number in "c", and "d" holds "12", the same
            // value the "cv" cases below accept.
            var answer = _server.AskOk(Commands.GetVersion);

            Assert.Equal((int)Commands.GetVersion, (int)answer["c"]);
            Assert.Equal("12", (string)answer["d"]);
        }

        /// <summary>
        /// Raw lines skip the fixture's defaults, so no uuid is added and "cv" is exactly what is
        /// written. Unparseable text gives Invalid, command 999 gives InvalidCommand, cv 9 gives
        /// ClientOutOfDate and cv 13 gives Invalid. Command 43 is refused as ClientOutOfDate even
        /// at cv 12.
        /// </summary>
        [Theory]
        [InlineData("this is not json", NetworkStatus.Invalid)]
        [InlineData("{\"c\": 999, \"cv\": 12}", NetworkStatus.InvalidCommand)]
        [InlineData("{\"c\": 43, \"cv\": 12}", NetworkStatus.ClientOutOfDate)]
        [InlineData("{\"c\": 31, \"cv\": 9}", NetworkStatus.ClientOutOfDate)]
        [InlineData("{\"c\": 31, \"cv\": 13}", NetworkStatus.Invalid)]
        public void BadRequestsAreRefused(string line, NetworkStatus expected)
        {
            Assert.Equal((int)expected, (int)_server.AskRaw(line)["s"]);
        }

        [Fact]
        public void ServerTellsHowToReachIt()
        {
            var info = _server.AskOk(Commands.GetServerInfo)["d"];
            // The uuid reported is the one stored in settings. "sDesc" counts the granted
            // permissions out of the total, and all four are granted here.
            Assert.Equal(MMRS.Instance.Settings.UniqueId, (string)info["uuid"]);
            Assert.Equal("4 / 4 permissions", (string)info["sDesc"]);
            // The connection string ends with the port the fixture wrote into settings.json.
            Assert.EndsWith(":" + _server.Port, (string)_server.AskOk(Commands.GetConnectionString)["d"]);
        }

        [Fact]
        public void ClientIsKnownByItsUuidAndKeepsWhatItReports()
        {
            // No uuid is given, so the fixture's default "test-phone" identifies the client whose
            // record takes the reported name.
            _server.AskOk(new JObject { ["c"] = (int)Commands.UpdateClientInfo, ["name"] = "Pixel" });

            // Single requires exactly one record for that uuid, although every earlier request
            // came from it, so repeated requests don't create duplicate clients.
            var client = MMRS.Instance.Clients.Clients.Single(p => p.Id == "test-phone");
            Assert.Equal("Pixel", (string)client.Data["name"]);
            Assert.True(MMRS.Instance.Stats.ConnectedClients >= 1);
        }

        [Fact]
        public void WithoutThePlayerCommandsThatNeedItAreRefused()
        {
            var controller = MMRS.Instance.Controller;
            // With SDBA cleared, GetStatus is refused with NoMediaMonkey, while GetServerInfo
            // still answers Ok.
            controller.SDBA = null;
            try
            {
                Assert.Equal((int)NetworkStatus.NoMediaMonkey, (int)_server.Ask(Commands.GetStatus)["s"]);
                _server.AskOk(Commands.GetServerInfo);
            }
            finally
            {
                // The fixture's player is put back even when an assertion fails; otherwise later
                // tests in the collection would be refused too.
                controller.SDBA = _server.Player;
            }
        }

        [Fact]
        public void CommandWithoutPermissionIsRefused()
        {
            var permissions = MMRS.Instance.Settings.Permissions;
            // Turning off Control makes Play answer InvalidElevation, and GetPermissions then
            // reports each permission as a boolean property, three of them still true.
            permissions.Control = false;
            try
            {
                Assert.Equal((int)NetworkStatus.InvalidElevation, (int)_server.Ask(Commands.Play)["s"]);
                Assert.Equal(3, (int)_server.AskOk(Commands.GetPermissions)["d"].Value<JObject>().Properties().Count(p => (bool)p.Value));
            }
            finally
            {
                // Control is restored in finally so later Play requests are accepted again.
                permissions.Control = true;
            }
        }

        [Fact]
        public void ServerCommandIsAskedForAndAnswered()
        {
            JObject answered = null;
            // The handler pairs a server command with a callback that receives the client's
            // answering request.
            var handler = new ServerCommandHandler(ServerCommand.SendClientInfo, req => answered = req.Json);
            // After queuing, the next answer to any request carries the command under "sc", with
            // an "id" the client must echo back.
            MMRS.Instance.Translator.SendServerCommand(handler);

            var asked = (JObject)_server.AskOk(Commands.GetVersion)["sc"];
            Assert.Equal((int)ServerCommand.SendClientInfo, (int)asked["c"]);

            // AnswerServerCommand matches "scid" to the queued command and hands the whole request
            // to the callback, so "model" arrives in req.Json.
            _server.AskOk(new JObject { ["c"] = (int)Commands.AnswerServerCommand, ["scid"] = (string)asked["id"], ["model"] = "phone" });
            Assert.Equal("phone", (string)answered["model"]);
            // Once answered, the command is no longer attached to answers.
            Assert.Null(_server.AskOk(Commands.GetVersion)["sc"]);
        }

        [Fact]
        public void AutoDetectAnswerIsKeptUntilInvalidated()
        {
            var settings = MMRS.Instance.Settings;
            var name = settings.ServerName;
            Assert.Equal(name, (string)AutoDetect()["name"]);
            Assert.Equal(_server.Port, (int)AutoDetect()["port"]);

            settings.ServerName = "Living room";
            try
            {
                // A changed name alone leaves the reply as before: the cached answer is served
                // until InvalidateAutoDetectCache is called.
                Assert.Equal(name, (string)AutoDetect()["name"]);
                MMRS.Instance.Servers.InvalidateAutoDetectCache();
                Assert.Equal("Living room", (string)AutoDetect()["name"]);
            }
            finally
            {
                settings.ServerName = name;
                // Restoring the name needs a second invalidation, or the cached "Living room"
                // reply would outlive this test.
                MMRS.Instance.Servers.InvalidateAutoDetectCache();
            }
        }

        [Fact]
        public void SecondServerOnTheTakenPortReportsTooManyUsed()
        {
            // A new ServerHandler reads the same settings and therefore tries the port the running
            // server already holds.
            var second = new ServerHandler();
            // Ok is only the starting value, so the assertion passes only if the event reports
            // TooManyUsed.
            ListenerStatus reported = ListenerStatus.Ok;
            second.ServerStatusChanged += s => reported = s.TcpStatus;

            second.StartListenServers();
            // Stopping right away releases whatever the second handler did manage to open.
            second.StopListenServers();

            Assert.Equal(ListenerStatus.TooManyUsed, reported);
        }

        /// <summary>
        /// Sends a one-byte datagram to the server's port on loopback and parses the reply as UTF-8
        /// JSON. The 5-second receive timeout makes a missing reply throw a SocketException instead
        /// of hanging the test.
        /// </summary>
        private JObject AutoDetect()
        {
            using (var udp = new UdpClient())
            {
                udp.Client.ReceiveTimeout = 5000;
                udp.Send(new byte[] { 1 }, 1, new IPEndPoint(IPAddress.Loopback, _server.Port));
                var from = new IPEndPoint(IPAddress.Any, 0);
                return JObject.Parse(Encoding.UTF8.GetString(udp.Receive(ref from)));
            }
        }
    }
}
