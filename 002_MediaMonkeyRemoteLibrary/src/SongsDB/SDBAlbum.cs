/*
 * COM interface for a player album, declaring only its name.
 */
using System.Runtime.InteropServices;

namespace SongsDB
{
    [ComImport]
    [Guid("7F2B6132-5270-4EB8-A698-401E3F06EECC")]
    public interface SDBAlbum
    {
        string Name { get; }
    }
}
