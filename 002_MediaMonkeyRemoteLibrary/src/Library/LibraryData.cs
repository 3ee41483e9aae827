/*
 * Identifies a library item by data type and id for paged content requests.
 */
using MediaMonkey_Remote_Library.Enums;
using Newtonsoft.Json.Linq;

namespace MediaMonkey_Remote_Library.Library
{
    public class LibraryData
    {
        public DataType Type { get; set; }
        public string Id { get; set; }
        public string Extra { get; set; }
    }
}
