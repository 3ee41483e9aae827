/*
 * Serves browse and playback requests for the media library by dispatching each request to a
 * per-type handler, held in a dictionary keyed by DataType that the constructor builds once.
 * Browse calls look up the handler and return its items, counts or root node; unknown types yield
 * an empty list, zero, a message or an exception depending on the call. Play calls turn a
 * selection into song ids or an SDBSongList, optionally shuffle it, and pass it to the private
 * PlaySongs, which replaces, inserts or appends to the now-playing list and returns a message for
 * the user. Track details, ratings and playlist edits act directly on song and playlist objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.CSharp.RuntimeBinder;
using MediaMonkey_Remote_Library.Communication;
using MediaMonkey_Remote_Library.Communication.Translators;
using MediaMonkey_Remote_Library.Enums;
using MediaMonkey_Remote_Library.Helpers;
using MediaMonkey_Remote_Library.LibraryItems;
using MediaMonkey_Remote_Library.MediaMonkey;
using Newtonsoft.Json.Linq;
using SongsDB;
using Binder=Microsoft.CSharp.RuntimeBinder.Binder;

namespace MediaMonkey_Remote_Library.Library
{
    public class Library
    {
        private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        private readonly Dictionary<DataType, LibraryItemBase> _libraryItems;
        private readonly Controller _controller;
        private readonly DbHelper _db;

        public Library(Controller c)
        {
            _controller = c;
            _db = c.Db;

            // ToDictionary throws if two handlers report the same Type, so every handler added
            // here needs a distinct Type value.
            _libraryItems = new LibraryItemBase[]
                {
                    new Rating(c),
                    new Location(c),
                    new Genre(c),
                    new Artist(c),
                    new ClassificationContainer(c),
                    new GenreArtist(c),
                    new Playlist(c),
                    new Year(c),
                    new ClassificationBase(c, Classification.Mood),
                    new ClassificationBase(c, Classification.Occasion),
                    new ClassificationBase(c, Classification.Quality),
                    new ClassificationBase(c, Classification.Tempo),
                    new GenreArtistAlbum(c),
                    new ComputerFolder(c),
                    new Album(c),
                    new AlbumArtist(c),
                    new ArtistAlbum(c),
                    new Song(c),
                    new AllTracks(c),
                    new ComputerFile(c),
                    new Search(c)
                }.ToDictionary(p => p.Type, p => p);
        }

        public IEnumerable<LibraryNode> GetLinearPlaylistList()
        {
            // Relies on the handler stored under DataType.Playlist being a Playlist instance;
            // anything else makes this cast throw.
            var pl = (Playlist)_libraryItems[DataType.Playlist];
            return pl.GetLinearList();
        } 

        public IEnumerable<LibraryNode> GetContents(DataType type, string id, JObject additionalData = null)
        {
            // An unknown type returns an empty sequence instead of throwing, so callers can
            // enumerate the result without checking first.
            if (!_libraryItems.ContainsKey(type))
            {
                return new LibraryNode[] { };
            }

            return _libraryItems[type].GetItems(id, additionalData);
        }

        public int GetContentCount(DataType type, string id, JObject additionalData = null)
        {
            if (!_libraryItems.ContainsKey(type))
            {
                return 0;
            }

            return _libraryItems[type].GetItemCount(id, additionalData);
        }

        public IEnumerable<LibraryNode> GetLibraryRoot()
        {
            // The order of this array is the order of the root menu. A type that is not registered
            // throws KeyNotFoundException, and a handler whose GetRootNode fails throws as well;
            // both cases are caught, logged and dropped, so the rest of the root still loads.
            var ln = new[]
                {
                    DataType.AllTracks,
                    DataType.Genre,
                    DataType.Album,
                    DataType.AlbumArtist,
                    DataType.Artist,
                    DataType.Year,
                    DataType.Rating,
                    DataType.Classification,
                    DataType.Playlist,
                    DataType.Folder,
                    DataType.ComputerFolder,
                    DataType.Search
                }.Select(p =>
                     {
                         try
                         {
                             return _libraryItems[p].GetRootNode();
                         }
                         catch (Exception e)
                         {
                             logger.Warn(e, "Failed to get root node for " + p.ToString());
                             return null;
                         }
                     }).Where(p => p != null)
                .ToArray();

            // Indexes are assigned after failed entries are removed, so they stay contiguous: if
            // Genre fails, Album gets index 1 instead of 2.
            for (var i = 0; i < ln.Count(); i++)
            {
                ln[i].Index = i;
            }

            return ln;
        }

        public string PlayMultiple(Commands cmd, PlaySelectedNode[] nodes, LibraryNode parent, bool shuffled)
        {
            logger.Debug("Got play multiple command; cmd=" + cmd.ToString());

            // Selections made inside the now-playing list are resolved against the player's
            // current list, not against a library handler.
            if (parent.DataType == DataType.NowPlaying)
            {
                return PlayMultipleFromNowPlaying(cmd, nodes, shuffled);
            }

            // When every selected node already carries its id, the ids are used directly.
            // Otherwise the parent's children are enumerated again and picked by position.
            var loaded = nodes.All(p => p.IsLoaded);
            var nds = loaded
                          ? nodes
                          : GetNodesFromIndexes(nodes.Select(p => p.Index), parent)
                                .Select(PlaySelectedNode.FromLibraryNode);

            if (!nds.Any())
            {
                return "Nothing to play.";
            }

            // Each node is expanded into song ids through the handler for its own type, so an
            // album node gives all of its tracks, and the ids are flattened in selection order. A
            // node type with no registered handler throws here.
            var ids = nds
                .SelectMany(p => _libraryItems[p.Type].GetSongIds(p.Id)).ToList();

            return PlaySongs(SDBLibrary.GetSDBListFromSongIDs(_controller, ids), cmd, shuffled);
        }

        private string PlayMultipleFromNowPlaying(Commands cmd, PlaySelectedNode[] nodes, bool shuffled)
        {
            // Uses the same split between loaded and unloaded nodes; ids resolved from indexes are
            // converted to strings to match PlaySelectedNode.Id.
            var idsstring = nodes.All(p => p.IsLoaded) 
                ? nodes.Select(p => p.Id) 
                : _controller.NowPlaying.GetIdsFromIndexes(nodes.Select(p => p.Index)).Select(p => p.ToString());

            if (!idsstring.Any())
            {
                return "Nothing to play.";
            }

            return PlaySongs(SDBLibrary.GetSDBListFromSongIDs(_controller, idsstring.ToList()), cmd, shuffled);
        }

        private IEnumerable<LibraryNode> GetNodesFromIndexes(IEnumerable<int> indexes, LibraryNode parent)
        {
            // ToDictionary throws if the same index appears twice. Matches are returned in the
            // parent's order, not request order: indexes {5, 2} return item 2 first and then item
            // 5. Indexes beyond the end are ignored.
            var needsLoading = indexes.ToDictionary(p => p, p => 0);
                //temp dict of sorts, to see whats  in metadata packet, and thats not
            
            if (needsLoading.Any())
            {
                var all = _libraryItems[parent.DataType].GetItems(parent.ID, parent.AdditionalData);
                var index = 0;
                foreach (var i in all)
                {
                    if (needsLoading.ContainsKey(index))
                    {
                        yield return i;
                    }
                    index++;
                }
            }
        }

        public string Play(string type, string id, int index, Commands cmd, bool shuffled)
        {
            logger.Debug("Got play command; type=" + type + ", id=" + id + ", index=" + index + ", cmd=" + cmd.ToString());

            // type arrives as a numeric string; int.Parse throws FormatException on anything that
            // is not a number.
            var typeint = (DataType)int.Parse(type);

            //was playing from NowPlaying
            if (typeint == DataType.NowPlaying && index > -1)
            {
                // The index is trusted only if the entry's ID matches id or id is blank. A stale
                // index, such as one left after the list changed, falls through to the library
                // path below.
                var nd = _controller.SDBA.Player.CurrentPlaylist[index];
                if (nd != null && (nd.ID.ToString() == id || string.IsNullOrWhiteSpace(id)))
                {
                    //chck if it's exactly the same
                    switch (cmd)
                    {
                        case Commands.PlayLibraryNode:
                            // Jumps to the existing entry in place instead of rebuilding the
                            // now-playing list.
                            _controller.NowPlaying.PlayNowByIndex(index);
                            return "Started playing '" + nd.Title + "'.";
                        case Commands.PlayLibraryNodeNext:
                            _controller.NowPlaying.PlayNext(nd, true);
                            return "Added '" + nd.Title + "' to be played next.";
                        case Commands.PlayLibraryNodeLast:
                            _controller.NowPlaying.PlayLast(nd, true);
                            return "Added '" + nd.Title + "' to be played last.";
                        default:
                            throw new Exception("Invalid play command.");
                    }
                }
            }
            if (!_libraryItems.ContainsKey(typeint))
            {
                return "Can't play this library item.";
            }

            return PlaySongs(_libraryItems[typeint].GetSdbList(id), cmd, shuffled);
        }

        private string PlaySongs(SDBSongList songs, Commands cmd, bool shuffled)
        {
            // A null list means the songs could not be resolved; callers get an exception instead
            // of a message.
            if (songs == null)
            {
                throw new Exception("Couldn't find the given songs.");
            }

            if (shuffled)
            {
                // Shuffling happens before the dispatch, so the queued order is the shuffled one.
                // The single-node and multi-node variants of each command share one action.
                songs = NowPlaying.ShuffleList(songs);
            }

            switch (cmd)
            {
                case Commands.PlayLibraryNodes:
                case Commands.PlayLibraryNode:
                    _controller.NowPlaying.SetList(songs);
                    // "n0" adds group separators, so 1234 tracks prints as "1,234" in an English
                    // culture.
                    return "Cleared playlist, added " + songs.Count.ToString("n0") + " tracks.";
                case Commands.PlayLibraryNodesNext:
                case Commands.PlayLibraryNodeNext:
                    _controller.NowPlaying.PlayNext(songs);
                    return "Added " + songs.Count.ToString("n0") + " tracks to be played next.";
                case Commands.PlayLibraryNodesLast:
                case Commands.PlayLibraryNodeLast:
                    _controller.NowPlaying.PlayLast(songs);
                    return "Added " + songs.Count.ToString("n0") + " tracks to be played last.";
                default:
                    throw new Exception("Invalid play command.");
            }
        }

        public string PlaySongs(List<string> ids, Commands cmd, bool shuffled)
        {
            logger.Debug("Going to play '" + ids.Count + "' songs.");

            var songsList = SDBLibrary.GetSDBListFromSongIDs(_controller, ids);

            return PlaySongs(songsList, cmd, shuffled);
        }

        public void SetRating(int songID, int value)
        {
            // The value is written unchanged. UpdateDB stores it in the library database and
            // WriteTags stores it in the file's tags.
            var sd = SDBLibrary.GetSongDataObjectFromSongID(_controller, songID.ToString());

            if (sd == null)
            {
                logger.Warn("Failed to locate song for rating: '" + songID + "', " + value);
                throw new Exception("Couldn't locate this song!");
            }
            sd.Rating = value;
            sd.UpdateDB();
            sd.WriteTags();
        }

        public List<string[]> GetTrackDetails(int id)
        {
            // id is an int, so the filter text is always a plain number.
            var sd = _controller.Db.QueryTracks("ID = " + id).FirstOrDefault();

            if (sd == null)
            {
                return new List<string[]>();
            }

            var ls = new List<string[]>();
            // Each row is [key, label, text]. Null or blank values are skipped, and a failing
            // ToString is logged, so one bad field does not stop the others. Errors raised while
            // evaluating an argument such as sd.Artist.Name happen before this body runs and are
            // not caught here.
            Action<string, string, object> add = (did, name, value) =>
                {
                    try
                    {
                        if (value == null)
                        {
                            return;
                        }

                        if (string.IsNullOrWhiteSpace(value.ToString()))
                        {
                            return;
                        }
                        ls.Add(new[] { did, name, value.ToString() });
                    }
                    catch(Exception e)
                    {
                        logger.Error(e, "Couldn't add detail '" + did + "', '" + name + "', '" +
                                        (value == null ? "null" : value.ToString()) + "'");
                    }
                };

            add("title", "Title", sd.Title);
            add("artist", "Artist", sd.Artist.Name);
            add("album", "Album", sd.Album.Name);
            // A year of 0 or less is left out instead of being shown as 0.
            if (sd.Year > 0)
            {
                add("year", "Year", sd.Year);
            }
            add("albart", "Album artist", sd.AlbumArtistName);
            add("orgtitle", "Original title", sd.OriginalTitle);
            if (sd.OriginalYear > 0)
            {
                add("orgyear", "Original year", sd.OriginalYear);
            }
            add("orgartist", "Original artist", sd.OriginalArtist);
            add("orglyric", "Original lyricist", sd.OriginalLyricist);
            add("cond", "Conductor", sd.Conductor);
            add("band", "Band", sd.Band);
            add("author", "Author", sd.Author);
            add("lyric", "Lyricist", sd.Lyricist);
            add("composer", "Composer", sd.MusicComposer);
            add("genre", "Genre", sd.Genre);
            // A rating of -1 means unrated; otherwise 70 becomes 3.5 and is shown as "3.5 stars".
            add("rating", "Rating", sd.Rating == -1 ? "Not rated" : RatingToReadable(sd.Rating).ToString("n1") + " stars");
            add("lastplay", "Last played", sd.LastPlayed.ToString());
            add("playcount", "Play count", sd.PlayCounter.ToString());
            add("length", "Length", sd.SongLengthString);
            add("order", "Track number", sd.TrackOrder.ToString());
            add("comment", "Comment", sd.Comment);
            add("mood", "Mood", sd.Mood);
            add("tempo", "Tempo", sd.Tempo);
            add("occ", "Occasion", sd.Occasion);
            add("qual", "Quality", sd.Quality);
            // Integer division truncates, so 128500 is shown as 128.
            add("bitr", "Bitrate", (sd.Bitrate / 1000).ToString());
            add("sampler", "Sample rate", sd.SampleRate.ToString());
            add("publ", "Publisher", sd.Publisher);
            add("c1", "Custom 1", sd.Custom1);
            add("c2", "Custom 2", sd.Custom2);
            add("c3", "Custom 3", sd.Custom3);
            add("c4", "Custom 4", sd.Custom4);
            add("c5", "Custom 5", sd.Custom5);
            add("copy", "Copyright", sd.Copyright);

            add("filename", "File name", System.IO.Path.GetFileName(sd.Path));
            add("path", "Path", sd.Path);

            return ls;
        }

        /// <summary>
        /// Clamps the input to -1..100, then maps it to 0..5 stars in twentieths: 100 gives 5 and
        /// 50 gives 2.5. The value -1 is returned as -1.
        /// </summary>
        private double RatingToReadable(int rating)
        {
            if (rating < -1)
            {
                rating = -1;
            }

            if (rating > 100)
            {
                rating = 100;
            }

            if (rating == -1)
            {
                return -1;
            }

            return rating / 20f;
        }

        public IEnumerable<LibraryNode> GetSongList(SDBSongList songs)
        {
            // The list is produced lazily; every node shares the controller's art buffer.
            for (var i = 0; i < songs.Count; i++)
            {
                yield return new LibraryNode(songs[i], _controller.ArtBuffer);
            }
        }

        public string[] GetListsFromDB()
        {
            // Rows come grouped by list type and then in sort order. Each row becomes the type and
            // the text joined by "µ", with every "€" removed from the text.
            return _db.Query(@"SELECT IDListType, TextData FROM Lists ORDER BY IDListType, SortOrder ASC")
                .Select(w => w.GetString(0) + "µ" + w.GetString(1).Replace("€", "")).ToArray();
        }

        public JObject GetJsonContents(LibraryData node, int start, int count)
        {
            if (!_libraryItems.ContainsKey(node.Type))
            {
                // Unlike GetContents, an unknown type throws here.
                throw new System.IO.InvalidDataException("Can't open this library item.");
            }

            var retval = new JObject();
            var li = _libraryItems[node.Type];
            // count is the total number of items, not the page size. items is the slice from
            // start, so start 50 with count 25 returns items 50 to 74 out of the full enumeration.
            retval["count"] = li.GetItemCount(node.Id);
            retval["items"] = JArray.FromObject(li.GetItems(node.Id).Skip(start).Take(count));
            return retval;
        }

        public string AddToNewPlaylist(string name, PlaySelectedNode[] nodes)
        {
            try
            {
                // The new playlist is created as a child of the playlist returned by SDBA[""].
                // Flatten then expands the selected nodes into individual tracks before their ids
                // are added.
                var pl = MMRS.Instance.Controller.SDBA[""].CreateChildPlaylist(name);
                nodes = PlaySelectedNode.Flatten(this, nodes).ToArray();
                pl.AddTracks(SDBLibrary.GetSDBListFromSongIDs(MMRS.Instance.Controller, nodes.Select(p => p.Id).ToList()));
                // The reported number is the count of flattened tracks, not the number of nodes
                // selected. Any failure is logged and returned as a message instead of being
                // thrown.
                return "Added " + nodes.Length + " track" + (nodes.Length == 1 ? "" : "s") + " to the playlist '" + name + "'.";
            }
            catch (Exception e)
            {
                logger.Error(e, "Failed to create new playlist: " + name + "; " + nodes.Length);
                return "Failed to add to playlist: " + e.Message;
            }
        }

        public string AddToPlaylist(int pId, PlaySelectedNode[] nodes)
        {
            try
            {
                // The target playlist is looked up by its ID, and the message uses that playlist's
                // own title.
                var pl = MMRS.Instance.Controller.SDBA.get_PlaylistByID(pId);
                nodes = PlaySelectedNode.Flatten(this, nodes).ToArray();
                pl.AddTracks(SDBLibrary.GetSDBListFromSongIDs(MMRS.Instance.Controller, nodes.Select(p => p.Id).ToList()));
                return "Added " + nodes.Length + " track" + (nodes.Length == 1 ? "" : "s") + " to the playlist '" + pl.Title + "'.";
            }
            catch (Exception e)
            {
                logger.Error(e, "Failed to add to playlist: " + pId + "; " + nodes.Length);
                return "Failed to add to playlist: " + e.Message;
            }
        }
    }
}
