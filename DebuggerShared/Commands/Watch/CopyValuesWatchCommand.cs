/*
 * Adds a watch menu entry that copies the values of the selected nodes. The builder supplies the
 * shared copy icon and the header. The command reuses CopyWatchCommandBase for enablement and the
 * clipboard write, and builds each node's text from GetValueString.
 */
using System.ComponentModel.Composition;
using DebuggerShared.Commands.Menus;
using SafeDebuggerShared.Services.Telemetries;
using DebuggerShared.Visualizer.Factory;
using DebuggerShared.Visualizer.WatchTree.Model;
using Microsoft.CodeAnalysis;

namespace DebuggerShared.Commands.Watch
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    public class WatchCopyValuesExpressionMenuItemBuilder : OzCommandMenuItemBuilder<WatchContextData>
    {
        [ImportingConstructor]
        public WatchCopyValuesExpressionMenuItemBuilder(CopyValuesWatchCommand command)
            : base(command)
        {
        }

        protected override string GetIcon(WatchContextData context)
        {
            return "Copy";
        }

        protected override Visualizer.ContextActions.RichText GetHeader(WatchContextData context)
        {
            return MakeHeader("Copy value");
        }
    }

    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    public class CopyValuesWatchCommand : CopyWatchCommandBase
    {
        protected override string BuildString(WatchTreeNode node)
        {
            // Produces one line for each selected node, and the base class joins these lines with
            // the platform newline.
            return node.GetValueString();
        }

        public override TelemetryAction GetTelemetryAction(WatchContextData context)
        {
            return TelemetryAction.FeatureCopyValue;
        }
    }
}
