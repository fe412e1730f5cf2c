/*
 * Creates an object ID for the first value of a single selected watch node, then re-evaluates and
 * reloads the tree. It mirrors DeleteObjectIdWatchCommand: the value must support object IDs, be
 * able to have one, and not have one already.
 */
using System.ComponentModel.Composition;
using DebuggerShared.Commands.Watch;
using DebuggerShared.Helpers;
using DebuggerShared.Visualizer.Factory;
using DebuggerShared.Visualizer.WatchTree.Model;
using SafeDebuggerShared.Services.Telemetries;

namespace DebuggerShared.Commands.Watch
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    public class MakeObjectIdWatchCommand : SingleWatchTreeNodeCommand
    {

        protected override bool CanExecuteImpl(WatchTreeNode node)
        {
            var supportsObjectId = node.Values[0].ObjectValue as ISupportsObjectId;
            return supportsObjectId != null && supportsObjectId.CanHaveObjectId() && !supportsObjectId.HasObjectId();
        }

        protected override void ExecuteImpl(WatchTreeNode node)
        {
            // The hard cast relies on CanExecuteImpl having confirmed the interface on the same
            // node.
            var supportsObjectId = (ISupportsObjectId) node.Values[0].ObjectValue;
            supportsObjectId.MakeObjectId();
            node.Tree.ReevaluateVariablesAndReload(true);
        }

        public override TelemetryAction GetTelemetryAction(WatchContextData context)
        {
            return TelemetryAction.FeatureMakeObjectId;
        }
    }
}
