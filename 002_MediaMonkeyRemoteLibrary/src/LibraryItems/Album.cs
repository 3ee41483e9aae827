/*
 * Exposes the album table as a two-level browse tree: the root node (ID "-1") lists every album by
 * name, and an album ID lists its songs in disc and track order. Each caller-supplied ID passes
 * through IdLiteral before it is spliced into SQL text. GetAlbums and GetAlbumCount are static, so
 * other browse types can reuse them with their own WHERE clause.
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
	public class Album : LibraryItemBase
	{
		public Album(Controller c) : base(c, DataType.Album)
		{
		}

		public override LibraryNode GetRootNode()
		{
			return new LibraryNode() { Title = "Albums", ID = "-1", DataType = DataType.Album, Artist = FormatOrEmpty("Albums: ", GetItemCount("-1")) };
		}

		public static LibraryNode Create(SdbDbWrapper w)
		{
			LibraryNode node = new LibraryNode();

			var year = w.GetString("Year");
			// The year is appended in parentheses only when present: Album "Blue" with Year "1971"
			// gives "Blue (1971)", while an empty Year gives "Blue".
			node.Title = w.GetString("Album") + (string.IsNullOrEmpty(year) ? "" : " (" + year + ")");
			node.Artist = w.GetString("Artist");
			node.Album = "Tracks: " + w.GetString("Tracks");
			node.ID = w.GetString("ID");
			node.DataType = DataType.Album;

			return node;
		}

		public override IEnumerable<LibraryNode> GetItems(string parentId, JObject additionalData = null)
		{
			if (parentId == "-1")
			{
				return GetAlbums(Db, "");
			}
			else
			{
				// Songs sort by disc, then by track number cast to integer, so track "10" follows
				// "9" rather than "1".
				return Song.GetSongs(Db, "WHERE IDAlbum=" + IdLiteral(parentId), "DiscNumber, CAST(TrackNumber as INTEGER)");
			}
		}

		public override int GetItemCount(string parentId, JObject additionalData = null)
		{
			if (parentId == "-1")
			{
				return GetAlbumCount(Db, "");
			}
			else
			{
				return Song.GetSongCount(Db, "WHERE IDAlbum=" + IdLiteral(parentId));
			}
		}

		public override SDBSongList GetSdbList(string parentId, JObject additionalData = null)
		{
			return Db.QueryTrackList("IDAlbum = " + IdLiteral(parentId) + " ORDER BY DiscNumber, CAST(TrackNumber as INTEGER)");
		}

		public override IEnumerable<string> GetSongIds(string parentId, JObject additionalData = null)
		{
			return GetSongIdsWhere("IDAlbum = " + IdLiteral(parentId));
		}

		private static string IdLiteral(string id)
		{
			// Parses and reprints the ID so only a plain integer reaches the SQL: " 42" and "+42"
			// both become "42". Non-numeric text throws FormatException, and values beyond long
			// range throw OverflowException.
			return long.Parse(id, NumberStyles.Integer, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
		}

		public static IEnumerable<LibraryNode> GetAlbums(DbHelper db, string where, string limit = "")
		{
			// Both where and limit are raw SQL fragments: where must be empty or a full clause
			// starting with WHERE, and limit is placed after ORDER BY.
			return db.Query("SELECT ID, Artist, Album, Year, Tracks FROM Albums " + where + " ORDER BY Album " + limit)
				.Select(Create);
		}

		public static int GetAlbumCount(DbHelper db, string where)
		{
			return db.Count("SELECT COUNT(1) FROM Albums " + where);
		}
	}
}
