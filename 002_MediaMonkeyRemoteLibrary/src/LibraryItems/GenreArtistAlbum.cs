/*
 * Serves the last two levels of the genre browse path, keyed by semicolon-joined IDs:
 * "genre;artist" lists albums and "genre;artist;album" lists songs. An album node's ID is built by
 * appending its album ID to the two parent IDs, so opening that node comes back here with three
 * parts. Each query narrows songs to the genre through GenresSongs and to the artist by comparing
 * Songs.AlbumArtist with the artist's name. Every ID part passes through IdLiteral before it
 * reaches SQL.
 */
using MediaMonkey_Remote_Library.Enums;
using MediaMonkey_Remote_Library.Helpers;
using MediaMonkey_Remote_Library.Library;
using MediaMonkey_Remote_Library.MediaMonkey;
using Newtonsoft.Json.Linq;
using SongsDB;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace MediaMonkey_Remote_Library.LibraryItems
{
	public class GenreArtistAlbum : LibraryItemBase
	{
		public GenreArtistAlbum(Controller c) : base(c, DataType.GenreArtistAlbum)
		{
		}

		public static LibraryNode Create(SdbDbWrapper w, DbHelper db, string genreId, string artistId)
		{
			LibraryNode node = new LibraryNode();

			string year = w.GetString("Year");
			node.Title = w.GetString("Album") + (string.IsNullOrEmpty(year) ? "" : " (" + year + ")");
			node.Artist = w.GetString("Artist");
			// For example, genre 5, artist 12 and album 40 give the ID "5;12;40", which GetItems
			// and GetSongIds split back apart.
			node.ID = genreId + ";" + artistId + ";" + w.GetString("ID");
			node.DataType = DataType.GenreArtistAlbum;

			// The per-album track count needs one extra query per album, so it runs only when
			// SendFolderData is on. Otherwise Album is not set here.
			if (MMRS.Instance.Settings.SendFolderData)
			{
				node.Album = "Tracks: " + db.Count(string.Format("SELECT COUNT(1) FROM Songs, GenresSongs, Artists WHERE Songs.IDAlbum = {2} AND GenresSongs.IDSong = Songs.ID AND GenresSongs.IDGenre={0} AND Artists.ID = {1} AND Songs.AlbumArtist = Artists.Artist", IdLiteral(genreId), IdLiteral(artistId), IdLiteral(w.GetString("ID"))));
			}

			return node;
		}

		public override IEnumerable<LibraryNode> GetItems(string parentId, JObject additionalData = null)
		{
			var pIds = parentId.Split(';');

			var genreId = pIds[0];
			var artistId = pIds[1];

			// Two parts list albums, and any other number of parts is treated as a song request
			// that reads the third part. A parentId without a semicolon throws
			// IndexOutOfRangeException at pIds[1].
			if (pIds.Length == 2)
			{
				return Db.Query(string.Format("SELECT ID, Artist, Album, Year, Tracks FROM Albums WHERE ID IN (SELECT Songs.IDAlbum FROM Songs, GenresSongs, Artists WHERE GenresSongs.IDGenre={0} AND Songs.ID=GenresSongs.IDSong AND Artists.ID = {1} AND Songs.AlbumArtist = Artists.Artist) ORDER BY Album", IdLiteral(genreId), IdLiteral(artistId)))
					.Select(w =>
					{
						return Create(w, Db, genreId, artistId);
					});
			}
			else
			{
				var albumId = pIds[2];
				// Selects the song columns passed to Song.Create and sorts by disc, then by track
				// number as an integer.
				return Db.Query(string.Format("SELECT Songs.SongTitle, Songs.Album, Songs.AlbumArtist, Songs.Artist, Songs.SongLength, Songs.Rating, Songs.ID FROM Songs, GenresSongs, Artists WHERE Songs.IDAlbum = {2} AND GenresSongs.IDSong = Songs.ID AND GenresSongs.IDGenre={0} AND Artists.ID = {1} AND Songs.AlbumArtist = Artists.Artist ORDER BY DiscNumber, CAST(TrackNumber as INTEGER)", IdLiteral(genreId), IdLiteral(artistId), IdLiteral(albumId)))
					.Select(Song.Create);
			}
		}

		public override int GetItemCount(string parentId, JObject additionalData = null)
		{
			var pIds = parentId.Split(';');

			var genreId = pIds[0];
			var artistId = pIds[1];

			if (pIds.Length == 2)
			{
				// Uses the same album subquery as GetItems, so the count matches the listed
				// albums.
				return Db.Count(string.Format("SELECT COUNT(1) FROM Albums WHERE ID IN (SELECT Songs.IDAlbum FROM Songs, GenresSongs, Artists WHERE GenresSongs.IDGenre={0} AND Songs.ID=GenresSongs.IDSong AND Artists.ID = {1} AND Songs.AlbumArtist = Artists.Artist) ORDER BY Album", IdLiteral(genreId), IdLiteral(artistId)));
			}
			else
			{
				var albumId = pIds[2];
				// Applies the same filters as the song query in GetItems, so the count matches the
				// listed songs.
				return Db.Count(string.Format("SELECT COUNT(1) FROM Songs, GenresSongs, Artists WHERE Songs.IDAlbum = {2} AND GenresSongs.IDSong = Songs.ID AND GenresSongs.IDGenre={0} AND Artists.ID = {1} AND Songs.AlbumArtist = Artists.Artist ORDER BY DiscNumber, CAST(TrackNumber as INTEGER)", IdLiteral(genreId), IdLiteral(artistId), IdLiteral(albumId)));
			}
		}

		public override SDBSongList GetSdbList(string parentId, JObject additionalData = null)
		{
			// Builds the track list from the same ordered IDs that GetSongIds yields, so it also
			// needs a three-part ID. ToList runs the query once up front.
			return SDBLibrary.GetSDBListFromSongIDs(C, GetSongIds(parentId).ToList());
		}

		public override IEnumerable<string> GetSongIds(string parentId, JObject additionalData = null)
		{
			var pIds = parentId.Split(';');

			var genreId = pIds[0];
			var artistId = pIds[1];
			// All three parts are required here, since songs exist only at the album level.
			var albumId = pIds[2];

			return Db.Query(string.Format("SELECT Songs.ID FROM Songs, GenresSongs, Artists WHERE Songs.IDAlbum = {2} AND GenresSongs.IDSong = Songs.ID AND GenresSongs.IDGenre={0} AND Artists.ID = {1} AND Songs.AlbumArtist = Artists.Artist ORDER BY DiscNumber, CAST(TrackNumber as INTEGER)", IdLiteral(genreId), IdLiteral(artistId), IdLiteral(albumId)))
				.Select(w =>
				{
					return w.GetString("ID");
				});
		}

		private static string IdLiteral(string id)
		{
			return long.Parse(id, NumberStyles.Integer, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
		}
	}
}
