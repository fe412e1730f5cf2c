/*
 * Wraps one or more selected watch-tree nodes together with the shared context, and picks out the
 * node, data value or expression-and-value pair that callers act on. The Single variants need
 * exactly one selected node whose only value is a DebugValue. The First variants take the first
 * node whose first value is a DebugValue. Value methods build on the node methods and expression
 * methods build on the value methods, so a null node becomes a null value passed to
 * ExpressionTextAndValue.FromDebugValue.
 */
using System.Collections.Generic;
using System.Linq;
using DebuggerShared.Visualizer.ContextMenuProvider.Factory;
using DebuggerShared.Visualizer.WatchTree.Model;
using JetBrains.Annotations;
using ProfilingServerShared;

namespace DebuggerShared.Visualizer.Factory
{
    public class WatchContextData : ContextData
    {
        public WatchContextData(SolvaVexContext solvaVexContext, WatchTreeNode node)
            : this(solvaVexContext, new[] {node})
        {
        }

        public WatchContextData(SolvaVexContext solvaVexContext, IEnumerable<WatchTreeNode> nodes)
            : base(solvaVexContext)
        {
            SelectedNodes = nodes;
        }

        public IEnumerable<WatchTreeNode> SelectedNodes { get; private set; }

        public WatchTree.Model.WatchTree Tree
        {
            // Takes the tree from the first selected node; with an empty selection, First throws
            // InvalidOperationException.
            get { return SelectedNodes.First().Tree; }
        }

        public WatchTreeNode GetSingleNodeOrNull()
        {
            // Example: node A holds one DebugValue and node B holds two values, so the count is 1
            // and A is returned; two nodes that each hold one DebugValue give a count of 2, and
            // the result is null.
            return SelectedNodes.Count(HasSingleDebugValue) == 1
                ? SelectedNodes.FirstOrDefault(HasSingleDebugValue)
                : null;
        }

        public WatchTreeNode GetFirstNodeOrNull()
        {
            // Returns null when no node has a DebugValue as its first value; otherwise it returns
            // the first such node, even if that node holds several values.
            return SelectedNodes.Count(HasAnyDebugValue) < 1
                ? null
                : SelectedNodes.FirstOrDefault(HasAnyDebugValue);
        }

        public IDataValue GetSingleValueOrNull()
        {
            var node = GetSingleNodeOrNull();
            return node?.Values[0].ObjectValue;
        }

        public IDataValue GetFirstValueOrNull()
        {
            var node = GetFirstNodeOrNull();
            return node?.Values[0].ObjectValue;
        }

        [CanBeNull]
        public ExpressionTextAndValue GetSingleExpressionTextAndValue()
        {
            return ExpressionTextAndValue.FromDebugValue(GetSingleValueOrNull(), SolvaVexContext);
        }

        [CanBeNull]
        public ExpressionTextAndValue GetFirstExpressionTextAndValue()
        {
            return ExpressionTextAndValue.FromDebugValue(GetFirstValueOrNull(), SolvaVexContext);
        }

        private static bool HasSingleDebugValue(WatchTreeNode node)
        {
            return node.Values.Length == 1 && node.Values[0].ObjectValue is DebugValue;
        }

        private static bool HasAnyDebugValue(WatchTreeNode node)
        {
            return node.Values.Length >= 1 && node.Values[0].ObjectValue is DebugValue;
        }
    }
}
