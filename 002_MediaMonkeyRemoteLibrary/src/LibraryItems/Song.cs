/*
 * Turns rows of the Songs table into song nodes, and offers helpers that other views use to list
 * and count songs by a WHERE clause. As a view of its own, an ID names a single song: GetItems,
 * GetItemCount and GetSdbList query that one ID, and GetSongIds returns the ID itself. Callers of
 * GetSongs and GetSongCount pass the clause including its WHERE keyword, as Rating does.
 */
using System.Collections.Generic;
using System.Linq;
using MediaMonkey_Remote_Library.Enums;
using MediaMonkey_Remote_Library.Helpers;
using MediaMonkey_Remote_Library.Library;
using MediaMonkey_Remote_Library.MediaMonkey;
using Newtonsoft.Json.Linq;
using static MediaMonkey_Remote_Library.Helpers.DbHelper;

namespace MediaMonkey_Remote_Library.LibraryItems
{
    public class Song : LibraryItemBase
    {
        public Song(Controller c) : base(c, DataType.Song)
        {

        }

        /// <summary>
        /// The row must include SongTitle, Album, AlbumArtist, Artist, SongLength, Rating and ID.
        /// SongLength is read twice, once formatted by ParseTime and once as an int, and int.Parse
        /// throws if it is not numeric.
        /// </summary>
        public static LibraryNode Create(SdbDbWrapper w)
        {
            return new LibraryNode
            {
                DataType = DataType.Song,
                Title = w.GetString("SongTitle"),
                Album = w.GetString("Album"),
                AlbumArtist = w.GetString("AlbumArtist"),
                Artist = w.GetString("Artist"),
                Length = LibraryNode.ParseTime(w.GetString("SongLength")),
                NumericLength = int.Parse(w.GetString("SongLength")),
                Rating = LibraryNode.ParseRating(w.GetString("Rating")),
                ID = w.GetString("ID")
            };
        }

        public override IEnumerable<LibraryNode> GetItems(string parentId, JObject additionalData = null)
        {
            // int.Parse throws on a non-numeric parentId before any query runs; at most one row
            // per ID is expected.
            return Db.Query("SELECT SongTitle, Album, AlbumArtist, Artist, SongLength, Rating, ID FROM Songs WHERE ID = " + int.Parse(parentId)).Select(Create);
        }

        public override int GetItemCount(string parentId, JObject additionalData = null)
        {
            return Db.Count("SELECT COUNT(1) FROM Songs WHERE ID = " + int.Parse(parentId));
        }

        public override SongsDB.SDBSongList GetSdbList(string parentId, JObject additionalData = null)
        {
            return Db.QueryTrackList("ID = " + int.Parse(parentId));
        }

        public override IEnumerable<string> GetSongIds(string parentId, JObject additionalData = null)
        {
            // Returns the ID unchanged, without checking that the song exists.
            yield return parentId;
        }

        /// <summary>
        /// where must carry its own WHERE keyword, or be empty. The default order is disc and then
        /// numeric track number.
        /// </summary>
        public static IEnumerable<LibraryNode> GetSongs(DbHelper db, string where, string orderby = "DiscNumber, CAST(TrackNumber as INTEGER)")
        {
            return db.Query("SELECT SongTitle, Album, AlbumArtist, Artist, SongLength, Rating, ID FROM Songs " + where + " ORDER BY " + orderby).Select(Create);
        }

        public static int GetSongCount(DbHelper db, string where)
        {
            return db.Count("SELECT COUNT(1) FROM Songs " + where);
        }

    }
}
