/*
 * Lists the album artists that have songs in one genre, and hands deeper levels to the
 * GenreArtistAlbum view. IDs are "genreId" at the genre level and "genreId;artistId" for one
 * artist within it; Create builds the second form. A genre ID alone yields artists from the
 * Artists table whose name equals a song's AlbumArtist in that genre. Longer IDs go to
 * C.Library.GetContents or GetContentCount with DataType.GenreArtistAlbum. GetSongIds matches
 * songs by exact AlbumArtist, not by a LIKE pattern.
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
    public class GenreArtist : LibraryItemBase
    {
        public GenreArtist(Controller c) : base(c, DataType.GenreArtist)
        {

        }

        public static LibraryNode Create(SdbDbWrapper w, DbHelper db, string genreId)
        {
            var a = new LibraryNode
            {
                Title = w.GetString("Artist"),
                DataType = DataType.GenreArtist,
                ID = genreId + ";" + w.GetString("ID")
            };

            // Only when SendFolderData is on, this counts the distinct albums among the artist's
            // songs in the genre, which costs one extra query per artist node. Single quotes in
            // the name are doubled for the SQL literal, e.g. O'Brien becomes O''Brien.
            if (MMRS.Instance.Settings.SendFolderData)
            {
                a.Album = "Albums: " +
                    db.Count("SELECT COUNT(DISTINCT IDAlbum) FROM Songs WHERE ID IN (SELECT Songs.ID FROM Songs, GenresSongs WHERE GenresSongs.IDGenre=" + int.Parse(genreId) + " AND Songs.ID=GenresSongs.IDSong AND Songs.AlbumArtist = '" + a.Title.Replace("'", "''") + "')");
            }
            return a;
        }

        public override IEnumerable<LibraryNode> GetItems(string parentId, JObject additionalData = null)
        {
            var parts = parentId.Split(';');
            // Artists are sorted ignoring a leading "the ": substr from position 4 plus trim turns
            // "The Cure" into "Cure".
            if (parts.Length == 1)
                return Db.Query("SELECT DISTINCT ID, Artist, Albums FROM Artists WHERE Artist IN (SELECT DISTINCT Songs.AlbumArtist FROM Songs, GenresSongs WHERE GenresSongs.IDGenre=" + int.Parse(parentId) + " AND Songs.ID=GenresSongs.IDSong) ORDER BY case when Artist like 'the %' then trim(substr(Artist, 4)) else Artist end").Select(w => Create(w, Db, parts[0]));
            // Any ID with more than one part is passed on unchanged to the GenreArtistAlbum view.
            return C.Library.GetContents(DataType.GenreArtistAlbum, parentId);
        }

        public override int GetItemCount(string parentId, JObject additionalData = null)
        {
            var parts = parentId.Split(';');
            // Counts the same artist set as GetItems, without the ordering.
            if (parts.Length == 1)
                return Db.Count("SELECT COUNT(DISTINCT ID) FROM Artists WHERE Artist IN (SELECT DISTINCT Songs.AlbumArtist FROM Songs, GenresSongs WHERE GenresSongs.IDGenre=" + int.Parse(parentId) + " AND Songs.ID=GenresSongs.IDSong)");
            return C.Library.GetContentCount(DataType.GenreArtistAlbum, parentId);
        }

        public override SongsDB.SDBSongList GetSdbList(string parentId, JObject additionalData = null)
        {
            // Builds the list from the IDs that GetSongIds returns, so this also needs a two-part
            // ID.
            return SDBLibrary.GetSDBListFromSongIDs(C, GetSongIds(parentId).ToList());
        }

        public override IEnumerable<string> GetSongIds(string parentId, JObject additionalData = null)
        {
            var parts = parentId.Split(';');
            string genreId = parts[0];
            string artistId = parts[1];
            // Resolves the artist ID to its name, then selects the genre's songs whose AlbumArtist
            // equals that name exactly, with quotes doubled. Results are ordered by album, disc
            // and numeric track number.
            var artist = Db.FirstOrDefault("SELECT Artist FROM Artists WHERE ID = " + int.Parse(artistId));
            return Db.Query($"SELECT Songs.ID FROM Songs, GenresSongs WHERE GenresSongs.IDGenre={int.Parse(genreId)} AND Songs.ID=GenresSongs.IDSong AND Songs.AlbumArtist = '{artist.Replace("'", "''")}' ORDER BY Album, DiscNumber, CAST(TrackNumber as INTEGER)").Select(w => w.GetString(0));
        }
    }
}
