/*
 * Drives the player's now-playing list: adding, inserting, removing, moving and shuffling tracks,
 * starting playback, and reading slices and IDs for clients. Most changes replace an
 * eight-character token, BufferedPlaylistGUID, so clients can tell the list changed;
 * InvalidatePlaylist empties it and the getter then calls RefreshPlaylist. Tracks outside the
 * database, marked by a negative ID, get a made-up negative ID and are kept in NonDbTracks so they
 * can be found again by ID or path.
 */
using MediaMonkey_Remote_Library.Library;
using NLog;
using SongsDB;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Security.Principal;

namespace MediaMonkey_Remote_Library.MediaMonkey
{
    public partial class NowPlaying
    {
        private readonly Controller _controller;
        /// <summary>
        /// An empty value makes the getter call RefreshPlaylist before returning.
        /// </summary>
        private string _bufferedPlaylistGUID = "";
        private static Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Keys are the made-up negative IDs as strings, e.g. "-2", and each value's ID is set to
        /// the same number.
        /// </summary>
        public Dictionary<string, SDBSongData> NonDbTracks { get; set; }
        public string BufferedPlaylistGUID
        {
            get
            {
                if (string.IsNullOrEmpty(_bufferedPlaylistGUID))
                {
                    RefreshPlaylist(false);
                }

                return _bufferedPlaylistGUID;
            }
        }

        public NowPlaying(Controller controller)
        {
            NonDbTracks = new Dictionary<string, SDBSongData>();
            _controller = controller;

            RefreshPlaylist(false);
        }

        private void SDBA_OnPlay()
        {
            RefreshPlaylist(false);
        }

        private void SDBA_OnNowPlayingModified()
        {
            RefreshPlaylist(false);
        }

        public void PlayLast(SDBSongData song, bool refreshList = true)
        {
            // The node is built only to pass to AddToBuffer, which replaces the list token.
            AddToBuffer(new MediaMonkey_Remote_Library.Library.LibraryNode(song, _controller.ArtBuffer));
            _controller.SDBA.Player.PlaylistAddTrack(song);
            if (refreshList)
            {
                RefreshPlaylist(false);
            }
        }

        private void AddToBuffer(MediaMonkey_Remote_Library.Library.LibraryNode song)
        {
            CreateNewPlaylistGUID();
        }

        public void PlayNowByIndex(int songIndex)
        {
            // Player.Play only calls the player when it is not playing or is paused.
            _controller.SDBA.Player.CurrentSongIndex = songIndex;
            _controller.Player.Play();
        }


        public void SaveCurrentlyPlaying(string name)
        {
            // The new playlist receives every track of the current list, inserted at position 0.
            SDBPlaylist pls = _controller.SDBA[""].CreateChildPlaylist(name);
            pls.InsertTracks(0, _controller.SDBA.Player.CurrentPlaylist);
        }

        /// <summary>
        /// Plays song now, inserts at next position from current playing track.
        /// </summary>
        public void PlayNow(SDBSongData song)
        {
            // A song already in the list, matched by ID and title, is jumped to rather than
            // inserted a second time.
            var i = GetIndexOf(song);
            if (i >= 0)
            {
                PlayNowByIndex(i);
                return;
            }

            try
            {
                logger.Debug($"Trying to start {song.ID} // {song.Title}");
                // The song goes right after the current one, and Next then moves onto it.
                var i1 = _controller.SDBA.Player.CurrentSongIndex + 1;
                _controller.SDBA.Player.PlaylistInsertTrack(i1, song);
                _controller.Player.Next();
                _controller.Player.Play();
            }
            catch (Exception)
            {
                // Any player error becomes a generic exception and the original error is not kept.
                throw new Exception("Failed to insert track.");
            }
        }

        public void PlayNext(SDBSongData song, bool refreshList = true)
        {
            // Inserts right after the current track, so repeated calls put the newest song first
            // in line.
            var i = _controller.SDBA.Player.CurrentSongIndex + 1;
            _controller.SDBA.Player.PlaylistInsertTrack(i, song);

            CreateNewPlaylistGUID();
            if (refreshList)
            {
                RefreshPlaylist(false);
            }
        }
        public void ClearList()
        {
            _controller.SDBA.Player.PlaylistClear();

            CreateNewPlaylistGUID();
            RefreshPlaylist(false);
        }

