/*
 * Browses one classification kind (tempo, mood, occasion or quality) on two levels. With parent ID
 * "-1" it lists that kind's values from the Lists table, each labelled with a track count. With
 * any other parent ID, that ID is taken as a value text and matched against the Songs column named
 * after the enum. The enum therefore serves both as the Lists type number, through its integer
 * value, and as a Songs column name, through ToString().
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MediaMonkey_Remote_Library.Enums;
using MediaMonkey_Remote_Library.Helpers;
using MediaMonkey_Remote_Library.Library;
using MediaMonkey_Remote_Library.MediaMonkey;
using Newtonsoft.Json.Linq;
using SongsDB;
using DataType = MediaMonkey_Remote_Library.Enums.DataType;

namespace MediaMonkey_Remote_Library.LibraryItems {
	public class ClassificationBase : LibraryItemBase {
		public ClassificationBase(Controller c, Classification cls) : base(c, ToType(cls)) {
			_cls = cls;
		}

		public ClassificationBase(Controller c) : base(c, DataType.Classification) {}

		private readonly Classification _cls;

		/// <summary>
		/// ID is the value text itself, which later comes back as parentId for the song filter.
		/// Values absent from counts show "Tracks: 0".
		/// </summary>
		public static LibraryNode Create(SdbDbWrapper w, Dictionary<string, int> counts, Classification cls) {
			string text = w.GetString("TextData");
			return new LibraryNode {
				Title = text,
				ID = text,
				DataType = ToLibraryNodeType(cls),
				Album = "Tracks: " + (counts.ContainsKey(text) ? counts[text] : 0).ToString("n0"),
			};
		}


		/// <summary>
		/// Maps enum values 1 to 4 onto these entries in order, so value 2 picks Mood. Any value
		/// outside 1..4 throws IndexOutOfRangeException.
		/// </summary>
		private static DataType ToLibraryNodeType(Classification cls) {
			return new[] {
				DataType.Tempo,
				DataType.Mood,
				DataType.Occasion,
				DataType.Quality
			}[(int)cls - 1];
		}

		/// <summary>
		/// Unlike ToLibraryNodeType, any value not listed falls back to DataType.Classification
		/// instead of throwing.
		/// </summary>
		private static DataType ToType(Classification cls) {
			switch(cls) {
				case Classification.Tempo:
					return DataType.Tempo;
				case Classification.Mood:
					return DataType.Mood;
				case Classification.Occasion:
					return DataType.Occasion;
				case Classification.Quality:
					return DataType.Quality;
				default:
					return DataType.Classification;
			}
		}

		public override IEnumerable<LibraryNode> GetItems(string parentId, JObject additionalData = null) {
			if(parentId == "-1") {
				var counts = GetClassificationCounts(_cls);

				return Db.Query($"SELECT TextData FROM Lists WHERE IDListType = {(int)_cls} ORDER BY SortOrder").Select(w => Create(w, counts, _cls));
			}

			// The surrounding % makes this a substring match, so "Calm" also matches a field
			// holding "Very Calm;Sad". The value passes through DbHelper.EscapeQuery, and '@' is
			// declared as the LIKE escape character.
			return Song.GetSongs(Db, $"WHERE {_cls} LIKE '%{DbHelper.EscapeQuery(parentId)}%' ESCAPE '@'", "DiscNumber, CAST(TrackNumber as INTEGER)");
		}

		public override int GetItemCount(string parentId, JObject additionalData = null) {
			if(parentId == "-1") {
				return Db.Count($"SELECT COUNT(1) FROM Lists WHERE IDListType = {(int)_cls} ORDER BY SortOrder");
			}

			return Song.GetSongCount(Db, $"WHERE {_cls} LIKE '%{DbHelper.EscapeQuery(parentId)}%' ESCAPE '@'");
		}

		/// <summary>
		/// A song field can hold several values separated by ';', so each grouped field is split,
		/// trimmed and re-summed per value. Example: "Calm;Sad" on 3 songs and "Calm" on 2 gives
		/// Calm=5 and Sad=3.
		/// </summary>
		private Dictionary<string, int> GetClassificationCounts(Classification cls) {
			return Db.Query($"SELECT {cls}, COUNT({cls}) as Count FROM Songs WHERE {cls} != '' GROUP BY {cls}")
				.Select(w => new {
					Classification = w.GetString(cls.ToString()),
					Count = w.GetInt("Count", 0)
				})
				.SelectMany(p => p.Classification.Split(';')
					.Select(c => new {
						Classification = c.Trim(),
						Count = p.Count
					}))
				.GroupBy(p => p.Classification)
				.ToDictionary(p => p.Key, v => v.Sum(c => c.Count));
		}

		public override SDBSongList GetSdbList(string parentId, JObject additionalData = null) {
			return SDBLibrary.GetSDBListFromSongQuery(C, $"{_cls} LIKE '%{DbHelper.EscapeQuery(parentId)}%' ESCAPE '@'");
		}

		public override IEnumerable<string> GetSongIds(string parentId, JObject additionalData = null) {
			return GetSongIdsWhere($"{_cls} LIKE '%{DbHelper.EscapeQuery(parentId)}%' ESCAPE '@'");
		}
	}
}
