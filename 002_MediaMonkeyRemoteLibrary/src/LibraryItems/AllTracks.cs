/*
 * Shows the whole library as one node with ID "-1". Items, count, playable list and ID list all
 * use an empty or always-true filter, so the parent ID and extra data are ignored.
 */
using System.Collections.Generic;
using System.Linq;
using MediaMonkey_Remote_Library.Enums;
using MediaMonkey_Remote_Library.Library;
using MediaMonkey_Remote_Library.MediaMonkey;
using Newtonsoft.Json.Linq;
using SongsDB;

namespace MediaMonkey_Remote_Library.LibraryItems {
	public class AllTracks : LibraryItemBase {
		public AllTracks(Controller c) : base(c, DataType.AllTracks) { }

		public override LibraryNode GetRootNode() {
			return new LibraryNode {
				Title = "All tracks",
				ID = "-1",
				DataType = DataType.AllTracks,
				Artist = FormatOrEmpty("Tracks: ", GetItemCount("-1", null))
			};
		}

		public override IEnumerable<LibraryNode> GetItems(string parentId, JObject additionalData = null) {
			// Sorts by SongTitle, the same order GetSongIds uses, so listed nodes and returned IDs
			// line up.
			return Song.GetSongs(Db, "", "SongTitle");
		}

		public override int GetItemCount(string parentId, JObject additionalData = null) {
			return Song.GetSongCount(Db, "");
		}


		public override SDBSongList GetSdbList(string parentId, JObject additionalData = null) {
			// The condition 1 = 1 is true for every row, so the list holds every track.
			return Db.QueryTrackList("1 = 1");
		}

		public override IEnumerable<string> GetSongIds(string parentId, JObject additionalData = null) {
			return Db.Query("SELECT ID FROM Songs ORDER BY SongTitle").Select(w => w.GetString("ID"));
		}
	}
}
