/*
 * Inserts a predicate built from the selected watch node into the conditional breakpoint open in
 * the editor. The base checks run first. CanAdd then asks the injected
 * ConditionalBreakpointEditorWindowController whether it accepts text, and it rejects values that
 * stand for a type. ExecuteImpl turns the node's single DebugValue into predicate text and hands
 * that text to the controller.
 */
using DebuggerShared.Commands.Context;
using System.ComponentModel.Composition;
using SafeDebuggerShared.Services.Telemetries;
using DebuggerShared.UI.AddSetterBreakpoints;
using System.Linq;
using DebuggerShared.Services;
using DebuggerShared.Visualizer.ContextMenuProvider.Factory;
using DebuggerShared.Visualizer;
using DebuggerShared.Visualizer.Factory;
using DebuggerShared.Visualizer.WatchTree.Model;

namespace DebuggerShared.Commands.Watch
{
    [Export]
    public class AddToCurrentlyEditedConditionalBreakpointCommand : AddToCurrentlyEditedBreakpointCommandBase<ConditionalBreakpointEditorWindowController>
    {
        [ImportingConstructor]
        public AddToCurrentlyEditedConditionalBreakpointCommand(ConditionalBreakpointEditorWindowController controller) : base(controller)
        {
        }

        protected override bool CanAdd(WatchTreeNode node)
        {
            var value = (DebugValue)node.GetValuesShownInNode().Single();
            return _controller.CanAddToCurrentlyEditedBreakpoint() && !value.RepresentsType;
        }

        protected override void ExecuteImpl(WatchTreeNode node)
        {
            // ExpressionTextAndValue.FromDebugValue wraps the value together with the tree's
            // context, and CreatePredicateForValue builds the text from that.
            var textToAdd = AddConditionalBreakpointContextCommand.CreatePredicateForValue(ExpressionTextAndValue.FromDebugValue((DebugValue)node.GetValuesShownInNode().Single(), node.Tree.Context));
            _controller.AddTextToCurrentlyEditedBreakpoint(textToAdd);
        }

        public override TelemetryAction GetTelemetryAction(WatchContextData context)
        {
            return TelemetryAction.FeatureAddToCurrentlyEditedConditionalBreakpoint;
        }
    }
}
