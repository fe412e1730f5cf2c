/*
 * Offers a context-menu action that sets a conditional breakpoint at the debugger's current
 * location, with a condition that the selected expression equals the value it has now. MEF
 * supplies one shared instance. CanExecuteImpl decides whether the action is offered. ExecuteImpl
 * builds the condition with CreatePredicateForValue and hands it to
 * AddConditionalBreakpointCommand.
 */
using System.ComponentModel.Composition;
using DebuggerShared.Extension_Methods.Helpers.JsonSerializedDebugValues;
using DebuggerShared.Helpers;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.UI.AddSetterBreakpoints;
using DebuggerShared.Visualizer;
using DebuggerShared.Visualizer.ContextMenuProvider.Factory;
using DebuggerShared.Visualizer.Factory;
using ProfilingServerShared;
using SafeDebuggerShared.Visualizer.Controller;
using DebuggerShared.Commands.Breakpoint;
using DebuggerShared.Extension_Methods;
using SafeDebuggerShared.Helpers;
using SafeDebuggerShared.Services.Telemetries;

namespace DebuggerShared.Commands.Context
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    public class AddConditionalBreakpointContextCommand : ContextCommand
    {
        private readonly DebugController _debugController;
        private readonly ConditionalBreakpointEditorWindowController _controller;

        [ImportingConstructor]
        public AddConditionalBreakpointContextCommand(DebugController debugController,
            ConditionalBreakpointEditorWindowController controller)
        {
            try
            {
                _debugController = debugController;
                _controller = controller;
            }
            catch (System.Exception e)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", e);
            }
        }

        public override TelemetryAction GetTelemetryAction(ExpressionTextAndValue context)
        {
            return TelemetryAction.FeatureAddConditionalBreakpoint;
        }

        /// <summary>
        /// The action is offered only if every check passes: the value is not shown in a quick info
        /// tip, does not represent a type, has no debugger display attributes and can be evaluated
        /// later, and the conditional breakpoint editor is not already open.
        /// </summary>
        protected override bool CanExecuteImpl(ExpressionTextAndValue context)
        {
            return context.SolvaVexContext != SolvaVexContext.QuickInfoTip &&
                   DebugValueDoesNotRepresentType(context.Value) &&
                   !HasDebuggerDisplayAttributes(context) &&
                   CanEvaluateExpressionInTheFuture(context) &&
                   !_controller.IsEditorOpen;
        }

        protected override void ExecuteImpl(ExpressionTextAndValue context)
        {
            // Parse data is refreshed on each run, so the breakpoint uses the file path, line and
            // column the debugger reports now.
            var breakParseData = _debugController.GetUpdatedParseData();
            var predicate = CreatePredicateForValue(context);
            AddConditionalBreakpointCommand.CreateConditionalBreakpoint(breakParseData.ParsedFilePath, breakParseData.DebuggerLocation.Line,
                breakParseData.DebuggerLocation.Column, predicate);
        }

        /// <summary>
        /// Uses a code literal when one can be made, so expression x.Count with literal 5 gives
        /// "(x.Count) == 5". The parentheses keep an expression such as a + b whole. Otherwise it
        /// compares the expression's ToString() with the text GetToString() returns, inserted as it
        /// stands.
        /// </summary>
        public static string CreatePredicateForValue(ExpressionTextAndValue context)
        {
            var literalExpression = "";
            if (DataValueToCodeLiteralConverter.TryConvertToText(context.Value, out literalExpression))
            {
                return
                    $"({DebugCollectionProxyNameConverter.ShortenStringByRemovingDebuggerTypeProxy(context.ExpressionText)}) == {literalExpression}";
            }
            else
            {
                return $"({DebugCollectionProxyNameConverter.ShortenStringByRemovingDebuggerTypeProxy(context.ExpressionText)}).ToString() == {context.Value.GetToString()}";
            }
        }
    }
}
