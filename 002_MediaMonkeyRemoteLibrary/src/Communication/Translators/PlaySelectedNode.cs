/*
 * Carries a played or selected library entry between client and server under the short JSON keys
 * p, t and i, and expands container entries into the songs they hold. Flatten walks depth first,
 * so an album holding songs A and B followed by a song C yields A, B, C.
 */
using System.Collections.Generic;
using System.Linq;
using MediaMonkey_Remote_Library.Library;
using Newtonsoft.Json;

namespace MediaMonkey_Remote_Library.Communication.Translators
{
    public class PlaySelectedNode
    {
        [JsonProperty("p")] public int Index { get; set; }

        [JsonProperty("t")] public Enums.DataType Type { get; set; }

        [JsonProperty("i")] public string Id { get; set; }

        [JsonIgnore]
        public bool IsLoaded
        {
            get {  return !string.IsNullOrEmpty(Id); }
        }

        public static PlaySelectedNode FromLibraryNode(LibraryNode libraryNode)
        {
            return new PlaySelectedNode()
            {
                Type = libraryNode.DataType,
                Id = libraryNode.ID,
                Index = libraryNode.Index
            };
        }

        public static List<PlaySelectedNode> Flatten(Library.Library lib, IEnumerable<PlaySelectedNode> nodes)
        {
            var ret = new List<PlaySelectedNode>();

            foreach (var n in nodes)
            {
                // Songs are kept as they are; any other type is replaced by its contents,
                // recursing until only songs remain.
                if (n.Type == Enums.DataType.Song)
                {
                    ret.Add(n);
                }
                else
                {               
                    var contained = lib.GetContents(n.Type, n.Id);
                    var children = Flatten(lib, contained.Select(FromLibraryNode));
                    ret.AddRange(children);
                }
            }

            return ret;
        }
    }
}
