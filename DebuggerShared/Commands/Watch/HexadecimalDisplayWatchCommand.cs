/*
 * Toggles the debugger's hexadecimal display setting from the watch tree and re-evaluates the tree
 * so its values are redrawn in the new format. The setting is not stored here: HexDisplayMode
 * reads and writes the DTE debugger property directly, so its state is shared with the IDE.
 */
using System.Linq;
using System.ComponentModel.Composition;
using DebuggerShared.Visualizer.Factory;
using DebuggerShared.Services;
using DebuggerShared.Visualizer.WatchTree.Model;
using ProfilingServerShared;
using SafeDebuggerShared.Services.Telemetries;

namespace DebuggerShared.Commands.Watch
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    public class HexadecimalDisplayWatchCommand : WatchCommand
    {
        public bool HexDisplayMode
        {
            get { return VisualStudioServices.DteDebugger.HexDisplayMode; }
            private set { VisualStudioServices.DteDebugger.HexDisplayMode = value; }
        }

        public override TelemetryAction GetTelemetryAction(WatchContextData context)
        {
            return TelemetryAction.FeatureHexadecimalDisplay;
        }

        protected override bool CanExecuteImpl(WatchContextData context)
        {
            // Any selected node enables the toggle; ExecuteImpl itself does not use the selection.
            return context.SelectedNodes.Any();
        }

        protected override void ExecuteImpl(WatchContextData context)
        {
            HexDisplayMode = !HexDisplayMode;
            context.Tree.ReevaluateVariablesAndReload(true);
        }
    }
}