        public void SetList(SDBSongList songs)
        {
            // Clearing first makes the inserted songs the whole list before playback starts at
            // index 0.
            ClearList();
            PlayNext(songs);
            PlayNowByIndex(0);
        }

        public void PlayNext(SDBSongList songs)
        {
            var i = _controller.SDBA.Player.CurrentSongIndex + 1;
            _controller.SDBA.Player.PlaylistInsertTracks(i, songs);

            CreateNewPlaylistGUID();
            RefreshPlaylist(false);
        }

        /// <summary>
        /// Rebuilds the queue in random order; the current track goes on at its new index from the
        /// saved playback time (index 0 when none was current).
        /// </summary>
        internal string Randomize()
        {
            // Only true when actually playing, so a paused or stopped player is paused again after
            // the rebuild.
            var isPlaying = _controller.SDBA.Player.isPlaying && !_controller.SDBA.Player.isPaused;
            var index = _controller.SDBA.Player.CurrentSongIndex;
            var songIndex = 0;
            var playbackTime = _controller.SDBA.Player.PlaybackTime;
            var current = _controller.SDBA.Player.CurrentSong;

            var newList = ShuffleList(_controller.SDBA.Player.CurrentPlaylist);
            _controller.SDBA.Player.PlaylistClear();
            _controller.SDBA.Player.PlaylistAddTracks(newList);
            // The current song is looked up again by ID and title in the shuffled list; with
            // duplicates the first copy wins.
            if (index >= 0 && current != null)
                songIndex = GetIndexOf(current);
            SetPlayback(songIndex, playbackTime, !isPlaying);

            CreateNewPlaylistGUID();
            RefreshPlaylist(false);

            return "Shuffled the playlist.";
        }

        public static SDBSongList ShuffleList(SDBSongList list)
        {
            // The seed is the current millisecond, so there are only 1000 possible seeds and two
            // calls in the same millisecond give the same order.
            var rnd = new Random(DateTime.Now.Millisecond);
            // Sorting the indexes 0..Count-1 by a random key gives a random permutation, e.g. [2,
            // 0, 1] for three tracks.
            var index = Enumerable.Range(0, list.Count).OrderBy(p => rnd.Next()).ToArray();
            // Uses the global controller's SDBA rather than this instance's.
            var newList = MMRS.Instance.Controller.SDBA.NewSongList;
            foreach (var x in index)
            {
                newList.Add(list[x]);
            }

            return newList;
        }

        public void PlayLast(SDBSongList songs)
        {
            _controller.SDBA.Player.PlaylistAddTracks(songs);
            for (var i = 0; i < songs.Count; ++i)
            {
                // Replaces the token once for each song added.
                AddToBuffer(new MediaMonkey_Remote_Library.Library.LibraryNode(songs[i], _controller.ArtBuffer));
            }
            RefreshPlaylist(false);
        }

        public SDBSongData GetCurrentlyPlaying()
        {
            return _controller.SDBA.Player.CurrentSong;
        }

        public Bitmap GetAlbumArtOfCurrentlyPlaying()
        {
            return _controller.ArtBuffer[GetCurrentlyPlaying()];
        }

        public Bitmap GetAlbumArtFromArtID(string artID)
        {
            return _controller.ArtBuffer[artID];
        }

        public int GetCurrentlyPlayingIndex()
        {
            return _controller.SDBA.Player.CurrentSongIndex;
        }

        public int CurrentPlaybackTime
        {
            get
            {
                return _controller.SDBA.Player.PlaybackTime;
            }
            set
            {
                _controller.SDBA.Player.PlaybackTime = value;
            }
        }

        internal void Remove(SDBSongData song)
        {
            Remove(GetIndexOf(song));
        }

        internal void Remove(int index)
        {
            _controller.SDBA.Player.PlaylistDelete(index);

            CreateNewPlaylistGUID();
            RefreshPlaylist(false);
        }

