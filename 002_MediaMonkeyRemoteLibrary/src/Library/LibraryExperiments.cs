/*
 * Prints an SDBTree to the console as an indented outline, four spaces per level, walking each
 * chain of siblings and recursing into each node's first child before moving to the next sibling.
 */
using SongsDB;
using System;

namespace MediaMonkey_Remote_Library.Library
{
    internal class LibraryExperiments
    {
        void RecurseTreeDeep(SDBTree tree, SDBTreeNode node, int level = 0)
        {
            var indent = "";
            for (var x = 0; x < level; ++x)
                indent += "    ";

            if (node == null)
            {
                Console.WriteLine(indent + "NULL");
                return;
            }

            while (node != null)
            {
                // A hidden node ends the walk of its whole remaining sibling chain, not just that
                // node.
                if (!node.Visible)
                    return;
                Console.WriteLine(indent + node.Caption);
                RecurseTreeDeep(tree, tree.get_FirstChildNode(node), level + 1);
                node = tree[node];
            }
        }
    }
}
