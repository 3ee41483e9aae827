using System.Runtime.InteropServices;

namespace SongsDB
{
    [ComImport]
    [Guid("0F86CEEB-19EB-4BFA-9EA9-5CA5610FAC5E")]
    public interface SDBDatabase
    {
        SDBDBIterator OpenSQL(string SQL);

        /// <summary>
        /// Takes the condition that follows WHERE in a query of whole rows of the Songs table.
        /// </summary>
        SDBSongIterator QuerySongs(string SQLCondition);
    }
}
