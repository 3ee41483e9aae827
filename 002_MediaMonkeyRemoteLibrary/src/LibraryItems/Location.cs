/*
 * Browses the library's folder tree stored in the Folders table. The root ("-1") shows
 * second-level folders, those whose parent has IDParentFolder 0. Any other ID shows that folder's
 * subfolders followed by its own songs. For playback and ID lists, GetTrackIDsInFolder gathers the
 * folder plus every descendant and returns all their song IDs. Track counts appear only when
 * SendFolderData is on.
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

namespace MediaMonkey_Remote_Library.LibraryItems {
	public class Location : LibraryItemBase {
		public Location(Controller c) : base(c, DataType.Folder) {}

		public override LibraryNode GetRootNode() {
			// Sums TrackCount over the same second-level folders GetItems shows at the root. When
			// the setting is off, the query is skipped. int.Parse throws if a TrackCount is not
			// numeric.
			var count = SendFolderData
				? Db.Query("SELECT Folder, ID, TrackCount FROM Folders WHERE IDParentFolder IN (SELECT ID FROM Folders WHERE IDParentFolder = 0) ORDER BY Folder").Sum(p => int.Parse(p.GetString("TrackCount")))
				: 0;

			return new LibraryNode {
				Title = "Location",
				ID = "-1",
				DataType = DataType.Folder,
				Artist = FormatOrEmpty("Tracks: ", count),
			};
		}

		/// <summary>
		/// Being static, it reads the setting from MMRS.Instance. When the setting is off, Album is
		/// left unset.
		/// </summary>
		public static LibraryNode Create(SdbDbWrapper w) {
			var node = new LibraryNode();
			if(MMRS.Instance.Settings.SendFolderData) {
				node.Album = "Tracks: " + w.GetInt("TrackCount", 0).ToString("n0");
			}

			node.DataType = DataType.Folder;
			node.Title = w.GetString("Folder");
			node.ID = w.GetString("ID");

			return node;
		}

		public override IEnumerable<LibraryNode> GetItems(string parentId, JObject additionalData = null) {
			if(parentId == "-1") {
				return GetFolders(Db, "WHERE IDParentFolder IN (SELECT ID FROM Folders WHERE IDParentFolder = 0)");
			}

			// Subfolders come first and songs follow. GetItemCount adds up the same two filters.
			return GetFolders(Db, $"WHERE IDParentFolder = '{DbHelper.EscapeQuery(parentId)}'")
				.Concat(Song.GetSongs(Db, $"WHERE IDFolder = '{DbHelper.EscapeQuery(parentId)}'", "DiscNumber, CAST(TrackNumber as INTEGER)"));
		}

		public override int GetItemCount(string parentId, JObject additionalData = null) {
			if(parentId == "-1") {
				return GetFolderCount(Db, "WHERE IDParentFolder IN (SELECT ID FROM Folders WHERE IDParentFolder = 0)");
			}

			return GetFolderCount(Db, $"WHERE IDParentFolder = '{DbHelper.EscapeQuery(parentId)}'") + Song.GetSongCount(Db, $"WHERE IDFolder = '{DbHelper.EscapeQuery(parentId)}'");
		}

		public static IEnumerable<LibraryNode> GetFolders(DbHelper db, string where) {
			return db.Query($"SELECT Folder, ID, TrackCount FROM Folders {where} ORDER BY Folder").Select(Create);
		}

		public static int GetFolderCount(DbHelper db, string where) {
			return db.Count($"SELECT COUNT(1) FROM Folders {where} ORDER BY Folder");
		}

		public override SDBSongList GetSdbList(string parentId, JObject additionalData = null) {
			// The collected IDs form an IN list; rows are ordered by SongPath, then numeric track
			// number.
			return SDBLibrary.GetSDBListFromSongQuery(C, $"ID IN ({string.Join(",", GetTrackIDsInFolder(parentId))}) ORDER BY SongPath, CAST(TrackNumber as INTEGER)");
		}

		public override IEnumerable<string> GetSongIds(string parentId, JObject additionalData = null) {
			return GetTrackIDsInFolder(parentId);
		}

		/// <summary>
		/// Grows the folder set pass by pass, each pass adding every folder whose parent is already
		/// in the set, until a pass adds nothing. Example: start {5}; pass 1 adds children 7 and 8;
		/// pass 2 adds 9 under 7; pass 3 adds nothing and stops.
		/// </summary>
		private IEnumerable<string> GetTrackIDsInFolder(string folderID) {
			Tuple<string, string>[] locations = Db.Query("SELECT ID, IDParentFolder FROM Folders").Select(w => Tuple.Create(w.GetString(0), w.GetString(1))).ToArray();

			HashSet<string> folders = new HashSet<string> {
				folderID
			};
			bool didAdd = true;
			while(didAdd) {
				didAdd = false;
				// New IDs are collected in toAdd and added after the loop, because a HashSet
				// cannot be modified while it is being enumerated.
				List<string> toAdd = new List<string>();
				foreach(string id1 in folders) {
					foreach(string id2 in locations.Where(p => p.Item2 == id1).Select(p => p.Item1)) {
						if(!folders.Contains(id2)) {
							toAdd.Add(id2);
							didAdd = true;
						}
					}
				}

				foreach(string t in toAdd) {
					folders.Add(t);
				}
			}

			List<string> songIds = new List<string>();
			// Group_Concat folds every matching ID into one comma-separated string, which is then
			// split back into a list with empty pieces dropped.
			string s = Db.FirstOrDefault($"SELECT Group_Concat(ID) FROM Songs WHERE IDFolder IN ({string.Join(", ", folders.Select(f => $"'{DbHelper.EscapeQuery(f)}'"))}) GROUP BY null ORDER BY Artist, Album, DiscNumber, CAST(TrackNumber as INTEGER)");
			songIds.AddRange(s.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries));

			return songIds;
		}
	}
}
