/*
 * COM interface for the player. It covers playback state and modes, volume and panning, the
 * position in the track, and the now-playing queue, which the Playlist methods edit by index.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace SongsDB
{
    [ComImport]
    [Guid("69A6ED6C-9FD4-4C40-9022-CA1155BF63CC")]
    public interface SDBPlayer
    {
        /// <summary>
        /// isPlaying, isPaused and isStartingPlayback are read-only, while the mode flags below can
        /// also be set.
        /// </summary>
        bool isPlaying { get; }
        bool isPaused { get; }
        bool isStartingPlayback { get; }
        bool isAutoDJ { get; set; }
        bool isRepeat { get; set; }
        bool isShuffle { get; set; }
        bool StopAfterCurrent { get; set; }

        /// <summary>
        /// -1.0 (left) to 1.0 (right).
        /// </summary>
        double Panning { get; set; }

        /// <summary>
        /// 0.0 to 1.0.
        /// </summary>
        double Volume { get; set; }

        /// <summary>
        /// Position in the current track, in milliseconds.
        /// </summary>
        int PlaybackTime { get; set; }

        int CurrentSongIndex { get; set; }
        SDBSongData CurrentSong { get; }
        SDBSongList CurrentSongList { get; }
        SDBSongList CurrentPlaylist { get; }

        /// <summary>
        /// Reaches queue entries by position; COM sees this indexer as PlaylistItems.
        /// </summary>
        [IndexerName("PlaylistItems")]
        SDBSongData this[int Index] { get; }

        void Play();
        void Pause();
        void Stop();
        void Next();
        void Previous();
        void PlaylistAddTrack(SDBSongData Song);
        void PlaylistAddTracks(SDBSongList Songs);
        /// <summary>
        /// The Insert methods take the position first, while the Add methods append to the queue.
        /// </summary>
        void PlaylistInsertTrack(int Index, SDBSongData Song);
        void PlaylistInsertTracks(int Index, SDBSongList Songs);
        void PlaylistDelete(int Index);
        void PlaylistMoveTrack(int FromIndex, int ToIndex);
        void PlaylistClear();
        void LoadEqualizerPreset(string Filename);
    }
}
