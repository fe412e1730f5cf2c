/*
 * Records a watch tree node's position as the chain of identifiers from the node up to the root,
 * so a matching node can be found again after the tree is rebuilt. Index 0 holds the node itself
 * and the last entry holds the root. Equality compares the whole chain in order.
 */
using System;
using System.Linq;
using DebuggerShared.Extension_Methods;

namespace DebuggerShared.Visualizer.WatchTree.Model
{
    public struct NodeUniqueIdentifier : IEquatable<NodeUniqueIdentifier>
    {
        private readonly string[] _uniqueIdentifiers;

        private NodeUniqueIdentifier(string[] uniqueIdentifiers)
        {
            _uniqueIdentifiers = uniqueIdentifiers;
        }

        public static NodeUniqueIdentifier Create(WatchTreeNode node)
        {
            return new NodeUniqueIdentifier(node
                .Generate(n => n.Parent)
                .Select(n => n.GetUniqueIdentfier())
                .ToArray());
        }

        public WatchTreeNode TryFindMatchingNode(WatchTree tree)
        {
            var curNode = tree.Root as WatchTreeNode;
            // Starts below the root's entry and walks downward, skipping any level that has no
            // child with the stored identifier, so the result is the deepest node reached.
            // Example: ids [c, b, r] look for b under the root, then for c under b.
            for (var i = _uniqueIdentifiers.Length - 2; i >= 0; i--)
            {
                var identifier = _uniqueIdentifiers[i];
                var found =
                    curNode.Children.Cast<WatchTreeNode>().FirstOrDefault(n => n.GetUniqueIdentfier() == identifier);
                if (null != found)
                {
                    curNode = found;
                }
            }

            return curNode;
        }

        public bool Matches(WatchTreeNode node)
        {
            // Entry 0 is compared with the node, entry 1 with its parent, and so on, and a parent
            // chain shorter than the array fails.
            foreach (var uniqueIdentifier in _uniqueIdentifiers)
            {
                if (node == null || uniqueIdentifier != node.GetUniqueIdentfier())
                {
                    return false;
                }
                node = node.Parent;
            }


            // If our current node is null, it means we pulled the location 
            // from the unique identifier array. We should have matched all
            // the parents so far, and now
            // made it to the end of the array de facto, so we consider it a
            // match.

            return null == node;
        }

        public bool Equals(NodeUniqueIdentifier other)
        {
            return _uniqueIdentifiers.SequenceEqual(other._uniqueIdentifiers);
        }
    }
}
