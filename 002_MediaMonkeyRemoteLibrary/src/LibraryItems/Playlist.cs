/*
 * Browses the playlist tree. Root ID "-1" maps to parent 0; a playlist with child playlists lists
 * those children, and one without children lists its tracks. Child rows come from the Playlists
 * table through Db, while track lists and counts come from playlist objects fetched through C.SDBA
 * by name or by ID. GetItemCount follows the same rule, returning the child count if there is one
 * and otherwise the track count. GetLinearList flattens the tree to the non-auto playlists that
 * are no other playlist's parent.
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
    public class Playlist : LibraryItemBase
    {
        public Playlist(Controller c) : base(c, DataType.Playlist)
        {

        }

        public override LibraryNode GetRootNode()
        {
            // The count query runs only when SendFolderData is set; otherwise 0 is passed on.
            var count = SendFolderData ? GetItemCount("-1") : 0;
            return new LibraryNode { Title = "Playlists", ID = "-1", DataType = DataType.Playlist, Artist = FormatOrEmpty("Playlists: ", count) };
        }

        public override IEnumerable<LibraryNode> GetItems(string parentId, JObject additionalData = null)
        {
            // The root ID "-1" stands for the top-level playlists, which are queried with
            // ParentPlaylist 0.
            if (parentId == "-1")
                parentId = "0";

            // First select playlists
            bool hasAutoPlaylists = false;
            foreach (var w in Db.Query("SELECT IDPlaylist, PlaylistName, IsAutoPlaylist FROM Playlists WHERE ParentPlaylist = " + int.Parse(parentId) + " ORDER BY case when PlaylistName like 'the %' then trim(substr(PlaylistName, 4)) else PlaylistName end"))
            {
                var name = w.GetString("PlaylistName");
                var pl = new LibraryNode { ID = w.GetString("IDPlaylist"), Title = name, DataType = DataType.Playlist };
                string isAutoPlaylist = w.GetString("IsAutoPlaylist");

                SongsDB.SDBPlaylist playlist;

                // For regular playlists with SendFolderData on, the playlist object is looked up
                // by name to count its children and tracks. If both labels come out empty, the
                // node is shown as "Empty playlist". Auto playlists only get a fixed label.
                if (MMRS.Instance.Settings.SendFolderData && isAutoPlaylist != "1")
                {
                    playlist = C.SDBA[name];
                    pl.Album = FormatOrEmpty("Playlists: ", playlist.ChildPlaylists.Count);
                    pl.Artist = FormatOrEmpty("Tracks: ", playlist.Tracks.Count);
                    if (string.IsNullOrEmpty(pl.Album + pl.Artist))
                        pl.Artist = "Empty playlist";
                }
                else if (isAutoPlaylist == "1") //There is nothing for auto playlists to add in this view, so why query them?
                    pl.Artist = "Auto playlist";

                // This is set for every child row, not only for auto playlists, so any child
                // playlist at all stops the tracks below from being yielded.
                hasAutoPlaylists = true;
                yield return pl;
            }

            if (hasAutoPlaylists)
                yield break;

            // Then the content of the playlist
            var list = C.SDBA.get_PlaylistByID(int.Parse(parentId)).Tracks;
            for (int i = 0; i < list.Count; i++)
                yield return new LibraryNode(list[i]);

            yield break;
        }

        public override int GetItemCount(string parentId, JObject additionalData = null)
        {
            if (parentId == "-1")
                parentId = "0";
            // Same rule as GetItems: a nonzero child count is returned, otherwise the track count
            // of the playlist itself.
            int count = Db.Count("SELECT COUNT(1) FROM Playlists WHERE ParentPlaylist = " + int.Parse(parentId));
            if (count > 0)
                return count;
            return C.SDBA.get_PlaylistByID(int.Parse(parentId)).Tracks.Count;
        }

        public override SongsDB.SDBSongList GetSdbList(string parentId, JObject additionalData = null)
        {
            // parentId is used as given, so the root ID "-1" is not mapped to 0 here.
            return C.SDBA.get_PlaylistByID(int.Parse(parentId)).Tracks;
        }

        public override IEnumerable<string> GetSongIds(string parentId, JObject additionalData = null)
        {
            // Yields each track's ID as a string, in playlist order.
            var tracks = GetSdbList(parentId);
            for (int i = 0; i < tracks.Count; i++)
                yield return tracks[i].ID.ToString();
        }

        /// <summary>
        /// Fetches all non-auto playlists in one query, collects the distinct ParentPlaylist
        /// values, and keeps only playlists whose ID is not among them, i.e. the leaves. For
        /// example, playlists 5 (parent 0) and 7 (parent 5) yield only 7. IDs are compared as
        /// strings, and results keep the name order that ignores a leading "the ".
        /// </summary>
        public IEnumerable<LibraryNode> GetLinearList()
        {
            // First get ALL playlists as a flat list
            var pls = Db.Query("SELECT IDPlaylist, PlaylistName, ParentPlaylist FROM Playlists WHERE IsAutoPlaylist = 0 ORDER BY case when PlaylistName like 'the %' then trim(substr(PlaylistName, 4)) else PlaylistName end")
                .Select(p => new { Id = p.GetString("IDPlaylist"), Name = p.GetString("PlaylistName"), ParentId = p.GetString("ParentPlaylist") }).ToList();

            // Now get a list of all parents
            var parents = pls.Select(p => p.ParentId).Distinct().ToList();

            // Lastly return all playlists that are not a parent of any other playlist
            return pls.Where(p => !parents.Contains(p.Id)).Select(w => new LibraryNode { ID = w.Id, Title = w.Name, DataType = DataType.Playlist });
        }
    }
}
