// Stands in for the player's COM server: the player, with its now-playing list in memory and its
// playback state as plain values (nothing is played for real).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SongsDB.StandIn
{
    public class StandInPlayer : SDBPlayer
    {
        private readonly object _lock = new object();
        private readonly List<SDBSongData> _list = new List<SDBSongData>();
        private readonly Action _nowPlayingModified;
        private int _index = -1;

        internal StandInPlayer(Action nowPlayingModified)
        {
            _nowPlayingModified = nowPlayingModified;
        }

        /// <summary>
        /// The file and the content of the equalizer preset loaded last.
        /// </summary>
        public string EqualizerPresetFile { get; private set; }
        public string EqualizerPreset { get; private set; }

        public bool isPlaying { get; private set; }
        public bool isPaused { get; private set; }
        /// <summary>
        /// This is fixed at false here, whereas the player reports true while it is starting
        /// playback of a track.
        /// </summary>
        public bool isStartingPlayback => false;
        public bool isAutoDJ { get; set; }
        public bool isRepeat { get; set; }
        public bool isShuffle { get; set; }
        public bool StopAfterCurrent { get; set; }
        /// <summary>
        /// Panning, Volume and PlaybackTime are only stored values here. In the player they act on
        /// the sound being played and follow it, and nothing here produces sound.
        /// </summary>
        public double Panning { get; set; }
        public double Volume { get; set; } = 1.0;
        public int PlaybackTime { get; set; }

        /// <summary>
        /// Setting it selects that track and starts playing it, like a double-click in the player;
        /// an index outside the list is ignored.
        /// </summary>
        public int CurrentSongIndex
        {
            get => _index;
            set
            {
                lock (_lock)
                {
                    if (value < 0 || value >= _list.Count)
                    {
                        return;
                    }

                    _index = value;
                    PlaybackTime = 0;
                    isPlaying = true;
                    isPaused = false;
                }
            }
        }

        public SDBSongData CurrentSong => this[_index];

        public SDBSongList CurrentSongList => CurrentPlaylist;

        public SDBSongList CurrentPlaylist
        {
            get
            {
                lock (_lock)
                {
                    return new StandInSongList(_list);
                }
            }
        }

        public SDBSongData this[int Index]
        {
            get
            {
                lock (_lock)
                {
                    return Index >= 0 && Index < _list.Count ? _list[Index] : null;
                }
            }
        }

        public void Play()
        {
            lock (_lock)
            {
                if (_index < 0 && _list.Count > 0)
                {
                    _index = 0;
                }

                isPlaying = _index >= 0;
                isPaused = false;
            }
        }

        public void Pause()
        {
            if (isPlaying)
            {
                isPaused = !isPaused;
            }
        }

        public void Stop()
        {
            isPlaying = false;
            isPaused = false;
            PlaybackTime = 0;
        }

        public void Next()
        {
            Step(1);
        }

        public void Previous()
        {
            Step(-1);
        }

        public void PlaylistAddTrack(SDBSongData Song)
        {
            Insert(int.MaxValue, new[] { Song });
        }

        public void PlaylistAddTracks(SDBSongList Songs)
        {
            Insert(int.MaxValue, Items(Songs));
        }

        public void PlaylistInsertTrack(int Index, SDBSongData Song)
        {
            Insert(Index, new[] { Song });
        }

        public void PlaylistInsertTracks(int Index, SDBSongList Songs)
        {
            Insert(Index, Items(Songs));
        }

        public void PlaylistDelete(int Index)
        {
            lock (_lock)
            {
                _list.RemoveAt(Index);
                if (Index < _index || _index >= _list.Count)
                {
                    _index--;
                }

                if (_list.Count == 0)
                {
                    Stop();
                }
            }

            _nowPlayingModified();
        }

        public void PlaylistMoveTrack(int FromIndex, int ToIndex)
        {
            lock (_lock)
            {
                var song = _list[FromIndex];
                _list.RemoveAt(FromIndex);
                _list.Insert(ToIndex, song);
                if (_index == FromIndex)
                {
                    _index = ToIndex;
                }
                else if (FromIndex < _index && ToIndex >= _index)
                {
                    _index--;
                }
                else if (FromIndex > _index && ToIndex <= _index)
                {
                    _index++;
                }
            }

            _nowPlayingModified();
        }

        public void PlaylistClear()
        {
            lock (_lock)
            {
                _list.Clear();
                _index = -1;
                Stop();
            }

            _nowPlayingModified();
        }

        public void LoadEqualizerPreset(string Filename)
        {
            // This only reads the file's text and keeps it, whereas the player applies the preset
            // to its output.
            EqualizerPreset = File.ReadAllText(Filename);
            EqualizerPresetFile = Filename;
        }

        /// <summary>
        /// Moves the current index within the list, wrapping around only when repeat is on.
        /// </summary>
        private void Step(int delta)
        {
            lock (_lock)
            {
                // isShuffle is never read, so Next and Previous always step in list order, whereas
                // in the player shuffle changes which track Next picks.
                var i = _index + delta;
                if (isRepeat && _list.Count > 0)
                {
                    i = (i + _list.Count) % _list.Count;
                }

                if (i >= 0 && i < _list.Count)
                {
                    _index = i;
                    PlaybackTime = 0;
                }
            }
        }

        /// <summary>
        /// Inserts before the given index (past the end appends); the current track stays current.
        /// </summary>
        private void Insert(int index, IList<SDBSongData> songs)
        {
            lock (_lock)
            {
                index = Math.Min(index, _list.Count);
                _list.InsertRange(index, songs);
                if (index <= _index)
                {
                    _index += songs.Count;
                }
            }

            _nowPlayingModified();
        }

        private static IList<SDBSongData> Items(SDBSongList songs)
        {
            return Enumerable.Range(0, songs.Count).Select(i => songs[i]).ToList();
        }
    }
}
