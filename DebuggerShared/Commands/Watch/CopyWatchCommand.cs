/*
 * Provides the general Copy command for the watch tree, with CTRL+C shown as its gesture label.
 * Each selected node becomes one tab-separated line, and its columns depend on whether the tree is
 * in compare mode. CopyWatchCommandBase joins the lines and writes them to the clipboard.
 */
using System.ComponentModel.Composition;
using System.Linq;
using DebuggerShared.Commands.Menus;
using DebuggerShared.Extension_Methods;
using SafeDebuggerShared.Services.Telemetries;
using DebuggerShared.Visualizer.Factory;
using DebuggerShared.Visualizer.WatchTree.Model;

namespace DebuggerShared.Commands.Watch
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    public class CopyWatchMenuItemBuilder : OzCommandMenuItemBuilder<WatchContextData>
    {
        [ImportingConstructor]
        public CopyWatchMenuItemBuilder(CopyWatchCommand command)
            : base(command)
        {
        }

        protected override string GetIcon(WatchContextData context)
        {
            return "Copy";
        }

        protected override Visualizer.ContextActions.RichText GetHeader(WatchContextData context)
        {
            return MakeHeader("Copy");
        }

        protected override string GetInputGestureText(WatchContextData context)
        {
            return "CTRL+C";
        }
    }

    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    public class CopyWatchCommand : CopyWatchCommandBase
    {
        protected override string BuildString(WatchTreeNode node)
        {
            // In compare mode the line is the expression name followed by every column's
            // pretty-printed value, for example name, v1, v2 for two columns. Otherwise it is the
            // name, the first value and the type text. A null name becomes an empty field.
            return node.Tree.IsCompareMode
                ? string.Join("\t", new[] { (node.Values[0].ObjectValue as DebugValue)?.InternalName }.Concat(node.Values.Select(v => v.ObjectValue.PrettyPrint())))
                : string.Join("\t", new[] { (node.Values[0].ObjectValue as DebugValue)?.InternalName, node.Values[0].ObjectValue.PrettyPrint(), node.TypeColumnText });
        }

        public override TelemetryAction GetTelemetryAction(WatchContextData context)
        {
            return TelemetryAction.FeatureCopy;
        }
    }
}
