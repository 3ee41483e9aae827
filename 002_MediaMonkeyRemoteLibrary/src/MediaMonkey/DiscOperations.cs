/*
 * Finds songs in the SongsDB database by ID, by file name and title, or by path, building each
 * query as a string with single quotes doubled. Directory helpers list folders from disk and map
 * the files on disk to their database songs, so files not in the database drop out. The path-based
 * queries drop the first character of each path before matching.
 */
using MediaMonkey_Remote_Library.LibraryItems;
using SongsDB;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;

namespace MediaMonkey_Remote_Library.MediaMonkey
{
    public class DiscOperations
    {
        private readonly Controller _controller;

        public DiscOperations(Controller c)
        {
            _controller = c;
        }

        public SDBSongData GetSongDataObjectFromID(int id)
        {
            // The numeric ID is quoted like a string value in the query.
            var q = "ID = '" + id.ToString() + "'";
            var iter = _controller.SDBA.Database.QuerySongs(q);
            var songData = iter.Item;

            return songData;
        }

        public SDBSongData GetSongDataObjectFromInfo(string fileName, string title, int length)
        {
            // LIKE '%name' matches any stored path that ends with the file name; EscapeQuery makes
            // @, % and _ in the name literal under ESCAPE '@'.
            var q = $"SongPath LIKE '%{EscapeQuery(fileName)}' ESCAPE '@' AND SongTitle = '{title.Replace("'", "''")}'";
            var iter = _controller.SDBA.Database.QuerySongs(q);
            var songData = iter.Item;

            return songData;
        }

        public IEnumerable<SDBSongData> GetSongDataObjectsFromFiles(string[] files)
        {
            // An empty array yields nothing, which also avoids building an empty IN () list.
            if (files.Length == 0)
                yield break;

            // Each path has its quotes doubled and then its first character dropped, e.g.
            // C:\a'b.mp3 becomes ':\a''b.mp3' in the list.
            var q = $"SongPath IN ({string.Join(", ", files.Select(p => "'" + p.Replace("'", "''").Substring(1) + "'"))})";
            var it = _controller.SDBA.Database.QuerySongs(q);
            for(; !it.EOF; it.Next())
                yield return it.Item;
        }

        public SDBSongData GetSongDataObjectFromPath(string path)
        {
            var q = "SongPath = '" + path.Replace("'", "''").Substring(1) + "'";
            var iter = _controller.SDBA.Database.QuerySongs(q);

            SDBSongData songData = null;

            // Only the first matching row is taken; null is returned when the query has no rows.
            for (; !iter.EOF; iter.Next())
            {
                songData = iter.Item;
                break;
            }
            iter = null;
            return songData;
        }

        private string EscapeQuery(string q)
        {
            // @ is doubled before % and _ are prefixed, so the added escape signs are not doubled
            // again; e.g. 50%_a@b becomes 50@%@_a@@b.
            return q.Replace("'", "''").Replace("@", "@@").Replace("%", "@%").Replace("_", "@_");
        }

        public List<SDBSongData> GetSongDataObjectsFromDirectory(string directory)
        {
            // Songs are sorted by TrackOrder, not by file name.
            return GetSongDataObjectsFromFiles(Directory.GetFiles(directory, "*.*")).OrderBy(p => p.TrackOrder).ToList();
        }

        /// <summary>
        /// Yields subfolder names prefixed "d" first, then file names of database songs prefixed
        /// "f", in track order.
        /// </summary>
        public IEnumerable<string> GetSongsFromDirectory(string path)
        {
            foreach (var dir in Directory.GetDirectories(path))
                yield return "d" + Path.GetFileName(dir);
            foreach (var file in GetSongDataObjectsFromDirectory(path))
                yield return "f" + Path.GetFileName(file.Path);
        }
    }	
}
