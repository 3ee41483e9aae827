/*
 * Base for each library item type: subclasses supply items, counts, song lists and song IDs under
 * a parent ID, while the base holds the controller, its DbHelper and the data type, and offers
 * helpers for count captions and ordered song ID queries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MediaMonkey_Remote_Library.Helpers;
using MediaMonkey_Remote_Library.Library;
using MediaMonkey_Remote_Library.MediaMonkey;
using Newtonsoft.Json.Linq;

namespace MediaMonkey_Remote_Library.LibraryItems
{
    public abstract class LibraryItemBase
    {
        protected readonly Controller C;
        protected readonly DbHelper Db;

        public Enums.DataType Type { get; private set; }

        public abstract IEnumerable<LibraryNode> GetItems(string parentId, JObject additionalData = null);
        public abstract int GetItemCount(string parentId, JObject additionalData = null);
        public abstract SongsDB.SDBSongList GetSdbList(string parentId, JObject additionalData = null);
        public abstract IEnumerable<string> GetSongIds(string parentId, JObject additionalData = null);

        public bool SendFolderData
        {
            get
            {
                return MMRS.Instance.Settings.SendFolderData;          
            }
        }

        protected LibraryItemBase(Controller c, Enums.DataType type)
        {
            C = c;
            Db = c.Db;

            Type = type;
        }

        protected string FormatOrEmpty(string format, int count)
        {
            // Counts below 1 give an empty caption; otherwise the count goes in at {0} or is
            // appended: with format "{0} songs" and count 1234 the result is "1,234 songs" under a
            // culture using commas.
            if (count < 1)
            {
                return "";
            }

            if (format.Contains("{0}"))
            {
                return string.Format(format, count.ToString("n0"));
            }

            return format + count.ToString("n0");
        }

        protected string CountAndFormat(string countSql, string format)
        {
            // Skips the count query entirely when folder data sending is off.
            if (!SendFolderData)
            {
                return "";
            }

            return FormatOrEmpty(format, Db.Count(countSql));
        }
        
        protected IEnumerable<string> GetSongIdsWhere(string query)
        {
            // The condition is inserted verbatim; the cast orders track numbers numerically, so 9
            // comes before 10.
            return Db.Query($"SELECT Songs.ID FROM Songs WHERE {query} ORDER BY AlbumArtist, Album, DiscNumber, CAST(TrackNumber as INTEGER)").Select(w => w.GetString(0));
        }

        public virtual LibraryNode GetRootNode()
        {
            throw new NotSupportedException();
        }
    }
}
