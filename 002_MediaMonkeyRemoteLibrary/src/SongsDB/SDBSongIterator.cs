/*
 * COM cursor over the song rows QuerySongs returns; Item gives the current row.
 */
using System.Runtime.InteropServices;

namespace SongsDB
{
    [ComImport]
    [Guid("7BA8300F-5B31-44AB-8C85-AD8E5999A661")]
    public interface SDBSongIterator
    {
        bool EOF { get; }
        SDBSongData Item { get; }
        void Next();
    }
}
