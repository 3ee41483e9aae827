/*
 * Builds the shared test environment and the request helpers every test class goes through. It
 * points XDG_CONFIG_HOME at a throwaway folder, records a free loopback port in settings.json
 * before MMRS.Instance is first used, writes a few files and fills the database from the seed
 * script. Requests go out as single JSON lines over one connection, and each answer is read as the
 * next line. Calls must therefore be made one at a time. The helpers add default "cv" and "uuid"
 * values, argument arrays and the Ok check on top of AskRaw.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using MediaMonkey_Remote_Library;
using MediaMonkey_Remote_Library.Communication;
using MediaMonkey_Remote_Library.Enums;
using MediaMonkey_Remote_Library.Settings;
using Newtonsoft.Json.Linq;
using SongsDB.StandIn;
using Xunit;

namespace MediaMonkey_Remote_Library.Tests
{
    /// <summary>
    /// Starts the server the way the example does, in a private settings folder on a free port,
    /// with the player stand-in on a database seeded from data/library.sql, and keeps one TCP
    /// connection to it.
    /// </summary>
    public class ServerFixture : IDisposable
    {
        private readonly TcpClient _client;
        private readonly StreamReader _reader;

        /// <summary>
        /// A new GUID per fixture keeps separate runs from sharing a folder.
        /// </summary>
        public string Folder { get; } = Path.Combine(Path.GetTempPath(), "mmrs-tests-" + Guid.NewGuid().ToString("N"));
        public StandInApplication Player { get; }
        public int Port { get; }

        public ServerFixture()
        {
            Directory.CreateDirectory(Path.Combine(Folder, "rock"));
            Directory.CreateDirectory(Path.Combine(Folder, "presets"));
            // Set before anything writes settings, so Paths.DataFile below lands under Folder. The
            // settings test confirms this by reading this port back.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Folder);
            // Binding to port 0 makes the system pick a free port, which is read and then released
            // by stopping the probe so the server can bind it.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            // The server listens on the port written here, which the connection-string and
            // auto-detect tests check.
            File.WriteAllText(Paths.DataFile("settings.json"), "{ \"Port\": " + Port + " }");

            // A 4x4 bitmap saved as PNG is the picture beside the rock folder's track that the
            // album-art test finds.
            using (var cover = new Bitmap(4, 4))
            {
                cover.Save(Path.Combine(Folder, "rock", "cover.png"));
            }
            File.WriteAllText(Path.Combine(Folder, "rock", "come_together.mp3"), "");
            File.WriteAllText(Path.Combine(Folder, "presets", "Rock.sde"), "rock preset");

            // The player gets its database file and presets folder, and the seed then fills that
            // database.
            Player = new StandInApplication(Path.Combine(Folder, "library.db"), Path.Combine(Folder, "presets"));
            // Every {dir} in the seed becomes Folder, so stored paths point at the files created
            // above.
            var seed = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "library.sql")).Replace("{dir}", Folder);
            // Statements are split on a semicolon followed by a newline, and pieces that are only
            // whitespace are skipped.
            foreach (var statement in seed.Split(new[] { ";\n" }, StringSplitOptions.RemoveEmptyEntries).Where(p => p.Trim().Length > 0))
            {
                Player.Database.OpenSQL(statement);
            }

            // The player is attached before the client connects, so the very first request already
            // finds it.
            MMRS.Instance.Controller.SDBA = Player;
            _client = new TcpClient("127.0.0.1", Port);
            _reader = new StreamReader(_client.GetStream(), Encoding.UTF8);
        }

        /// <summary>
        /// Sends one line and reads the answer's line.
        /// </summary>
        public JObject AskRaw(string line)
        {
            // A newline ends each request, and the answer must arrive as one line; if no line
            // comes, ReadLine blocks.
            var bytes = Encoding.UTF8.GetBytes(line + "\n");
            _client.GetStream().Write(bytes, 0, bytes.Length);
            return JObject.Parse(_reader.ReadLine());
        }

        public JObject Ask(JObject request)
        {
            // Existing "cv" and "uuid" values are kept, so a test can send another version or
            // client. Otherwise the current communication version and "test-phone" are filled in,
            // changing the passed JObject in place.
            request["cv"] = request["cv"] ?? MMRS.CommunicationVersion;
            request["uuid"] = request["uuid"] ?? "test-phone";
            return AskRaw(request.ToString(Newtonsoft.Json.Formatting.None));
        }

        public JObject Ask(Commands command, params string[] arguments)
        {
            return Ask(Request(command, arguments));
        }

        public static JObject Request(Commands command, params string[] arguments)
        {
            // Arguments travel as strings in the "a" array.
            return new JObject { ["c"] = (int)command, ["a"] = new JArray(arguments) };
        }

        public JObject AskOk(Commands command, params string[] arguments)
        {
            return AskOk(Request(command, arguments));
        }

        /// <summary>
        /// Asks and checks that the answer is Ok.
        /// </summary>
        public JObject AskOk(JObject request)
        {
            var answer = Ask(request);
            // The whole answer is the failure message, so a refused request shows its status and
            // text.
            Assert.True((int)answer["s"] == (int)NetworkStatus.Ok, answer.ToString());
            return answer;
        }

        public JObject Contents(DataType type, string id, JObject additional = null)
        {
            // Always asks for the first 50 items of the node.
            return AskOk(new JObject
            {
                ["c"] = (int)Commands.GetLibraryContents,
                ["type"] = (int)type,
                ["id"] = id,
                ["start"] = 0,
                ["count"] = 50,
                ["additional"] = additional
            });
        }

        /// <summary>
        /// Plays the selected nodes (type and ID each) of the parent and answers the message.
        /// </summary>
        public string PlayNodes(DataType parentType, string parentId, params (DataType Type, string Id)[] selection)
        {
            // Each selected node becomes {t, i} and the parent {dt, id}; the answer's "m" message
            // is returned.
            return (string)AskOk(new JObject
            {
                ["c"] = (int)Commands.PlayLibraryNodes,
                ["parent"] = new JObject { ["dt"] = (int)parentType, ["id"] = parentId },
                ["selection"] = new JArray(selection.Select(p => new JObject { ["t"] = (int)p.Type, ["i"] = p.Id }))
            })["m"];
        }

        public static string[] Titles(JObject answer)
        {
            // Collects "t" from every item of the answer's "d" list, in order.
            return answer["d"].Select(p => (string)p["t"]).ToArray();
        }

        public JObject Status()
        {
            // Only the "st" object of the GetStatus answer is returned.
            return (JObject)AskOk(Commands.GetStatus)["st"];
        }

        public void Dispose()
        {
            _client.Close();
        }
    }

    /// <summary>
    /// Ties the fixture to the "server" collection, so all classes marked with it share one
    /// instance, created before the first of them runs and disposed after the last.
    /// </summary>
    [CollectionDefinition("server")]
    public class ServerCollection : ICollectionFixture<ServerFixture>
    {
    }
}
