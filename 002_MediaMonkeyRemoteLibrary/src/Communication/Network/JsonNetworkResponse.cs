using System.Collections.Generic;
using System.Linq;
using System.Text;
using MediaMonkey_Remote_Library.Helpers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using static MediaMonkey_Remote_Library.Communication.Network.NetworkRequest;

namespace MediaMonkey_Remote_Library.Communication.Network
{
    /// <summary>
    /// The answer to one request: "c" the command, "s" the status, "d" the data, "m" a message,
    /// "st" the player's status, "sc" a server command, plus any key set by SetJson.
    /// </summary>
    public class JsonNetworkResponse
    {
        private readonly JObject _json = new JObject();

        public NetworkRequest Request { get; private set; }

        public NetworkStatus Status { get; set; }

        public static JsonNetworkResponse Create(NetworkRequest req)
        {
            return new JsonNetworkResponse { Request = req };
        }

        public void SetData(object data)
        {
            _json["d"] = ToJson(data);
        }

        public void SetJson(string key, object value)
        {
            _json[key] = ToJson(value);
        }

        public void SetMessage(string message)
        {
            _json["m"] = message;
        }

        public void SetError(string message)
        {
            Status = NetworkStatus.Error;
            SetMessage(message);
        }

        public void SetStatus(object status)
        {
            _json["st"] = ToJson(status);
        }

        public void AskForData(ServerCommand cmd, string id)
        {
            _json["sc"] = new JObject { ["c"] = (int)cmd, ["id"] = id };
        }

        /// <summary>
        /// Sends the answer as one line, unless the request needs no reply; either way the request
        /// is finished.
        /// </summary>
        public void Reply()
        {
            if (!Request.NeedsNoReply)
            {
                var bytes = Encoding.UTF8.GetBytes(ToString() + "\n");
                Request.Source.Send(bytes);
                MMRS.Instance.Stats.BytesSent += bytes.Length;
            }
            Request.Finished = true;
        }

        public override string ToString()
        {
            var json = new JObject { ["c"] = (int)Request.Command, ["s"] = (int)Status };
            json.Merge(_json);
            return json.ToString(Formatting.None);
        }

        private static JToken ToJson(object data)
        {
            switch (data)
            {
                case null:
                    return JValue.CreateNull();
                case IJsonSerializable item:
                    return item.GetJson();
                case IEnumerable<IJsonSerializable> items:
                    return new JArray(items.Select(p => p.GetJson()));
                default:
                    return JToken.FromObject(data);
            }
        }
    }
}
