/*
 * Runs library searches described by a JSON object. Each recognised key adds one SQL condition
 * from the _queries templates, joined with AND. The "type" value picks which kind of node is
 * listed or counted. The "query" value drives the folder and everything searches. GetItems and
 * GetItemCount build their filters through the same ExtractAdditionals call, so counts follow
 * listing rules. A search as a whole cannot be played or turned into song IDs, so those methods
 * throw.
 */
using System;
using System.Collections.Generic;
using MediaMonkey_Remote_Library.Enums;
using MediaMonkey_Remote_Library.Helpers;
using MediaMonkey_Remote_Library.Library;
using MediaMonkey_Remote_Library.MediaMonkey;
using NLog;
using Newtonsoft.Json.Linq;
using SongsDB;

namespace MediaMonkey_Remote_Library.LibraryItems {
	public class Search : LibraryItemBase {
		public Search(Controller c) : base(c, DataType.Search) {}
		private static readonly Logger logger = LogManager.GetCurrentClassLogger();

		/// <summary>
		/// Keys are the accepted JSON property names, and {0} receives the trimmed, escaped value.
		/// The year template scales by 10000, so 1999 matches stored Year values from 19990000 up
		/// to, but not including, 20000000.
		/// </summary>
		private readonly Dictionary<string, string> _queries = new Dictionary<string, string>
		{
			{ "title", "SongTitle LIKE '%{0}%' ESCAPE '@'" },
			{ "album", "Album LIKE '%{0}%' ESCAPE '@'" },
			{ "artist", "(Artist LIKE '%{0}%' ESCAPE '@' OR AlbumArtist LIKE '%{0}%' ESCAPE '@')" },
			{ "albumartist", "Artist LIKE '%{0}%' ESCAPE '@'" },
			{ "genre", "Genre LIKE '%{0}%' ESCAPE '@'" },
			{ "genreName", "GenreName LIKE '%{0}%' ESCAPE '@'" },
			{ "comment", "Comment LIKE '%{0}%' ESCAPE '@'" },
			{ "ratingLarger", "Rating > '{0}'" },
			{ "playcountLarger", "PlayCounter > '{0}'" },
			{ "ratingLess", "Rating < '{0}'" },
			{ "playcountLess", "PlayCounter < '{0}'" },
			{ "ratingEqual", "Rating = '{0}'" },
			{ "playcountEqual", "PlayCounter = '{0}'" },
			{ "year", "Year >= '{0}' * 10000 AND Year < '{0}' * 10000 + 10000" },
			{ "custom1", "Custom1 LIKE '%{0}%' ESCAPE '@'" },
			{ "custom2", "Custom2 LIKE '%{0}%' ESCAPE '@'" },
			{ "custom3", "Custom3 LIKE '%{0}%' ESCAPE '@'" },
			{ "custom4", "Custom4 LIKE '%{0}%' ESCAPE '@'" },
			{ "custom5", "Custom5 LIKE '%{0}%' ESCAPE '@'" },
			{ "filename", "SongPath LIKE '%{0}%' ESCAPE '@'" },
			{ "publisher", "Publisher LIKE '%{0}%' ESCAPE '@'" },
			{ "lyricist", "Lyricist LIKE '%{0}%' ESCAPE '@'" },
			{ "lyrics", "Lyrics LIKE '%{0}%' ESCAPE '@'" },
			{ "conductor", "Conductor LIKE '%{0}%' ESCAPE '@'" },
			{ "remixer", "Remixer LIKE '%{0}%' ESCAPE '@'" },
			{ "tempo", "Tempo LIKE '%{0}%' ESCAPE '@'" },
			{ "mood", "Mood LIKE '%{0}%' ESCAPE '@'" },
			{ "quality", "Quality LIKE '%{0}%' ESCAPE '@'" },
			{ "occasion", "Occasion LIKE '%{0}%' ESCAPE '@'" },
			{ "description", "Description LIKE '%{0}%' ESCAPE '@'" }
		};

		public override LibraryNode GetRootNode() {
			return new LibraryNode {
				Title = "Search",
				ID = "search",
				Artist = "No search performed yet.",
				DataType = DataType.Search
			};
		}

