/*
 * Groups songs by year. Stored Year values are treated as the year times 10000 plus a remainder,
 * so Year/10000 gives the year, and year Y covers values from Y*10000 up to but not including
 * Y*10000+10000. The root lists distinct years, and each year lists the albums with a song in that
 * range through Album.GetAlbums. Song-level methods share the same range through GetSongQuery.
 * Songs with Year -1 are left out of the year list.
 */
using System.Collections.Generic;
using System.Linq;
using MediaMonkey_Remote_Library.Enums;
using MediaMonkey_Remote_Library.Helpers;
using MediaMonkey_Remote_Library.Library;
using MediaMonkey_Remote_Library.MediaMonkey;
using Newtonsoft.Json.Linq;
using static MediaMonkey_Remote_Library.Helpers.DbHelper;

namespace MediaMonkey_Remote_Library.LibraryItems
{
    public class Year : LibraryItemBase
    {
        public Year(Controller c) : base(c, DataType.Year)
        {

        }

        public override LibraryNode GetRootNode()
        {
            // Min and Max throw on an empty array, so this needs at least one song with a Year
            // other than -1.
            var all = Db.Query("SELECT DISTINCT Year/10000 FROM Songs WHERE Year != -1").Select(p => p.GetInt(0)).ToArray();
            return new LibraryNode { Title = "Years", ID = "-1", DataType = DataType.Year, Artist = $"From {all.Min()} to {all.Max()}" };
        }

        public static LibraryNode Create(SdbDbWrapper w, DbHelper db)
        {
            var lbi = new LibraryNode();
            // The year text serves as both ID and Title, e.g. "1971".
            lbi.ID = lbi.Title = w.GetString(0);
            lbi.DataType = DataType.Year;
            if (MMRS.Instance.Settings.SendFolderData)
            {
                // Counts distinct albums, ignoring IDAlbum -1, that have a song in the year's
                // range; e.g. 1971 covers 19710000 through 19719999.
                var albumCount = db.Count($"SELECT COUNT(*) FROM (SELECT DISTINCT IDAlbum FROM Songs WHERE IDAlbum != -1 AND Year >= {EscapeQuery(lbi.Title)} * 10000 AND Year < {EscapeQuery(lbi.Title)} * 10000 + 10000 ORDER BY Album ASC)");
                // The singular "album" is used only for a count of exactly 1.
                lbi.Artist = $"{albumCount} album{(albumCount == 1 ? "" : "s")}";
            }

            return lbi;
        }

        public override IEnumerable<LibraryNode> GetItems(string parentId, JObject additionalData = null)
        {
            if (parentId == "-1")
                return Db.Query("SELECT DISTINCT Year/10000 FROM Songs WHERE Year != -1 ORDER BY Year ASC").Select(w => Create(w, Db));

            else
            {
                var year = int.Parse(parentId);
                // The album IDs found in the range are placed inside an ID IN (...) filter, so an
                // album is listed if any of its songs falls in the year.
                var albumIds = Db.ConatenatedList($"SELECT DISTINCT IDAlbum FROM Songs WHERE Year >= {year} * 10000 AND Year < {year} * 10000 + 10000 ORDER BY Album ASC");
                return Album.GetAlbums(Db, "WHERE ID IN (" + albumIds + ")");
            }
        }

        public override int GetItemCount(string parentId, JObject additionalData = null)
        {

            if (parentId == "-1")
                return Db.Count("SELECT COUNT(*) FROM (SELECT DISTINCT Year/10000 FROM Songs WHERE Year != -1 ORDER BY Year ASC)");
            else
            {
                var year = int.Parse(parentId);
                // Same album selection as GetItems, counted instead of listed.
                var albumIds = Db.ConatenatedList($"SELECT DISTINCT IDAlbum FROM Songs WHERE Year >= {year} * 10000 AND Year < {year} * 10000 + 10000 ORDER BY Album ASC");
                return Album.GetAlbumCount(Db, "WHERE ID IN (" + albumIds + ")");
            }
        }

        public override SongsDB.SDBSongList GetSdbList(string parentId, JObject additionalData = null)
        {
            return SDBLibrary.GetSDBListFromSongQuery(C, GetSongQuery(parentId));
        }

        /// <summary>
        /// Builds the range condition without a WHERE keyword, e.g. "1971" gives Year &gt;= 1971 *
        /// 10000 AND Year &lt; 1971 * 10000 + 10000. GetSdbList and GetSongIds both pass this
        /// condition on.
        /// </summary>
        private static string GetSongQuery(string parentId)
        {
            var year = int.Parse(parentId);
            return $"Year >= {year} * 10000 AND Year < {year} * 10000 + 10000";
        }

        public override IEnumerable<string> GetSongIds(string parentId, JObject additionalData = null)
        {
            return GetSongIdsWhere(GetSongQuery(parentId));
        }
    }
}
