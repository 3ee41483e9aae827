/*
 * COM interface for a stored playlist: its title, tracks and child playlists, with calls to add or
 * insert tracks or to create a child.
 */
using System.Runtime.InteropServices;

namespace SongsDB
{
    [ComImport]
    [Guid("3C14F09F-4090-4771-8806-E1EE2ADB6377")]
    public interface SDBPlaylist
    {
        string Title { get; }
        SDBSongList Tracks { get; }
        SDBPlaylists ChildPlaylists { get; }
        SDBPlaylist CreateChildPlaylist(string Title);
        void AddTracks(SDBSongList Songs);
        void InsertTracks(int Index, SDBSongList Songs);
    }
}
