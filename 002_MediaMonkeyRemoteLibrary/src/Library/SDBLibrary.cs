/*
 * Provides static helpers that run queries against the MediaMonkey database through a Controller
 * and collect their rows into ID lists or song lists. A lookup can run as raw SQL, as a song
 * query, or in two steps where the first query's value is formatted into a second song query. The
 * ID-list path fetches every database track in one query and then rebuilds the list in the
 * caller's order. Along the way it draws on the shared now-playing state for tracks that are not
 * in the database.
 */
using System;
using SongsDB;
using System.Linq;
using System.Collections.Generic;
using MediaMonkey_Remote_Library.MediaMonkey;

namespace MediaMonkey_Remote_Library.Library
{
    public static class SDBLibrary
    {
        private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        public static List<string> GetTrackIDsFromQuery(Controller controller, string query)
        {
            List<string> response = new List<string>();
            // Reads only the "ID" column of each row, returned as text.
            SDBDBIterator iter = controller.SDBA.Database.OpenSQL(query);
            while (!iter.EOF)
            {
                response.Add(iter.get_StringByName("ID"));
                iter.Next();
            }
            iter = null;

            return response;
        }

        public static SDBSongList GetSDBListFromFieldFromDB(Controller controller, string fetchField, string fetchSongs)
        {
            SDBDBIterator iter = controller.SDBA.Database.OpenSQL(fetchField);
            string songID = "";
            // Only the first column of the first row is used, and the loop breaks right after
            // reading it.
            while (!iter.EOF)
            {
                songID = iter[0];
                break;
            }
            iter = null;
            if (String.IsNullOrEmpty(songID))
                return controller.SDBA.NewSongList;
            // fetchSongs is a format string whose {0} placeholder receives the value read from the
            // first query.
            return GetSDBListFromSongQuery(controller, String.Format(fetchSongs, songID));
        }

        public static SDBSongList GetSDBListFromSongQuery(Controller controller, string query)
        {
            SDBSongList response = controller.SDBA.NewSongList;
            var iter = controller.SDBA.Database.QuerySongs(query);
            while (!iter.EOF)
            {
                response.Add(iter.Item);
                iter.Next();
            }
            iter = null;
            return response;
        }

        public static SDBSongData GetSongDataObjectFromSongID(Controller controller, string id)
        {
            // Parsing to int keeps non-numeric text out of the query string. Non-numeric input, or
            // no matching track, returns null.
            if (!int.TryParse(id, out var songId))
                return null;
            return controller.Db.QueryTracks($"ID = {songId}").FirstOrDefault();
        }

        public static SDBSongList GetSDBListFromSongIDs(Controller controller, List<string> ids)
        {
            if (ids == null || ids.Count == 0)
                return controller.SDBA.NewSongList;

            var map = new Dictionary<string, SDBSongData>();

            // Duplicate and non-numeric IDs are dropped before the query is built, for example
            // ["5","7","5"] gives "ID in (5,7)".
            var numericIds = ids.Where(p => int.TryParse(p, out _)).Distinct().ToList();
            var query = numericIds.Count == 1 ? $"ID = {numericIds[0]}" : "ID in (" + string.Join(",", numericIds) + ")";

            var iter = controller.SDBA.Database.QuerySongs(query);
            while (!iter.EOF)
            {
                var song = (SDBSongData)iter.Item;
                map[song.ID.ToString()] = song;
                iter.Next();
            }
            iter = null;

            // The output follows the order of the input ids, duplicates included. The map is only
            // a lookup.
            var response = controller.SDBA.NewSongList;
            // "-1" entries are skipped entirely.
            foreach (var id in ids.Where(p => p != "-1"))
            {
                // IDs starting with "-" are tracks outside the database and are resolved from the
                // now-playing NonDbTracks map instead of the query results.
                if (id.StartsWith("-"))
                {
                    // One that is still unknown after the playlist is scanned is left out.
                    if (!MMRS.Instance.Controller.NowPlaying.NonDbTracks.ContainsKey(id))
                        logger.Warn("Scanned playlist, found items: " + controller.NowPlaying.GetPlaylistIDs().ToArray().Length.ToString());
                    if (MMRS.Instance.Controller.NowPlaying.NonDbTracks.ContainsKey(id))
                        response.Add(MMRS.Instance.Controller.NowPlaying.NonDbTracks[id]);
                }
                else
                {
                    response.Add(map[id]);
                }
            }

            return response;
        }
    }
}
