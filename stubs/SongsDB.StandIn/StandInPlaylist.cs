// Stands in for the player's COM server: a playlist, kept in the Playlists and PlaylistSongs tables.
using System;
using System.Linq;

namespace SongsDB.StandIn
{
    internal class StandInPlaylist : SDBPlaylist, SDBPlaylists
    {
        private readonly StandInDatabase _db;
        private readonly long _id;

        public StandInPlaylist(StandInDatabase db, long id, string title)
        {
            _db = db;
            _id = id;
            Title = title;
        }

        public string Title { get; }

        public SDBSongList Tracks => new StandInSongList(_db.QuerySongData(
            "SELECT Songs.* FROM Songs, PlaylistSongs WHERE PlaylistSongs.IDPlaylist = @p0 AND Songs.ID = PlaylistSongs.IDSong ORDER BY PlaylistSongs.SongOrder", _id));

        public SDBPlaylists ChildPlaylists => this;

        /// <summary>
        /// The number of child playlists (this object answers for its ChildPlaylists too).
        /// </summary>
        public int Count => (int)(long)_db.Query("SELECT COUNT(1) FROM Playlists WHERE ParentPlaylist = @p0", _id).Rows[0][0];

        public SDBPlaylist CreateChildPlaylist(string Title)
        {
            var rows = _db.Query("INSERT INTO Playlists (PlaylistName, ParentPlaylist, IsAutoPlaylist) VALUES (@p0, @p1, 0); SELECT last_insert_rowid()", Title, _id);
            return new StandInPlaylist(_db, (long)rows.Rows[0][0], Title);
        }

        public void AddTracks(SDBSongList Songs)
        {
            InsertTracks(int.MaxValue, Songs);
        }

        /// <summary>
        /// Inserts before the given position (past the end appends) and numbers SongOrder anew.
        /// </summary>
        public void InsertTracks(int Index, SDBSongList Songs)
        {
            lock (_db)
            {
                var ids = _db.Query("SELECT IDSong FROM PlaylistSongs WHERE IDPlaylist = @p0 ORDER BY SongOrder", _id).Rows.Select(r => r[0]).ToList();
                ids.InsertRange(Math.Min(Index, ids.Count), Enumerable.Range(0, Songs.Count).Select(i => (object)Songs[i].ID));
                _db.Query("BEGIN; DELETE FROM PlaylistSongs WHERE IDPlaylist = @p0", _id);
                for (var i = 0; i < ids.Count; i++)
                {
                    _db.Query("INSERT INTO PlaylistSongs (IDPlaylist, IDSong, SongOrder) VALUES (@p0, @p1, @p2)", _id, ids[i], i);
                }

                _db.Query("COMMIT");
            }
        }
    }
}
