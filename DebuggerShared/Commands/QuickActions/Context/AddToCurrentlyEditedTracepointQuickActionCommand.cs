/*
 * Appends a "name: {name}" trace entry for the expression under the caret to the tracepoint
 * currently open in the editor window. The command is allowed only when three things hold: the
 * controller accepts additions, the expression can be evaluated, and the lexical-scope analyzer
 * finds the expression in scope. All editing is delegated to the shared controller.
 */
using System;
using System.ComponentModel.Composition;
using JetBrains.Annotations;
using DebuggerShared.ContextActions;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;
using SafeDebuggerShared.Services.Telemetries;

namespace DebuggerShared.Commands.QuickActions.Context
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class AddToCurrentlyEditedTracepointQuickActionCommand : OzCommand<CaretContextData>
    {
        private readonly TracepointEditorWindowController _controller;
        private readonly TracepointLexicalScopeAnalyzer _lexicalScopeAnalyzer;

        [ImportingConstructor]
        public AddToCurrentlyEditedTracepointQuickActionCommand(TracepointEditorWindowController controller, TracepointLexicalScopeAnalyzer lexicalScopeAnalyzer)
        {
            try
            {
                _controller = controller;
                _lexicalScopeAnalyzer = lexicalScopeAnalyzer;
            }
            catch (Exception e)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", e);
            }
        }

        public override TelemetryAction GetTelemetryAction(CaretContextData context)
        {
            return TelemetryAction.FeatureAddToCurrentlyEditedTracepoint;
        }

        protected override bool CanExecuteImpl(CaretContextData context)
        {
            // The cheap state checks come first, so the scope analysis runs only for an evaluable
            // expression and an editor that can take text.
            if (!_controller.CanAddToCurrentlyEditedTracepoint() || !context.CanEvaluateExpressionUnderCaret())
            {
                return false;
            }
            // Rejects expressions whose names are not visible at the tracepoint being edited, so
            // the trace message would not refer to something out of scope.
            return _lexicalScopeAnalyzer.IsExpressionInScope(context.ExpressionText);
        }

        protected override void ExecuteImpl(CaretContextData context)
        {
            // The tripled braces produce literal braces. For ExpressionText "order.Id" the
            // inserted text is "order.Id: {order.Id}", which is a label followed by a placeholder
            // for the value.
            _controller.AddTextToCurrentlyEditedTracepoint($"{context.ExpressionText}: {{{context.ExpressionText}}}");
        }
    }
}
