using MediaMonkey_Remote_Library.Library;

namespace MediaMonkey_Remote_Library.Plugins
{
    public static class MiniLyrics
    {
        /// <summary>
        /// The lyrics the player holds for the track; empty when there are none.
        /// </summary>
        public static string GetLyrics(string songId)
        {
            return SDBLibrary.GetSongDataObjectFromSongID(MMRS.Instance.Controller, songId)?.Lyrics ?? "";
        }
    }
}
