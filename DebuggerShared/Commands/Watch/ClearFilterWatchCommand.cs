/*
 * Removes the collection filter from a watch tree node. The command is enabled only for nodes that
 * are not special and currently have a filter on, and running it calls the node's ClearFilter.
 */
using System.ComponentModel.Composition;
using SafeDebuggerShared.Services.Telemetries;
using DebuggerShared.Visualizer.Factory;
using DebuggerShared.Visualizer.WatchTree.Model;

namespace DebuggerShared.Commands.Watch
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    public class ClearFilterWatchCommand : SingleWatchTreeNodeCommand
    {
        protected override bool CanExecuteImpl(WatchTreeNode node)
        {
            return !node.IsSpecialNode && node.IsCollectionFilterOn;
        }

        protected override void ExecuteImpl(WatchTreeNode node)
        {
            node.ClearFilter();
        }

        public override TelemetryAction GetTelemetryAction(WatchContextData context)
        {
            return TelemetryAction.FeatureClearFilter;
        }
    }
}
