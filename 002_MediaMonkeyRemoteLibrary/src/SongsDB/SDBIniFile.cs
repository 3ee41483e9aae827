/*
 * COM interface declared with no members, usable only as a reference.
 */
using System.Runtime.InteropServices;

namespace SongsDB
{
    [ComImport]
    [Guid("328ED104-DF04-4FEB-984D-65F32E828649")]
    public interface SDBIniFile
    {
    }
}
