/*
 * Pairs a menu entry with a command that copies each selected watch node's expression text to the
 * clipboard. The builder supplies the icon and header. The command inherits enablement and the
 * clipboard write from CopyWatchCommandBase and only defines the string for each node.
 */
using System.ComponentModel.Composition;
using DebuggerShared.Commands.Menus;
using DebuggerShared.Extension_Methods;
using SafeDebuggerShared.Services.Telemetries;
using DebuggerShared.Visualizer.Factory;
using DebuggerShared.Visualizer.WatchTree.Model;

namespace DebuggerShared.Commands.Watch
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    public class WatchCopyExpressionMenuItemBuilder : OzCommandMenuItemBuilder<WatchContextData>
    {
        [ImportingConstructor]
        public WatchCopyExpressionMenuItemBuilder(CopyExpressionWatchCommand command)
            : base(command)
        {
        }

        protected override string GetIcon(WatchContextData context)
        {
            return "Copy";
        }

        protected override Visualizer.ContextActions.RichText GetHeader(WatchContextData context)
        {
            return MakeHeader("Copy expression");
        }
    }

    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    public class CopyExpressionWatchCommand : CopyWatchCommandBase
    {
        protected override string BuildString(WatchTreeNode node)
        {
            // Uses the InternalName of the node's first value. If that value is not a DebugValue
            // the result is null, and string.Join in the base class writes it as an empty line.
            return (node.Values[0].ObjectValue as DebugValue)?.InternalName;
        }

        public override TelemetryAction GetTelemetryAction(WatchContextData context)
        {
            return TelemetryAction.FeatureCopyExpression;
        }
    }
}
