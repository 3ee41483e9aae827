/*
 * COM interface declared with no members, usable only as a reference.
 */
using System.Runtime.InteropServices;

namespace SongsDB
{
    [ComImport]
    [Guid("47FC8E24-C4A7-4E05-842F-A6034AFCC98A")]
    public interface SDBTools
    {
    }
}
