/*
 * Exposes a COM interface whose one call creates a named text file and returns it as an interface.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace SongsDB
{
    [ComImport]
    [Guid("6E4B8882-734B-4997-87E9-A10C34C18C98")]
    public interface ISDBFileSystem
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(202)]
        [return: MarshalAs(UnmanagedType.Interface)]
        SDBTextFile CreateTextFile([In][MarshalAs(UnmanagedType.BStr)] string Filename, [In] bool Overwrite = false);
    }
}
