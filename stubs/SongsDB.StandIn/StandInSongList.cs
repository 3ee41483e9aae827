// Stands in for the player's COM server: a song list, a plain list of song object references.
using System.Collections.Generic;

namespace SongsDB.StandIn
{
    internal class StandInSongList : SDBSongList
    {
        private readonly List<SDBSongData> _songs;

        public StandInSongList(IEnumerable<SDBSongData> songs)
        {
            _songs = new List<SDBSongData>(songs);
        }

        public int Count => _songs.Count;

        /// <summary>
        /// Null for an index outside the list.
        /// </summary>
        public SDBSongData this[int Index] => Index >= 0 && Index < _songs.Count ? _songs[Index] : null;

        public void Add(SDBSongData Song)
        {
            _songs.Add(Song);
        }

        public void Delete(int Index)
        {
            _songs.RemoveAt(Index);
        }
    }
}