        internal string RemoveMultiple(IEnumerable<int> indexes)
        {
            // Same rule as Randomize: paused or stopped counts as not playing.
            var isPlaying = _controller.SDBA.Player.isPlaying && !_controller.SDBA.Player.isPaused;
            var index = _controller.SDBA.Player.CurrentSongIndex;
            var playbackTime = _controller.SDBA.Player.PlaybackTime;

            var songList = _controller.SDBA.Player.CurrentPlaylist;

            // Deleting from the highest index down keeps the lower indexes valid; the current
            // index is moved to follow the deletions.
            foreach (var each in indexes.OrderByDescending(p => p))
            {
                songList.Delete(each);
                // Removing the current track restarts from index 0 at time 0. Example: current 5,
                // removing {1, 3} gives 4 after 3 and then 3 after 1.
                if (each == index)
                {
                    index = 0;
                    playbackTime = 0;
                }
                if (each < index)
                    index -= 1;
            }

            _controller.SDBA.Player.PlaylistClear();
            _controller.SDBA.Player.PlaylistAddTracks(songList);
            SetPlayback(index, playbackTime, !isPlaying);

            CreateNewPlaylistGUID();
            RefreshPlaylist(false);

            // Counts the indexes passed in, including any duplicates.
            return "Removed " + indexes.Count().ToString() + " tracks from playlist.";
        }

        private void SetPlayback(int songIndex, int playbackPosition, bool pause)
        {
            // A negative index, e.g. from a song that was not found, leaves playback as it is.
            if (songIndex < 0)
                return;

            _controller.SDBA.Player.CurrentSongIndex = songIndex;

            if (pause)
                _controller.SDBA.Player.Pause();

            var start = DateTime.Now;
            // Pumps player messages until playback has started, for at most 3 seconds, so the seek
            // below lands on the newly selected track.
            while (_controller.SDBA.Player.isStartingPlayback)
            {
                _controller.SDBA.ProcessMessages();
                if (DateTime.Now.Subtract(start).TotalMilliseconds > 3000)
                    break;
            }
            if (playbackPosition > 0)
                _controller.SDBA.Player.PlaybackTime = playbackPosition;
        }

        internal bool Remove(int songID, int index)
        {
            // Guards against an out-of-date index from a client: nothing is removed unless that
            // position still holds the given song ID.
            var currentSong = _controller.SDBA.Player[index];
            if (currentSong.ID != songID)
                return false;

            Remove(index);
            return true;
        }

        #region shift
        /// <summary>
        /// Inserts a copy of the song at the given position.
        /// </summary>
        public void Duplicate(SDBSongData song, int toPosition)
        {
            // Inserts at toPosition, shifting the track that was there one place down.
            _controller.SDBA.Player.PlaylistInsertTrack(toPosition, song);
            RefreshPlaylist(false);
        }

        /// <summary>
        /// Finds index of the song.
        /// </summary>
        private int GetIndexOf(SDBSongData song)
        {
            for (var i = 0; i < _controller.SDBA.Player.CurrentPlaylist.Count; ++i)
            {
                var each = _controller.SDBA.Player.CurrentPlaylist[i];
                // A match needs both ID and title; the first match is returned, or -1 when there
                // is none.
                if (each.ID == song.ID && each.Title == song.Title)
                    return i;
            }

            return -1;
        }

        internal void MoveUp(SDBSongData song)
        {
            Move(GetIndexOf(song), -1);
        }

        /// <summary>
        /// Moves a song X delta positions.
        /// </summary>
        public void Move(int from, int delta)
        {
            // E.g. Move(3, -1) calls MoveTo(3, 2).
            MoveTo(from, from + delta);
        }

        /// <summary>
        /// Moves a song from position X, to position Y.
        /// </summary>
        public void MoveTo(int from, int to)
        {
            _controller.SDBA.Player.PlaylistMoveTrack(from, to);
            RefreshPlaylist(false);
        }

        internal void MoveDown(SDBSongData song)
        {
            Move(GetIndexOf(song), 1);
        }
        #endregion

        private void CreateNewPlaylistGUID()
        {
            _bufferedPlaylistGUID = CreateGUID();
        }

        private string CreateGUID()
        {
            // The first eight hex digits of a new GUID, i.e. the part before its first hyphen.
            return Guid.NewGuid().ToString().Substring(0, 8);
        }

