/*
 * COM interface for one picture of a track's album art.
 */
using System.Runtime.InteropServices;

namespace SongsDB
{
    [ComImport]
    [Guid("6B650EDA-E1AD-4133-B429-4C5C46A5D58F")]
    public interface SDBAlbumArtItem
    {
        SDBImage Image { get; }
    }
}
