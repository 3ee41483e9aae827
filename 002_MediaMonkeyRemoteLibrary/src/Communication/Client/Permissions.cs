using System.Linq;
using Newtonsoft.Json.Linq;

namespace MediaMonkey_Remote_Library.Communication.Client
{
    /// <summary>
    /// What a client may do; the values come from the settings, all granted unless the settings
    /// file says otherwise.
    /// </summary>
    public class Permissions
    {
        /// <summary>
        /// Status, library browsing, details, art.
        /// </summary>
        public bool Read { get; set; } = true;

        /// <summary>
        /// Playback, volume, the now-playing list, playing from the library, the sleep timer.
        /// </summary>
        public bool Control { get; set; } = true;

        /// <summary>
        /// Changes to the library: ratings and playlists.
        /// </summary>
        public bool Library { get; set; } = true;

        /// <summary>
        /// The computer and the player's program: power, start, kill, update.
        /// </summary>
        public bool Computer { get; set; } = true;

        private bool[] All => new[] { Read, Control, Library, Computer };

        public int Count()
        {
            return All.Length;
        }

        public int PermittedCount()
        {
            return All.Count(p => p);
        }

        public JObject GetJson()
        {
            return JObject.FromObject(this);
        }
    }
}
