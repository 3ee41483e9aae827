/*
 * COM interface for a player artist, declaring only its name.
 */
using System.Runtime.InteropServices;

namespace SongsDB
{
    [ComImport]
    [Guid("8986C9E8-4479-41CB-B2C6-8DDD0A7562DA")]
    public interface SDBArtist
    {
        string Name { get; }
    }
}
