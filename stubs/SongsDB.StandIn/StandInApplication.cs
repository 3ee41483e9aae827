// Stands in for the player's COM server: the application object, which the start hands to the
// library in place of the one it gets through COM on Windows.
using System.IO;
using System.Linq;

namespace SongsDB.StandIn
{
    public class StandInApplication : SDBApplication
    {
        private static readonly string[] AudioExtensions =
        {
            ".mp3", ".ogg", ".oga", ".opus", ".flac", ".wav", ".wma", ".m4a", ".aac", ".ape", ".mpc", ".wv", ".aiff", ".aif"
        };

        private readonly StandInPlayer _player;

        /// <param name="databaseFile">The SQLite file; created with the player's tables when it has none.</param>
        /// <param name="equalizerPath">The folder of the equalizer presets (*.sde).</param>
        public StandInApplication(string databaseFile, string equalizerPath)
        {
            StandInDatabase = new StandInDatabase(this, databaseFile);
            _player = new StandInPlayer(() => OnNowPlayingModified?.Invoke());
            EqualizerPath = equalizerPath.EndsWith(Path.DirectorySeparatorChar.ToString())
                ? equalizerPath
                : equalizerPath + Path.DirectorySeparatorChar;
        }

        public event ISDBApplicationEvents_OnNowPlayingModifiedEventHandler OnNowPlayingModified;

        internal StandInDatabase StandInDatabase { get; }

        public string VersionString => "SongsDB stand-in 1.0";

        public SDBPlayer Player => _player;

        /// <summary>
        /// Nothing calls it.
        /// </summary>
        public SDBIniFile IniFile => null;

        public SDBDatabase Database => StandInDatabase;

        /// <summary>
        /// The playlist with this title; "" is the root playlist (ID 0). Null when there is none.
        /// </summary>
        public SDBPlaylist this[string Title]
        {
            get
            {
                if (Title == "")
                {
                    return new StandInPlaylist(StandInDatabase, 0, "");
                }

                return FindPlaylist("PlaylistName", Title);
            }
        }

        public bool IsRunning => true;

        public SDBSongData NewSongData => new StandInSongData(this, new string[0], new object[0]) { ID = -1, Rating = -1 };

        /// <summary>
        /// Nothing calls it.
        /// </summary>
        public SDBTools Tools => null;

        public SDBSongList NewSongList => new StandInSongList(new SDBSongData[0]);

        public string EqualizerPath { get; }

        public void ProcessMessages()
        {
        }

        /// <summary>
        /// Takes a file name or just its extension, e.g. ".mp3".
        /// </summary>
        public bool IsKnownFileType(string Filename)
        {
            return AudioExtensions.Contains(Path.GetExtension(Filename).ToLowerInvariant());
        }

        /// <summary>
        /// The playlist with this ID; 0 is the root playlist. Null when there is none.
        /// </summary>
        public SDBPlaylist get_PlaylistByID(int ID)
        {
            if (ID == 0)
            {
                return this[""];
            }

            return FindPlaylist("IDPlaylist", ID);
        }

        private SDBPlaylist FindPlaylist(string column, object value)
        {
            var rows = StandInDatabase.Query("SELECT IDPlaylist, PlaylistName FROM Playlists WHERE " + column + " = @p0", value).Rows;
            return rows.Select(r => new StandInPlaylist(StandInDatabase, (long)r[0], StandInDBIterator.AsText(r[1]))).FirstOrDefault();
        }
    }
}
