/*
 * Watch-tree command that removes a user-added custom expression. It is offered only when exactly
 * one node is selected, the tree is not in search mode, and that node is an expression node whose
 * path is a CustomExpressionObjectPath; running it deletes that path and reloads the whole tree.
 */
using System.ComponentModel.Composition;
using System.Linq;
using DebuggerShared.Commands.Watch;
using DebuggerShared.Visualizer.Factory;
using SafeDebuggerShared.Services.Telemetries;

namespace DebuggerShared.Commands.Watch
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    public class DeleteCustomExpressionWatchCommand : WatchCommand
    {
        public override TelemetryAction GetTelemetryAction(WatchContextData context)
        {
            return TelemetryAction.FeatureDeleteCustomExpression;
        }

        protected override bool CanExecuteImpl(WatchContextData context)
        {
            var selectedNodes = context.SelectedNodes;
            // Count() enumerates the selection; both an empty selection and several selected nodes
            // disable the command.
            if (selectedNodes.Count() != 1)
            {
                return false;
            }

            var watchTreeNode = selectedNodes.Single();
            if (watchTreeNode.Tree.IsInSearchMode)
            {
                return false;
            }

            var node = watchTreeNode as DebuggerShared.Visualizer.WatchTree.Model.ExpressionTreeNode;
            return node != null && node.PathToObject is DebuggerShared.Visualizer.WatchTree.Model.CustomExpressionObjectPath;
        }

        protected override void ExecuteImpl(WatchContextData context)
        {
            // These casts repeat the CanExecuteImpl checks, so they hold only while the selection
            // is unchanged since that test.
            DebuggerShared.Visualizer.WatchTree.Model.CustomExpressionObjectPath objectPath = (DebuggerShared.Visualizer.WatchTree.Model.CustomExpressionObjectPath)((DebuggerShared.Visualizer.WatchTree.Model.ExpressionTreeNode)context.SelectedNodes.Single()).PathToObject;
            objectPath.Delete();
            var node = context.SelectedNodes.Single();
            // The tree is reloaded after the delete so the removed expression's row disappears
            // from view.
            node.Tree.ReloadTree();
        }
    }
}
