/*
 * Browses songs by rating. The root lists twelve fixed rating buckets, and each bucket lists or
 * counts the songs with that Rating value. A bucket's node ID is its rating plus one, e.g. rating
 * 80 becomes "81" and unrated -1 becomes "0", and every query method subtracts one to recover the
 * rating. The bucket ratings run from 0 to 100 in steps of 10, plus -1 for unrated, with 20 per
 * star in the names.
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
    public class Rating : LibraryItemBase
    {
        public Rating(Controller c) : base(c, DataType.Rating)
        {

        }

        public override LibraryNode GetRootNode()
        {
            // The label is fixed text and matches the twelve values listed in GetItems.
            return new LibraryNode { Title = "Ratings", ID = "-1", DataType = DataType.Rating, Artist = "12 different ratings" };
        }

        public static LibraryNode Create(int item, DbHelper db)
        {
            // -1 marks that counting was skipped because SendFolderData is off, which leaves
            // Artist empty.
            var itemCount = MMRS.Instance.Settings.SendFolderData ? db.Count("SELECT Count(*) FROM Songs WHERE Rating = " + item) : -1;
            return new LibraryNode
            {
                Title = GetRatingName(item),
                DataType = DataType.Rating,
                ID = (item + 1).ToString(),
                Rating = item,
                Artist = itemCount == -1 ? "" : "Tracks: " + itemCount
            };
        }

        /// <summary>
        /// Divides by 20 and formats with one decimal, e.g. 90 gives "4.5 stars" and 20 gives "1.0
        /// star", the only singular. -1 and 0 get fixed names.
        /// </summary>
        private static string GetRatingName(int item)
        {
            if (item == -1)
                return "Unrated";
            if (item == 0)
                return "Zero stars";
            string ret = ((decimal)item / 20).ToString("n1") + " star";
            if (item != 20)
                ret += "s";
            return ret;
        }

        public override IEnumerable<LibraryNode> GetItems(string parentId, JObject additionalData = null)
        {
            // The root yields one node per value in this array, highest rating first; a bucket
            // yields its songs sorted by title.
            if (parentId == "-1")
                return new[] { 100, 90, 80, 70, 60, 50, 40, 30, 20, 10, 0, -1 }.Select(r => Create(r, Db));
            else
                return Song.GetSongs(Db, "WHERE Rating = " + (int.Parse(parentId) - 1), "SongTitle ASC");
        }

        public override int GetItemCount(string parentId, JObject additionalData = null)
        {
            // Matches the twelve buckets produced by GetItems without querying.
            if (parentId == "-1")
                return 12;
            return Song.GetSongCount(Db, "WHERE Rating = " + (int.Parse(parentId) - 1));
        }

        public override SongsDB.SDBSongList GetSdbList(string parentId, JObject additionalData = null)
        {
            return SDBLibrary.GetSDBListFromSongQuery(C, "Rating = " + (int.Parse(parentId) - 1) + " ORDER BY SongTitle ASC");
        }

        public override IEnumerable<string> GetSongIds(string parentId, JObject additionalData = null)
        {
            return GetSongIdsWhere("Rating = " + (int.Parse(parentId) - 1) + " ORDER BY SongTitle ASC");
        }
    }
}
