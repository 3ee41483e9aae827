using System;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NLog;

namespace MediaMonkey_Remote_Library.Communication.Network
{
    /// <summary>
    /// One request of a client: a JSON object on one line. Every key that is not a property here
    /// lands in Json.
    /// </summary>
    public class NetworkRequest
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// What the server asks a client for in an answer ("sc"); the client answers with
        /// AnswerServerCommand.
        /// </summary>
        public enum ServerCommand
        {
            SendClientInfo = 1
        }

        private bool _parsed;

        [JsonProperty("c")]
        public Commands Command { get; set; }

        [JsonProperty("cv")]
        public int CommunicationVersion { get; set; }

        [JsonProperty("av")]
        public int AppVersion { get; set; }

        [JsonProperty("a")]
        public string[] Arguments { get; set; } = new string[0];

        [JsonProperty("uuid")]
        public string Uuid { get; set; }

        /// <summary>
        /// The answer carries the player's status too.
        /// </summary>
        [JsonProperty("ns")]
        public bool RequestNewStatus { get; set; }

        /// <summary>
        /// The request is carried out and nothing is sent back.
        /// </summary>
        [JsonProperty("nr")]
        public bool NeedsNoReply { get; set; }

        [JsonExtensionData]
        public JObject Json { get; set; } = new JObject();

        /// <summary>
        /// Parsed, with a command that is not one of the old ones.
        /// </summary>
        [JsonIgnore]
        public bool Valid => _parsed && Command != Commands.LoadAlbumCover && Command != Commands.LoadFolderCover;

        [JsonIgnore]
        public bool Finished { get; set; }

        [JsonIgnore]
        public DateTime ReceptionTime { get; set; }

        [JsonIgnore]
        public ISource Source { get; set; }

        [JsonIgnore]
        public int RequestLength { get; set; }

        [JsonIgnore]
        public int ArgumentCount => Arguments?.Length ?? 0;

        /// <summary>
        /// Never throws: text that is not a request gives an invalid one.
        /// </summary>
        public static NetworkRequest Deserialize(string text)
        {
            NetworkRequest req;
            try
            {
                req = JsonConvert.DeserializeObject<NetworkRequest>(text) ?? new NetworkRequest();
                req._parsed = true;
            }
            catch (Exception e)
            {
                logger.Warn("Couldn't read request: " + e.Message);
                req = new NetworkRequest();
            }
            req.RequestLength = Encoding.UTF8.GetByteCount(text ?? "");
            return req;
        }

        public int GetArgumentAsInt(int index)
        {
            return int.Parse(Arguments[index]);
        }

        public void ReplyError(string message)
        {
            Reply(NetworkStatus.Error, message);
        }

        public void ReplyInvalid()
        {
            ReplyInvalid("Invalid request.");
        }

        public void ReplyInvalid(string message)
        {
            Reply(NetworkStatus.Invalid, message);
        }

        /// <summary>
        /// Tells the client to update; the number goes back in "cv".
        /// </summary>
        public void ReplyClientOutOfDate(int version)
        {
            var resp = JsonNetworkResponse.Create(this);
            resp.SetJson("cv", version);
            resp.Status = NetworkStatus.ClientOutOfDate;
            resp.SetMessage("Client out of date. Please update it.");
            resp.Reply();
        }

        public void ReplyNoMediaMonkey()
        {
            Reply(NetworkStatus.NoMediaMonkey, "MediaMonkey is not running or not reachable.");
        }

        private void Reply(NetworkStatus status, string message)
        {
            var resp = JsonNetworkResponse.Create(this);
            resp.Status = status;
            resp.SetMessage(message);
            resp.Reply();
        }

        public override string ToString()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}
