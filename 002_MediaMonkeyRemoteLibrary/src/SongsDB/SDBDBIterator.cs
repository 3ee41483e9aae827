/*
 * COM cursor over the rows of an OpenSQL query. The SpecialName get_ methods are COM parameterized
 * properties that read a column by name or by index.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace SongsDB
{
    [ComImport]
    [Guid("F3EB4D0A-C7B3-4EA6-8B10-BAC9FEA1B883")]
    public interface SDBDBIterator
    {
        bool EOF { get; }
        void Next();

        [IndexerName("StringByIndex")]
        string this[int Index] { get; }

        [SpecialName]
        string get_StringByName(string Name);

        [SpecialName]
        object get_ValueByName(string Name);

        [SpecialName]
        object get_ValueByIndex(int Index);
    }
}
