/*
 * COM list of playlists, declaring only its count.
 */
using System.Runtime.InteropServices;

namespace SongsDB
{
    [ComImport]
    [Guid("1836895A-5E22-409A-9003-EE5E354EC4A8")]
    public interface SDBPlaylists
    {
        int Count { get; }
    }
}
