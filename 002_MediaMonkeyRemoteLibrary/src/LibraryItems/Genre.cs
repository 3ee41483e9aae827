/*
 * Browses genres: the root ("-1") lists every genre by name, and a genre ID hands off to the
 * library's GenreArtist level. A genre node can carry an album count, which costs one extra query
 * per genre and runs only when the SendFolderData setting is on. Song lists and IDs are selected
 * by matching the Genre text of songs to the genre's name.
 */
using MediaMonkey_Remote_Library.Enums;
using MediaMonkey_Remote_Library.Helpers;
using MediaMonkey_Remote_Library.Library;
using MediaMonkey_Remote_Library.MediaMonkey;
using Newtonsoft.Json.Linq;
using SongsDB;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace MediaMonkey_Remote_Library.LibraryItems
{
	public class Genre : LibraryItemBase
	{
		public Genre(Controller c) : base(c, DataType.Genre)
		{
		}

		public override LibraryNode GetRootNode()
		{
			return new LibraryNode() { Title = "Genres", ID = "-1", DataType = DataType.Genre, Artist = FormatOrEmpty("Genres: ", GetItemCount("-1")) };
		}

		public static LibraryNode Create(SdbDbWrapper w, DbHelper db)
		{
			// -1 marks an album count that was not computed, and it leaves Artist empty instead of
			// showing a count.
			int albumCount = -1;
			var sGid = w.GetString("IDGenre");
			if (MMRS.Instance.Settings.SendFolderData)
			{
				// Counts distinct albums among the genre's songs through GenresSongs, so ten songs
				// from three albums give "Albums: 3".
				albumCount = db.Count("SELECT Count(DISTINCT Songs.IDAlbum) FROM Songs, GenresSongs WHERE GenresSongs.IDGenre=" + IdLiteral(sGid) + " AND Songs.ID=GenresSongs.IDSong");
			}
			return new LibraryNode()
			{
				Title = w.GetString("GenreName"),
				Artist = albumCount == -1 ? "" : "Albums: " + albumCount.ToString(),
				Album = "Tracks: " + w.GetString("UsageCount"),
				ID = sGid,
				DataType = DataType.Genre
			};
		}

		public override IEnumerable<LibraryNode> GetItems(string parentId, JObject additionalData = null)
		{
			if (parentId == "-1")
			{
				return GetGenres(Db);
			}
			else
			{
				return C.Library.GetContents(DataType.GenreArtist, parentId);
			}
		}

		public override int GetItemCount(string parentId, JObject additionalData = null)
		{
			if (parentId == "-1")
			{
				return GetGenreCount(Db);
			}
			else
			{
				return C.Library.GetContentCount(DataType.GenreArtist, parentId);
			}
		}

		public static IEnumerable<LibraryNode> GetGenres(DbHelper db, string where = "")
		{
			return db.Query("SELECT IDGenre, GenreName, UsageCount FROM Genres " + where + " ORDER BY GenreName")
				.Select(w =>
				{
					return Create(w, db);
				});
		}

		public static int GetGenreCount(DbHelper db, string where = "")
		{
			return db.Count("SELECT COUNT(1) FROM Genres " + where);
		}

		public override SDBSongList GetSdbList(string parentId, JObject additionalData = null)
		{
			// Looks up the genre name by ID and fills it into the "Genre = '{0}'" template to
			// build the track list.
			return SDBLibrary.GetSDBListFromFieldFromDB(C, "SELECT GenreName FROM Genres WHERE IDGenre = " + IdLiteral(parentId), "Genre = '{0}'");
		}

		public override IEnumerable<string> GetSongIds(string parentId, JObject additionalData = null)
		{
			// The subquery resolves the name inside SQL, so the genre ID is the only value spliced
			// into the text.
			return GetSongIdsWhere("Genre = (SELECT GenreName FROM Genres WHERE IDGenre = " + IdLiteral(parentId) + ")");
		}

		private static string IdLiteral(string id)
		{
			return long.Parse(id, NumberStyles.Integer, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
		}
	}
}
