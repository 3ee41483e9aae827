/*
 * COM interface for a tree node: its caption and visibility.
 */
using System.Runtime.InteropServices;

namespace SongsDB
{
    [ComImport]
    [Guid("B6305A8F-5BAE-4AAF-931F-9068EC40CE81")]
    public interface SDBTreeNode
    {
        string Caption { get; }
        bool Visible { get; }
    }
}
