/*
 * Links one node of a left watch tree to one node of a right tree, with each node's index and the
 * selected and highlighted flags. Both nodes are required, and all values are fixed when it is
 * created.
 */
using System;
using DebuggerShared.Visualizer.WatchTree.Model;

namespace DebuggerShared.Visualizer.FluentAnalysis
{
    public class WatchTreeNodesConnection
    {
        public WatchTreeNodesConnection(WatchTreeNode leftWatchTreeNode, int leftNodeIndex, WatchTreeNode rightWatchTreeNode, int rightWatchTreeNodeIndex, bool selected, bool highlighted)
        {
            LeftNodeIndex = leftNodeIndex;
            RightNodeIndex = rightWatchTreeNodeIndex;
            // The indexes are stored before the null checks, but the constructor throws without
            // parameter names when either node is null.
            if (leftWatchTreeNode == null)
                throw new ArgumentNullException();
            if (rightWatchTreeNode == null)
                throw new ArgumentNullException();
            LeftNode = leftWatchTreeNode;
            RightNode = rightWatchTreeNode;
            Selected = selected;
            Highlighted = highlighted;
        }

        public WatchTreeNode LeftNode { get; private set; }
        public int LeftNodeIndex { get; }
        public WatchTreeNode RightNode { get; private set; }
        public int RightNodeIndex { get; }
        public bool Selected { get; private set; }
        public bool Highlighted { get; private set; }
    }
}