        public string GetArtIDOfSong(SDBSongData songDataObject)
        {
            // Art is buffered on first request so the second lookup can return an ID.
            if (string.IsNullOrEmpty(_controller.ArtBuffer.ArtIdOf(songDataObject)))
                _controller.ArtBuffer.BufferArt(songDataObject);
            return _controller.ArtBuffer.ArtIdOf(songDataObject);
        }

        public string GetArtIDOfSongID(string songID)
        {
            return _controller.ArtBuffer.ArtIdOf(songID);
        }

        public void InvalidatePlaylist()
        {
            _bufferedPlaylistGUID = "";
        }

        public int GetPlaylistCount()
        {
            // Counts CurrentSongList, while the other methods read CurrentPlaylist.
            return _controller.SDBA.Player.CurrentSongList.Count;
        }

        public IEnumerable<MediaMonkey_Remote_Library.Library.LibraryNode> GetSongsList(int min, int max)
        {
            // Both min and max are inclusive, and the indexes are not range-checked.
            for (var i = min; i <= max; ++i)
                yield return new MediaMonkey_Remote_Library.Library.LibraryNode(_controller.SDBA.Player.CurrentPlaylist[i]);
        }

        public IEnumerable<MediaMonkey_Remote_Library.Library.LibraryNode> GetSongsList(List<int> indexes)
        {
            var maximum = _controller.SDBA.Player.CurrentPlaylist.Count;
            foreach (var i in indexes)
            {
                // Indexes outside 0..Count-1 are skipped without error, and each node keeps its
                // list position.
                if (i > -1 && i < maximum)
                    yield return new MediaMonkey_Remote_Library.Library.LibraryNode(_controller.SDBA.Player.CurrentPlaylist[i])
                    {
                        Index = i
                    };
            }
        }

        public IEnumerable<int> GetPlaylistIDs()
        {
            // Here max is exclusive, unlike GetSongsList(min, max).
            return GetPlaylistIDs(0, GetPlaylistCount());
        }

        public IEnumerable<int> GetPlaylistIDs(int min, int max)
        {
            var list = _controller.SDBA.Player.CurrentPlaylist;
            for (var i = min; i < max; ++i)
            {
                var each = list[i];
                var id = each.ID;
                // A negative ID marks a track outside the database; the stored made-up ID is
                // reused when the same object is already kept, else one is assigned.
                if (id < 0)
                {
                    if (NonDbTracks.Values.Contains(each))
                        id = int.Parse(NonDbTracks.First(p => p.Value == each).Key);
                    else
                        id = SaveNonDbTrack(each);
                }
                yield return id;
            }
        }

        public int SaveNonDbTrack(SDBSongData song)
        {
            var stored = NonDbTracks.Values.FirstOrDefault(p => p.Path == song.Path);
            if (stored != null)
            {
                return stored.ID;
            }

            // Made-up IDs count down from -2: an empty store gives -2, then -3, -4; a track with a
            // path already stored gets the stored ID instead.
            var id = ((NonDbTracks.Keys.Count + 2) * -1);
            // Writes the made-up ID back onto the song, so later reads of song.ID return it.
            song.ID = id;
            NonDbTracks.Add(id.ToString(), song);

            return id;
        }

        public SDBSongData GetNonDbTrack(string path)
        {
            // The cache is checked with the path as passed in, before DeserializePath is applied.
            var first = NonDbTracks.Values.FirstOrDefault(p => p.Path == path);
            if (first != null)
            {
                return first;
            }

            path = MediaMonkey_Remote_Library.LibraryItems.ComputerFile.DeserializePath(path);
            var track = MMRS.Instance.Controller.SDBA.NewSongData;
            track.Path = path;
            // Tags are read from the file to fill in the new song data before it is stored.
            track.ReadTags();

            MMRS.Instance.Controller.NowPlaying.SaveNonDbTrack(track);

            return track;
        }

        public IEnumerable<int> GetIdsFromIndexes(IEnumerable<int> indexes)
        {
            var list = _controller.SDBA.Player.CurrentPlaylist;
            // No range check: every index must lie inside the current list.
            foreach (var i in indexes)
                yield return (int)list[i].ID;
        }
    }
}
