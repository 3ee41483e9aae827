using Newtonsoft.Json.Linq;

namespace MediaMonkey_Remote_Library.Helpers
{
    /// <summary>
    /// An object that gives its own JSON form, which the responses send instead of Json.NET's.
    /// </summary>
    public interface IJsonSerializable
    {
        JObject GetJson();
    }
}
