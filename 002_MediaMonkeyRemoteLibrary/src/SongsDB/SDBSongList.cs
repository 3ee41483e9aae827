/*
 * COM list of tracks: Count, an indexer exposed to COM as Item, Add, and Delete by index.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace SongsDB
{
    [ComImport]
    [Guid("937F5156-FECC-4916-9A27-12F3AA88B79E")]
    public interface SDBSongList
    {
        int Count { get; }

        [IndexerName("Item")]
        SDBSongData this[int Index] { get; }

        void Add(SDBSongData Song);
        void Delete(int Index);
    }
}
