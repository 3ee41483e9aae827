/*
 * Browses files on disk that are outside the library database. A folder path carried as a node ID
 * lists that folder's files whose extension the application knows, sorted by name. A file ID
 * becomes a one-track list or a single ID through NowPlaying.GetNonDbTrack. Commas in paths are
 * swapped for a marker inside IDs and restored before any disk access.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MediaMonkey_Remote_Library.Library;
using MediaMonkey_Remote_Library.MediaMonkey;
using Newtonsoft.Json.Linq;
using SongsDB;
using DataType = MediaMonkey_Remote_Library.Enums.DataType;

namespace MediaMonkey_Remote_Library.LibraryItems {
	public class ComputerFile : LibraryItemBase {
		/// <summary>
		/// Replaces ',' inside node IDs; SerializePath and DeserializePath convert in each
		/// direction.
		/// </summary>
		private const string SpecialComma = "[SPECIAL_char_COMMA]";
		public ComputerFile(Controller c) : base(c, DataType.ComputerFile) {
		}

		private static LibraryNode CreateFile(string item) {
			return new LibraryNode {
				DataType = DataType.ComputerFile,
				Title = Path.GetFileName(item),
				ID = SerializePath(item)
			};
		}

		public override IEnumerable<LibraryNode> GetItems(string parentId, JObject additionalData = null) {
			return GetMusicFilesInFolder(parentId, C);
		}

		public override int GetItemCount(string parentId, JObject additionalData = null) {
			// Reads the directory again, so the count reflects the folder at call time and can
			// differ from an earlier listing.
			return GetMusicFilesInFolder(parentId, C).Count();
		}

		public override SDBSongList GetSdbList(string parentId, JObject additionalData = null) {
			var list = C.SDBA.NewSongList;
			list.Add(C.NowPlaying.GetNonDbTrack(DeserializePath(parentId)));

			return list;
		}

		public override IEnumerable<string> GetSongIds(string parentId, JObject additionalData = null) {
			return new[] {
				C.NowPlaying.GetNonDbTrack(DeserializePath(parentId)).ID.ToString()
			};
		}

		public static IEnumerable<LibraryNode> GetMusicFilesInFolder(string path, Controller c) {
			path = DeserializePath(path);
			// Only the folder's top level is read, with no recursion. A folder that does not exist
			// makes Directory.GetFiles throw.
			return Directory.GetFiles(path, "*.*").Where(p => IsValidFiletype(p, c)).Select(CreateFile).OrderBy(p => p.Title);
		}

		public static string SerializePath(string path) {
			return path.Replace(",", SpecialComma);
		}

		public static string DeserializePath(string path) {
			return path.Replace(SpecialComma, ",");
		}

		private static bool IsValidFiletype(string file, Controller c) {
			var ext = Path.GetExtension(file);
			// The extension is lower-cased before the check, so "Song.MP3" is tested as ".mp3". A
			// file without an extension gives an empty string here.
			return ext != null && c.SDBA.IsKnownFileType(ext.ToLower());
		}
	}
}
