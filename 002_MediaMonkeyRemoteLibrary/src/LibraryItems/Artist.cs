/*
 * Browses the artist table: the root ("-1") lists artists with at least one track, sorted while
 * ignoring a leading "the ". An artist ID hands off to the library's ArtistAlbum level with the
 * same ID. GetArtists and GetArtistCount add the Tracks > 0 filter themselves, so callers pass
 * only their own WHERE clause. Songs for an artist are matched on the Artist text in the Songs
 * table.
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
	public class Artist : LibraryItemBase
	{
		public Artist(Controller c) : base(c, DataType.Artist)
		{
		}

		public override LibraryNode GetRootNode()
		{
			return new LibraryNode() { Title = "Artists", ID = "-1", DataType = DataType.Artist, Artist = FormatOrEmpty("Artists: ", GetItemCount("-1")) };
		}

		public static LibraryNode Create(SdbDbWrapper w)
		{
			return new LibraryNode() { Title = w.GetString("Artist"), Artist = "Albums: " + w.GetString("Albums"), Album = "Tracks: " + w.GetString("Tracks"), ID = w.GetString("ID"), DataType = DataType.Artist };
		}

		public override IEnumerable<LibraryNode> GetItems(string parentId, JObject additionalData = null)
		{
			if (parentId == "-1")
			{
				return GetArtists(Db, "");
			}
			else
			{
				// Child levels are served by the ArtistAlbum browse type, so this class never
				// lists an artist's albums itself.
				return C.Library.GetContents(DataType.ArtistAlbum, parentId);
			}

		}

		public override int GetItemCount(string parentId, JObject additionalData = null)
		{
			if (parentId == "-1")
			{
				return GetArtistCount(Db, "");
			}
			else
			{
				return C.Library.GetContentCount(DataType.ArtistAlbum, parentId);
			}
		}

		public static IEnumerable<LibraryNode> GetArtists(DbHelper db, string where)
		{
			// Appends the track filter to any caller clause: "" becomes "WHERE Tracks > 0", and
			// "WHERE ID IN (1,2)" becomes "WHERE ID IN (1,2) AND Tracks > 0". A non-empty where
			// must therefore already begin with WHERE.
			if (string.IsNullOrEmpty(where))
			{
				where = "WHERE Tracks > 0";
			}
			else
			{
				where += " AND Tracks > 0";
			}
			return db.Query("SELECT DISTINCT ID, Artist, Albums, Tracks FROM Artists " + where + " ORDER BY case when Artist like 'the %' then trim(substr(Artist, 4)) else Artist end")
				.Select(Create);
		}

		public static int GetArtistCount(DbHelper db, string where)
		{
			// Uses the same filter rule as GetArtists, so the count matches the listed artists.
			if (string.IsNullOrEmpty(where))
			{
				where = "WHERE Tracks > 0";
			}
			else
			{
				where += " AND Tracks > 0";
			}
			return db.Count("SELECT COUNT(DISTINCT ID) FROM Artists " + where);
		}
		

		public override SDBSongList GetSdbList(string parentId, JObject additionalData = null)
		{
			var artist = Db.FirstOrDefault("SELECT Artist FROM Artists WHERE ID = " + IdLiteral(parentId));
			return Db.QueryTrackList("Artist = '" + artist.Replace("'", "''") + "' ORDER BY Artist, Album, DiscNumber, CAST(TrackNumber as INTEGER)");
		}

		public override IEnumerable<string> GetSongIds(string parentId, JObject additionalData = null)
		{
			// Joins Songs to Artists by name, so only songs whose Artist text equals that artist's
			// name are returned. Column 0 is Songs.ID.
			return Db.Query("SELECT Songs.ID FROM Songs, Artists WHERE Artists.ID = " + IdLiteral(parentId) + " AND Songs.Artist = Artists.Artist ORDER BY Songs.Artist, Album, DiscNumber, CAST(TrackNumber as INTEGER)")
				.Select(w =>
				{
					return w.GetString(0);
				});
		}

		private static string IdLiteral(string id)
		{
			return long.Parse(id, NumberStyles.Integer, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
		}
	}
}
