/*
 * COM list of a track's art pictures; ArtBuffer reads Item 0 only when Count is above zero.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace SongsDB
{
    [ComImport]
    [Guid("83CDF3AB-3418-4B9D-830F-D7852A263CA9")]
    public interface SDBAlbumArtList
    {
        int Count { get; }

        [IndexerName("Item")]
        SDBAlbumArtItem this[int Index] { get; }
    }
}
