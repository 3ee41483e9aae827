/*
 * Lists the albums that contain songs by one artist, and the songs of one such album, using IDs of
 * the form "artistId" or "artistId;albumId". Create builds album nodes whose ID starts with the
 * artist ID, so passing that ID back to GetItems takes the second branch and lists songs. Each
 * query method first resolves the artist ID to a name. It then matches songs whose Artist field
 * contains that name, using LIKE with '@' as the escape character, so songs credited to several
 * artists still match. GetSdbList depends on GetSongIds, which needs the two-part form.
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
    public class ArtistAlbum : LibraryItemBase
    {
        public ArtistAlbum(Controller c) : base(c, DataType.ArtistAlbum)
        {

        }

        public static LibraryNode Create(SdbDbWrapper w, string artistId)
        {
            var a = new LibraryNode();
            var y = w.GetString("Year");
            // The year is appended in parentheses only when it is non-empty. For example, Album
            // "Blue" with Year "1971" gives "Blue (1971)", and an empty Year gives just "Blue".
            a.Title = w.GetString("Album") + (string.IsNullOrEmpty(y) ? "" : " (" + y + ")");
            a.Artist = w.GetString("Artist");
            // Album holds the track-count text rather than an album name.
            a.Album = "Tracks: " + w.GetString("Tracks");
            // Joins the artist ID and album ID with ';', e.g. "12;345", which GetItems and
            // GetSongIds later split apart again.
            a.ID = artistId + ";" + w.GetString("ID");
            a.DataType = DataType.ArtistAlbum;
            return a;
        }

        public override IEnumerable<LibraryNode> GetItems(string parentId, JObject additionalData = null)
        {
            var parts = parentId.Split(';');
            string artistId = parts[0];
            var artist = Db.FirstOrDefault("SELECT Artist FROM Artists WHERE ID = " + int.Parse(artistId));

            // A single part is an artist ID alone, so this lists albums that have a matching song.
            // DISTINCT removes the repeats that the Albums–Songs join produces for each song.
            if (parts.Length == 1)
                return Db.Query("SELECT DISTINCT Albums.ID, Albums.Artist, Albums.Album, Albums.Year, Albums.Tracks FROM Albums, Songs WHERE Songs.Artist LIKE '%" + EscapeQuery(artist) + "%' ESCAPE '@' AND Songs.IDAlbum = Albums.ID ORDER BY Albums.Album").Select(w => Create(w, artistId));
            else
            {
                // Two parts select the songs of one album by this artist. They are ordered by disc
                // and then by track number cast to an integer, so track "10" sorts after "2".
                string albumId = parts[1];
                return Db.Query($"SELECT SongTitle, Album, AlbumArtist, Artist, SongLength, Rating, ID FROM Songs WHERE IDAlbum = {int.Parse(albumId)} AND Artist LIKE '%{EscapeQuery(artist)}%' ESCAPE '@' ORDER BY DiscNumber, CAST(TrackNumber as INTEGER)").Select(Song.Create);
            }
        }

        public override int GetItemCount(string parentId, JObject additionalData = null)
        {
            var parts = parentId.Split(';');
            string artistId = parts[0];
            var artist = Db.FirstOrDefault("SELECT Artist FROM Artists WHERE ID = " + int.Parse(artistId));
            // Mirrors GetItems: it counts distinct albums for an artist-only ID, or matching songs
            // for a two-part ID.
            if (parts.Length == 1)
                return Db.Count("SELECT COUNT(DISTINCT Albums.ID) FROM Albums, Songs WHERE Songs.Artist LIKE '%" + EscapeQuery(artist) + "%' ESCAPE '@' AND Songs.IDAlbum = Albums.ID");
            else
            {
                string albumId = parts[1];
                return Db.Count($"SELECT COUNT(1) FROM Songs WHERE IDAlbum = {int.Parse(albumId)} AND Artist LIKE '%{EscapeQuery(artist)}%' ESCAPE '@'");
            }
        }

        public override SongsDB.SDBSongList GetSdbList(string parentId, JObject additionalData = null)
        {
            // Builds an ID IN (...) filter from GetSongIds, so parentId must have both parts.
            return Db.QueryTrackList("ID IN (" + string.Join(",", GetSongIds(parentId)) + ") ORDER BY Album, DiscNumber, CAST(TrackNumber as INTEGER)");
        }

        public override IEnumerable<string> GetSongIds(string parentId, JObject additionalData = null)
        {
            var parts = parentId.Split(';');
            string artistId = parts[0];
            // A two-part ID is required here; with an artist ID alone, parts[1] throws
            // IndexOutOfRangeException.
            string albumId = parts[1];
            var artist = Db.FirstOrDefault("SELECT Artist FROM Artists WHERE ID = " + int.Parse(artistId));
            // Song IDs are read from the first column as strings, in album, disc and numeric track
            // order.
            return Db.Query($"SELECT ID FROM Songs WHERE IDAlbum = {int.Parse(albumId)} AND Artist LIKE '%{EscapeQuery(artist)}%' ESCAPE '@' ORDER BY Album, DiscNumber, CAST(TrackNumber as INTEGER)").Select(w => w.GetString(0));
        }
    }
}
