/*
 * Decides when a watch tree node may get a custom expression child, and inserts one.
 * CanExecuteImpl filters out nodes that cannot take one. ExecuteImpl builds an object path from
 * the value's declared type and adds an ExpressionTreeNode under the node, after any starred
 * children. It then expands the node.
 */
using System.ComponentModel.Composition;
using System.Linq;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Helpers;
using DebuggerShared.Roslyn;
using SafeDebuggerShared.Services.Telemetries;
using DebuggerShared.Visualizer.Factory;
using DebuggerShared.Visualizer.WatchTree.Model;
using ProfilingServerShared;

namespace DebuggerShared.Commands.Watch
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class AddCustomExpressionWatchCommand : SingleWatchTreeNodeCommand
    {
        protected override bool CanExecuteImpl(WatchTreeNode node)
        {
            if (
                node.Tree.Context == SolvaVexContext.Exception &&
                node is RootTreeNode)
            {
                return false;
            }

            if (node.Tree.IsInSearchMode)
            {
                return false;
            }

            // Only nodes that the classifier rates as NotSpecial or NonPublicCollectionMembers
            // from their display text pass.
            if (!DebugNodeClassifier.GetSpecialMemberType(node.NodeDisplayText)
                .In(SpecialNodeType.NotSpecial, SpecialNodeType.NonPublicCollectionMembers))
            {
                return false;
            }

            var value = node.GetContextData().GetSingleValueOrNull();
            return value != null && CanCreateCustomExpressionOn(value);
        }

        protected override void ExecuteImpl(WatchTreeNode node)
        {
            // Relies on CanExecuteImpl having passed, since the single value and its declared type
            // are used without null checks.
            var path = new CustomExpressionObjectPath(node.GetContextData().GetSingleValueOrNull().GetDeclaredType().GetFullyQualifiedMetadataName(), "[obj]");
            var newNode = new ExpressionTreeNode(node.Tree, node, path);

            // Keeps leading starred children first. With two starred nodes at the front, the new
            // node goes in at index 2. Starred nodes after the first non-starred one are not
            // counted.
            var starredNodesCount = node.Children.TakeWhile(n => n.IsStarred).Count();
            node.Children.Insert(starredNodesCount, newNode);
            node.Expand();
        }

        private static bool CanCreateCustomExpressionOn(IDataValue v)
        {
            var declaredType = v.GetDeclaredType();
            // Rejects null values, values that stand for a type, values with no declared type, and
            // strings, primitives and enums.
            return !v.IsNull
                && !v.RepresentsType
                && declaredType != null
                && !declaredType.IsStringOrPrimitiveOrEnum();
        }

        public override TelemetryAction GetTelemetryAction(WatchContextData context)
        {
            return TelemetryAction.FeatureCustomExpression;
        }
    }
}
