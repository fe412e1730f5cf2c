/*
 * Offers a context-menu action that places a tracepoint at the debugger's current location,
 * logging the selected expression under its display name. MEF supplies one shared instance with
 * the debug controller and the tracepoint editor controller. ExecuteImpl refreshes the parse data
 * for the file, line and column, then passes the location and the message to the tracepoint editor
 * controller.
 */
using System;
using System.ComponentModel.Composition;
using DebuggerShared.Extension_Methods.Helpers.JsonSerializedDebugValues;
using DebuggerShared.Helpers;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Visualizer;
using DebuggerShared.Visualizer.ContextMenuProvider.Factory;
using ProfilingServerShared;
using SafeDebuggerShared.Visualizer.Controller;
using SafeDebuggerShared.Services.Telemetries;

namespace DebuggerShared.Commands.Context
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    public class CreateTracepointContextCommand : ContextCommand
    {
        private readonly DebugController _debugController;
        private readonly TracepointEditorWindowController _controller;

        [ImportingConstructor]
        public CreateTracepointContextCommand(DebugController debugController,
            TracepointEditorWindowController controller)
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
            return TelemetryAction.FeatureCreateTracepointOnValue;
        }

        protected override bool CanExecuteImpl(ExpressionTextAndValue context)
        {
            // Offered only while the tracepoint editor is closed, for a value that is not a type
            // and an expression that can be evaluated later.
            return !_controller.IsEditorOpen && DebugValueDoesNotRepresentType(context.Value) && CanEvaluateExpressionInTheFuture(context);
        }

        protected override void ExecuteImpl(ExpressionTextAndValue context)
        {
            var breakParseData = _debugController.GetUpdatedParseData();
            var expressionText = DebugCollectionProxyNameConverter.ShortenStringByRemovingDebuggerTypeProxy(context.ExpressionText);
            // The message is the display name, a colon and the shortened expression in braces. For
            // example, display name count with expression items.Count gives "count:
            // {items.Count}".
            _controller.AddTracepoint(
                new FileBreakpointLocation(breakParseData.ParsedFilePath, breakParseData.DebuggerLocation.Line,
                    breakParseData.DebuggerLocation.Column),
                new TracepointAdditionalData(),
                context.DisplayName + ": {" + expressionText + "}",
                true
                );
        }
    }
}
