/*
 * Creates a tracepoint at the caret, optionally pre-filled with a "text: {text}" message taken
 * from the selection or from the expression under the caret. Execution is allowed only in these
 * cases: no tracepoint editor is open, the caret is in an executable block, the C# language
 * service accepts a breakpoint there, and no tracepoint exists on the validated line. The static
 * CanSuggestInitialMessage is shared with the menu item builder, so the header, the highlight and
 * the message all follow the same rule.
 */
using System;
using System.ComponentModel.Composition;
using DebuggerShared.ContextActions;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Roslyn;
using JetBrains.Annotations;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.VisualStudio.TextManager.Interop;
using SolvaVex.Infrastructure.Common.Interop;
using SafeDebuggerShared.Services.Telemetries;
using SolvaVex.Infrastructure.Common.Services;

namespace DebuggerShared.Commands.QuickActions.Context
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class CreateTracepointHereQuickActionCommand : OzCommand<CaretContextData>
    {
        private readonly TracepointEditorWindowController _controller;

        [ImportingConstructor]
        public CreateTracepointHereQuickActionCommand(TracepointEditorWindowController controller)
        {
            try
            {
                _controller = controller;
            }
            catch (Exception e)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", e);
            }
        }

        /// <summary>
        /// For example, on the "x" in "int x = 5;" the node is a variable declarator, so no message
        /// is suggested; on an evaluable expression elsewhere, one is.
        /// </summary>
        public static bool CanSuggestInitialMessage(CaretContextData context)
        {
            return context.CanEvaluateExpressionUnderCaret() && !(context.NodeUnderCaret is VariableDeclaratorSyntax);
        }

        public override TelemetryAction GetTelemetryAction(CaretContextData context)
        {
            return TelemetryAction.FeatureCreateTracepointHere;
        }

        protected override bool CanExecuteImpl(CaretContextData context)
        {
            // Breakpoint validation needs the editor's text buffer, which is fetched here on every
            // check.
            var vsBuffer = IVsTextManagerExtensions.GetActiveBuffer();

            return !_controller.IsEditorOpen &&
                   context.IsInsideExecutableBlock && 
                   CanCreateBreakpointAtLocation(context.CaretLocation, vsBuffer, out TextSpan span) &&
                   _controller.GetTracepointOnLine(context.CurrentFileFullPath, span.iStartLine + 1) == null;
        }

        protected override void ExecuteImpl(CaretContextData context)
        {
            // A selection wins over the caret expression. Selecting "a.B" gives the message "a.B:
            // {a.B}", and with neither a selection nor a suggestion the message is empty.
            var initialMessage = context.HasTextSelection ? $"{context.TextSelection}: {{{context.TextSelection}}}" : CreateTracepointMessageForExpressionUnderCaret(context);
            // Uses the caret position as is, not the validated span, for the new tracepoint's
            // location.
            _controller.AddTracepoint(new FileBreakpointLocation(context.CurrentFileFullPath, context.CaretLocation.Line, context.CaretLocation.Column),
                new TracepointAdditionalData(), initialMessage, true);
        }
        private static string CreateTracepointMessageForExpressionUnderCaret(CaretContextData context)
        {
            // Returns an empty message instead of null when no suggestion applies, such as on a
            // variable declarator.
            if (!CreateTracepointHereQuickActionCommand.CanSuggestInitialMessage(context))
            {
                return string.Empty;
            }

            return $"{context.ExpressionText}: {{{context.ExpressionText}}}";
        }

        private static bool CanCreateBreakpointAtLocation(DebuggerPosition position, IVsTextBuffer buffer, out TextSpan span)
        {
            var debugInfo = VisualStudioServices.CSharpLanguageDebugInfo;
            var spans = new TextSpan[1];
            var success = debugInfo.ValidateBreakpointLocation(buffer, position.Line - 1, position.Column - 1, spans).Succeeded();
            span = spans[0];
            return success;
        }
    }
}