		public override IEnumerable<LibraryNode> GetItems(string parentId, JObject additionalData = null) {
			// Because GetItems is an iterator, this exception surfaces on first enumeration, not
			// when GetItems is called.
			if(additionalData == null) {
				throw new ArgumentException("No search arguments!");
			}

			ExtractAdditionals(additionalData, out var q, out var type, out var query);

			logger.Debug($"Received search query: {q}");

			if(type == SearchType.Genres) {
				foreach(var node in Genre.GetGenres(Db, $"WHERE {q}")) {
					yield return node;
				}
			}


			if(type == SearchType.Artists) {
				// The artist template also tests AlbumArtist; for the artist listing, that clause
				// is rewritten to test Artist again.
				foreach(var node in Artist.GetArtists(Db, $"WHERE {q.Replace(" OR AlbumArtist", " OR Artist")}")) {
					yield return node;
				}
			}


			if(type == SearchType.Albums) {
				foreach(var node in Album.GetAlbums(Db, $"WHERE {q}", "")) {
					yield return node;
				}
			}

			if(type == SearchType.Tracks) {
				foreach(var node in Song.GetSongs(Db, $"WHERE {q}", "DiscNumber, CAST(TrackNumber as INTEGER)")) {
					yield return node;
				}
			}

			if(type == SearchType.Folders) {
				// Folder search uses only the free query text, not the keyed conditions in q.
				foreach(var node in Location.GetFolders(Db, $"WHERE Folder LIKE '%{query}%' ESCAPE '@'")) {
					yield return node;
				}
			}

			// Yields genres, folders, artists, albums, then tracks, each matched by the query text
			// against one name column.
			if(type == SearchType.Everything) {
				foreach(LibraryNode genre in Genre.GetGenres(Db, $"WHERE GenreName LIKE '%{query}%' ESCAPE '@'")) {
					yield return genre;
				}

				foreach(LibraryNode folder in Location.GetFolders(Db, $"WHERE Folder LIKE '%{query}%' ESCAPE '@'")) {
					yield return folder;
				}

				foreach(LibraryNode artist in Artist.GetArtists(Db, $"WHERE Artist LIKE '%{query}%' ESCAPE '@'")) {
					yield return artist;
				}

				foreach(LibraryNode album in Album.GetAlbums(Db, $"WHERE Album LIKE '%{query}%' ESCAPE '@'", "")) {
					yield return album;
				}

				foreach(LibraryNode song in Song.GetSongs(Db, $"WHERE SongTitle LIKE '%{query}%' ESCAPE '@'",
					"DiscNumber, CAST(TrackNumber as INTEGER)")) {
					yield return song;
				}
			}
		}

		/// <summary>
		/// Keys absent from _queries, such as "type" and "query", are skipped. For example,
		/// {title:"love", year:"1999"} gives the title LIKE condition, then AND, then the year
		/// range.
		/// </summary>
		private void ExtractAdditionals(JObject additionalData, out string q, out SearchType type, out string query) {
			q = "";

			type = (SearchType) additionalData.GetInt("type");
			// A missing or null query becomes an empty string, which turns the '%{query}%'
			// patterns into '%%'.
			query = additionalData.Has("query") ? DbHelper.EscapeQuery(additionalData.GetString("query") ?? "") : "";

			foreach(var v in additionalData) {
				if(!_queries.ContainsKey(v.Key)) {
					continue;
				}

				// The separator is added only after the first condition, so q never starts with
				// AND.
				q += (q == "" ? "" : " AND ") + string.Format(_queries[v.Key], DbHelper.EscapeQuery(v.Value.Value<string>().Trim()));
			}
		}

		public override int GetItemCount(string parentId, JObject additionalData = null) {
			if(additionalData == null) {
				throw new ArgumentException("No search arguments!");
			}

			ExtractAdditionals(additionalData, out var q, out var type, out var query);

			logger.Debug($"Received search query: {q}");

			// An unknown type throws here, while GetItems simply yields nothing for it.
			switch(type) {
				case SearchType.Tracks:
					return Song.GetSongCount(Db, $"WHERE {q}");
				case SearchType.Albums:
					return Album.GetAlbumCount(Db, $"WHERE {q}");
				case SearchType.Artists:
					return Artist.GetArtistCount(Db, $"WHERE {q.Replace(" OR AlbumArtist", " OR Artist")}");
				case SearchType.Genres:
					return Genre.GetGenreCount(Db, $"WHERE {q}");
				case SearchType.Folders:
					return Location.GetFolderCount(Db, $"WHERE Folder LIKE '%{query}%' ESCAPE '@'");
				case SearchType.Everything:
					// Adds the five counts in the same order GetItems yields the groups.
					int count = 0;

					count += Genre.GetGenreCount(Db, $"WHERE GenreName LIKE '%{query}%' ESCAPE '@'");
					count += Location.GetFolderCount(Db, $"WHERE Folder LIKE '%{query}%' ESCAPE '@'");
					count += Artist.GetArtistCount(Db, $"WHERE Artist LIKE '%{query}%' ESCAPE '@'");
					count += Album.GetAlbumCount(Db, $"WHERE Album LIKE '%{query}%' ESCAPE '@'");
					count += Song.GetSongCount(Db, $"WHERE SongTitle LIKE '%{query}%' ESCAPE '@'");

					return count;
				default:
					throw new ArgumentOutOfRangeException();
			}
		}

		public override SDBSongList GetSdbList(string parentId, JObject additionalData = null) {
			// Searches are only browsable; callers needing a playable list must use the returned
			// nodes instead.
			throw new InvalidOperationException("Can't play a complete search this way.");
		}

		public override IEnumerable<string> GetSongIds(string parentId, JObject additionalData = null) {
			throw new InvalidOperationException("Can't include a complete search as a part of a play query.");
		}
	}
}
