/*
 * Watch-tree command that appends a "label: {expression}" entry for a node's value to the
 * tracepoint being edited, through the tracepoint editor controller. It is enabled whenever the
 * controller accepts text, whatever the node.
 */
using System;
using System.Linq;
using System.ComponentModel.Composition;
using DebuggerShared.Extension_Methods.Helpers.JsonSerializedDebugValues;
using DebuggerShared.Services;
using SafeDebuggerShared.Services.Telemetries;
using DebuggerShared.Visualizer.Factory;
using DebuggerShared.Visualizer.WatchTree.Model;

namespace DebuggerShared.Commands.Watch
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    public class AddToTracepointCurrentlyEditedBreakpointCommand : AddToCurrentlyEditedBreakpointCommandBase<TracepointEditorWindowController>
    {
        [ImportingConstructor]
        public AddToTracepointCurrentlyEditedBreakpointCommand(TracepointEditorWindowController controller) : base(controller)
        {
        }

        protected override bool CanAdd(WatchTreeNode node)
        {
            return _controller.CanAddToCurrentlyEditedTracepoint();
        }

        protected override void ExecuteImpl(WatchTreeNode node)
        {
            // Single() requires the node to show exactly one value, and the cast requires that
            // value to be a DebugValue.
            var debugValue = (DebugValue)node.GetValuesShownInNode().Single();
            var valueExpression = DebugCollectionProxyNameConverter.ShortenStringByRemovingDebuggerTypeProxy(debugValue.InternalName);

            // An index name alone would be a poor label, so the expression labels itself. Element
            // "[3]" with expression "list[3]" gives "list[3]: {list[3]}". Member "Count" with
            // expression "list.Count" gives "Count: {list.Count}".
            var textToAdd =
                DebuggerNameAndValueStringParser.IsCollectionIndex(debugValue.DisplayName)
                    ? valueExpression + ": {" + valueExpression + "}"
                    : debugValue.DisplayName + ": {" + valueExpression + "}";

            _controller.AddTextToCurrentlyEditedTracepoint(textToAdd);
        }

        public override TelemetryAction GetTelemetryAction(WatchContextData context)
        {
            return TelemetryAction.FeatureAddToCurrentlyEditedTracepoint;
        }
    }
}
