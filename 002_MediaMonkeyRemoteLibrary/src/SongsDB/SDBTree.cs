/*
 * COM tree of nodes. A node's first child comes from get_FirstChildNode, and its next sibling from
 * the indexer named NextSiblingNode.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace SongsDB
{
    [ComImport]
    [Guid("6A88CCBE-2B92-424F-B5EB-A9EB91908037")]
    public interface SDBTree
    {
        [SpecialName]
        SDBTreeNode get_FirstChildNode(SDBTreeNode Node);

        [IndexerName("NextSiblingNode")]
        SDBTreeNode this[SDBTreeNode Node] { get; }
    }
}
