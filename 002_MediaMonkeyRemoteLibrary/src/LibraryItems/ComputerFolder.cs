/*
 * Browses the local file system: the root ("-1") lists ready drives, and any other ID is a
 * serialized folder path whose subfolders and music files are listed. Folder IDs come from
 * ComputerFile.SerializePath and are decoded with DeserializePath before use, while drive IDs are
 * the raw drive names. Songs here are not library rows; each file becomes a track through
 * NowPlaying.GetNonDbTrack.
 */
using MediaMonkey_Remote_Library.Enums;
using MediaMonkey_Remote_Library.Library;
using MediaMonkey_Remote_Library.MediaMonkey;
using Newtonsoft.Json.Linq;
using SongsDB;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace MediaMonkey_Remote_Library.LibraryItems
{
	public class ComputerFolder : LibraryItemBase
	{
		public ComputerFolder(Controller c) : base(c, DataType.ComputerFolder)
		{
		}

		public override LibraryNode GetRootNode()
		{
			return new LibraryNode() { Title = "My Computer", ID = "-1", DataType = DataType.ComputerFolder };
		}

		public static LibraryNode CreateDirectory(string dir)
		{
			return new LibraryNode()
			{
				DataType = DataType.ComputerFolder,
				Title = Path.GetFileName(dir),
				ID = ComputerFile.SerializePath(dir),
			};
		}

		public static LibraryNode CreateDrive(DriveInfo drive)
		{
			return new LibraryNode()
			{
				DataType = DataType.ComputerFolder,
				Title = drive.VolumeLabel + " (" + drive.Name + ")",
				Artist = GetDriveTypeName(drive.DriveType),
				ID = drive.Name
			};
		}

		/// <summary>
		/// NoRootDirectory maps to "Unknown" and CDRom maps to "CD rom". Every other type uses its
		/// enum name, so Fixed gives "Fixed drive" and Unknown gives "Unknown drive".
		/// </summary>
		private static string GetDriveTypeName(DriveType drive)
		{
			switch (drive)
			{
				case DriveType.NoRootDirectory:
					return "Unknown";
				case DriveType.CDRom:
					return "CD rom";
				case DriveType.Unknown:
				case DriveType.Ram:
				default:
					return drive.ToString() + " drive";
			}
		}

		public override IEnumerable<LibraryNode> GetItems(string parentId, JObject additionalData = null)
		{
			parentId = ComputerFile.DeserializePath(parentId);

			if (parentId == "-1")
			{
				// Drives that are not ready are skipped, since reading VolumeLabel on them throws.
				// Results sort by the built title.
				return DriveInfo.GetDrives().Where(drive => drive.IsReady).Select(CreateDrive).OrderBy(p => p.Title);
			}
			else
			{
				// Subfolders come first, sorted by name, followed by the music files in the order
				// GetMusicFilesInFolder returns them.
				return Directory.GetDirectories(parentId).Select(CreateDirectory).OrderBy(p => p.Title).Concat(ComputerFile.GetMusicFilesInFolder(parentId, C));
			}
		}

		public override int GetItemCount(string parentId, JObject additionalData = null)
		{
			parentId = ComputerFile.DeserializePath(parentId);

			if (parentId == "-1")
			{
				return DriveInfo.GetDrives().Count(drive => drive.IsReady);
			}
			else
			{
				// This must equal the number of nodes GetItems returns for the same folder:
				// subfolders plus music files.
				return Directory.GetDirectories(parentId).Count() + ComputerFile.GetMusicFilesInFolder(parentId, C).Count();
			}
		}

		public override SDBSongList GetSdbList(string parentId, JObject additionalData = null)
		{
			var list = C.SDBA.NewSongList;
			foreach (var song in ComputerFile.GetMusicFilesInFolder(parentId,C))
			{
				list.Add(C.NowPlaying.GetNonDbTrack(ComputerFile.DeserializePath(song.ID)));
			}
			return list;
		}

		public override IEnumerable<string> GetSongIds(string parentId, JObject additionalData = null)
		{
			return ComputerFile.GetMusicFilesInFolder(parentId, C).Select(song =>
			{
				// Each ID is taken from the track that GetNonDbTrack returns for the file's
				// decoded path.
				return C.NowPlaying.GetNonDbTrack(ComputerFile.DeserializePath(song.ID)).ID.ToString();
			});
		}
	}
}
