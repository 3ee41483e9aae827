/*
 * Runs SQL against the database exposed by the controller and turns the result iterators into lazy
 * row sequences, counts, comma-joined lists and single values, plus song sequences and song lists
 * for song queries. The list and single-value helpers build on Query.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using MediaMonkey_Remote_Library.MediaMonkey;
using SongsDB;

namespace MediaMonkey_Remote_Library.Helpers
{
    public class DbHelper
    {
        private readonly Controller _controller;

        public DbHelper(Controller controller)
        {
            _controller = controller;
        }

        /// <summary>
        /// Yields the same SdbDbWrapper for every row; it reads whatever row the iterator is on, so
        /// each row must be read before the loop advances, and collecting the results with ToList
        /// gives copies of one wrapper rather than one per row.
        /// </summary>
        public IEnumerable<SdbDbWrapper> Query(string sql)
        {

            SDBDBIterator iter = _controller.SDBA.Database.OpenSQL(sql);
            var wrapper = new SdbDbWrapper(iter);

            while (!iter.EOF)
            {
                yield return wrapper;
                iter.Next();
            }
        }

        public int Count(string query)
        {
            var iter = _controller.SDBA.Database.OpenSQL(query);

            // Returns -1 when there is no row; a first column that doesn't parse yields 0, since
            // TryParse sets its output to 0 on failure.
            var result = -1;
            while (!iter.EOF)
            {
                int.TryParse(iter[0], out result);
                break;
            }

            iter = null;

            return result;
        }

        public string ConatenatedList(string sql)
        {
            var ret = new StringBuilder();
            var isFirst = true;

            foreach (var w in Query(sql))
            {
                ret.Append(isFirst ? "" : ",");
                ret.Append(w.GetString(0));
                isFirst = false;
            }

            return ret.ToString();
        }

        public string FirstOrDefault(string sql, int index = 0, string def = "")
        {
            // Enumeration stops before Next is called, so the wrapper still sits on the first row
            // when it is read.
            var firstRow = Query(sql).FirstOrDefault();
            return firstRow != null ? firstRow.GetString(index) : def;
        }

        public string FirstOrDefault(string sql, string key, string def = "")
        {
            var firstRow = Query(sql).FirstOrDefault();
            return firstRow != null ? firstRow.GetString(key) : def;
        }

        public static string EscapeQuery(string q)
        {
            // Any @ is doubled before % and _ get an @ in front, so the added signs are not
            // doubled again: "it's 5%" becomes "it''s 5@%".
            return q.Replace("'", "''").Replace("@", "@@").Replace("%", "@%").Replace("_", "@_");
        }

        public IEnumerable<SDBSongData> QueryTracks(string sql)
        {
            SDBSongIterator iter = _controller.SDBA.Database.QuerySongs(sql);

            while(!iter.EOF)
            {
                yield return iter.Item;
                iter.Next();
            }            
        }

        public SDBSongList QueryTrackList(string sql)
        {
            var ret = _controller.SDBA.NewSongList;
            var iter = _controller.SDBA.Database.QuerySongs(sql);

            while(!iter.EOF)
            {
                ret.Add(iter.Item);
                iter.Next();
            }

            iter = null;

            return ret;
        }
    }
}
