/*
 * Browses albums by album artist: the root ("-1") lists each artist linked in ArtistsAlbums, and
 * an artist ID lists that artist's albums through Album.GetAlbums. Song lists and song IDs for an
 * artist are matched on the AlbumArtist text of songs, which is looked up from the artist's ID.
 */
using MediaMonkey_Remote_Library.Enums;
using MediaMonkey_Remote_Library.Library;
using MediaMonkey_Remote_Library.MediaMonkey;
using Newtonsoft.Json.Linq;
using SongsDB;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using MediaMonkey_Remote_Library.Helpers;

namespace MediaMonkey_Remote_Library.LibraryItems
{
	public class AlbumArtist : LibraryItemBase
	{
		public AlbumArtist(Controller c) : base(c, DataType.AlbumArtist)
		{
		}

		public override LibraryNode GetRootNode()
		{
			return new LibraryNode() { Title = "Album artists", ID = "-1", DataType = DataType.AlbumArtist, Artist = FormatOrEmpty("Artists: ", GetItemCount("-1")) };
		}

		public static LibraryNode Create(SdbDbWrapper w)
		{
			return new LibraryNode() { Title = w.GetString("Artist"), Artist = "Albums: " + w.GetString("Albums"), ID = w.GetString("ID"), DataType = DataType.AlbumArtist };
		}

		public override IEnumerable<LibraryNode> GetItems(string parentId, JObject additionalData = null)
		{
			if (parentId == "-1")
			{
				// The CASE sorts names without a leading "the ": substr from position 4 of "The
				// Beatles" gives " Beatles", which trim turns into "Beatles".
				return Db.Query("SELECT DISTINCT Artists.ID, Artist, Albums FROM Artists, ArtistsAlbums WHERE Artists.ID=ArtistsAlbums.IDArtist ORDER BY case when Artist like 'the %' then trim(substr(Artist, 4)) else Artist end")
					.Select(Create);
			}
			else
			{
				return Album.GetAlbums(Db, "WHERE ID IN (SELECT IDAlbum FROM ArtistsAlbums WHERE IDArtist = " + IdLiteral(parentId) + ")");
			}
		}

		public override int GetItemCount(string parentId, JObject additionalData = null)
		{
			if (parentId == "-1")
			{
				// Counts distinct IDArtist values so an artist linked to several albums is counted
				// once, matching the DISTINCT in GetItems.
				return Db.Count("SELECT COUNT(DISTINCT IDArtist) FROM ArtistsAlbums");
			}
			else
			{
				return Album.GetAlbumCount(Db, "WHERE ID IN (SELECT IDAlbum FROM ArtistsAlbums WHERE IDArtist = " + IdLiteral(parentId) + ")");
			}
		}

		public override SDBSongList GetSdbList(string parentId, JObject additionalData = null)
		{
			var artist = Db.FirstOrDefault("SELECT Artist FROM Artists WHERE ID = " + IdLiteral(parentId));
			// An unknown ID or an empty name returns a new empty song list instead of running a
			// track query.
			if (string.IsNullOrEmpty(artist))
			{
				return C.SDBA.NewSongList;
			}

			// Single quotes are doubled for the SQL string literal, so O'Brien becomes O''Brien.
			// Tracks sort by album, then disc, then numeric track.
			return Db.QueryTrackList("AlbumArtist = '" + artist.Replace("'", "''") + "' ORDER BY Album, DiscNumber, CAST(TrackNumber as INTEGER)");
		}

		public override IEnumerable<string> GetSongIds(string parentId, JObject additionalData = null)
		{
			// The subquery resolves the artist name inside SQL, so the parsed ID is the only value
			// spliced into the text.
			return GetSongIdsWhere("AlbumArtist = (SELECT Artist FROM Artists WHERE ID = " + IdLiteral(parentId) + ")");
		}

		private static string IdLiteral(string id)
		{
			return long.Parse(id, NumberStyles.Integer, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
		}
	}
}
