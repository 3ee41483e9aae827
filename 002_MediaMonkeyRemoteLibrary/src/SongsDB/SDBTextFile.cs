/*
 * COM interface declared with no members, usable only as a reference.
 */
using System.Runtime.InteropServices;

namespace SongsDB
{
    [ComImport]
    [Guid("1FC05D6C-AED1-4207-A0DC-842C65D3588C")]
    public interface SDBTextFile
    {
    }
}
