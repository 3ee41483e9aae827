/*
 * COM interface for a player collection: its ID, name and comment.
 */
using System.Runtime.InteropServices;

namespace SongsDB
{
    [ComImport]
    [Guid("BB7BE173-1613-477C-AA91-C7897B48612E")]
    public interface SDBCollection
    {
        int ID { get; }
        string Name { get; }
        string Comment { get; }
    }
}
