/*
 * Provides the top node grouping the four classification kinds. Its children are fixed nodes, each
 * with ID "-1", which is the root case in ClassificationBase.GetItems, and each labelled with the
 * number of list entries of that kind. It holds no songs, so the playable list is empty and no
 * song IDs are returned.
 */
using System.Collections.Generic;
using System.Linq;
using MediaMonkey_Remote_Library.Enums;
using MediaMonkey_Remote_Library.Library;
using MediaMonkey_Remote_Library.MediaMonkey;
using Newtonsoft.Json.Linq;
using SongsDB;

namespace MediaMonkey_Remote_Library.LibraryItems {
	public class ClassificationContainer : LibraryItemBase {
		public ClassificationContainer(Controller c) : base(c, DataType.Classification) {}

		public override LibraryNode GetRootNode() {
			return new LibraryNode {
				Title = "Classifications",
				ID = "-1",
				DataType = DataType.Classification,
				Artist = "4 different classifications",
			};
		}

		public override IEnumerable<LibraryNode> GetItems(string parentId, JObject additionalData = null) {
			// Each entry is split on 'µ', and its first field is compared with "1" to "4" to count
			// entries per kind. For example, an entry whose first field is "2" counts as a mood.
			var lists = C.Library.GetListsFromDB();
			var split = new List<string[]>();
			foreach(var p in lists) {
				split.Add(p.Split('µ'));
			}

			var tempoCount = $"Tempos: {split.Count(p => p[0] == "1").ToString("n0")}";
			var moodCount = $"Moods: {split.Count(p => p[0] == "2").ToString("n0")}";
			var occasionCount = $"Occasions: {split.Count(p => p[0] == "3").ToString("n0")}";
			var qualityCount = $"Qualities: {split.Count(p => p[0] == "4").ToString("n0")}";

			// Nodes are yielded as Moods, Occasions, Tempos, Qualities, which does not follow the
			// numeric order used for counting.
			yield return new LibraryNode {
				Title = "Moods",
				ID = "-1",
				DataType = DataType.Mood,
				Artist = moodCount
			};

			yield return new LibraryNode {
				Title = "Occasions",
				ID = "-1",
				DataType = DataType.Occasion,
				Artist = occasionCount
			};

			yield return new LibraryNode {
				Title = "Tempos",
				ID = "-1",
				DataType = DataType.Tempo,
				Artist = tempoCount
			};

			yield return new LibraryNode {
				Title = "Qualities",
				ID = "-1",
				DataType = DataType.Quality,
				Artist = qualityCount
			};
		}

		/// <summary>
		/// Hard-coded to match the four nodes GetItems yields; the two must change together.
		/// </summary>
		public override int GetItemCount(string parentId, JObject additionalData = null) {
			return 4;
		}

		public override SDBSongList GetSdbList(string parentId, JObject additionalData = null) {
			return C.SDBA.NewSongList;
		}

		public override IEnumerable<string> GetSongIds(string parentId, JObject additionalData = null) {
			return new string[] { };
		}
	}
}
