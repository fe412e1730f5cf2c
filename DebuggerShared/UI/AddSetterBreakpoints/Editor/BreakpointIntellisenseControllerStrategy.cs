/*
 * Limits when completion opens in the breakpoint editor, replacing the default strategy's trigger
 * test: the typed character must be a completion trigger, and either the debug controller can
 * evaluate expressions now or VisualStudioServices.PreVS14 is false.
 */
using SolvaVex.Infrastructure.Common.Services;
using SafeDebuggerShared.Visualizer.Controller;
using DebuggerShared.UI.CodeEditor;
using DebuggerShared.Services;

namespace DebuggerShared.UI.AddSetterBreakpoints.Editor
{
    public class BreakpointIntellisenseControllerStrategy : DefaultEditorIntellisenseControllerStrategy
    {
        private readonly DebugController _debugController;

        public BreakpointIntellisenseControllerStrategy(DebugController debugController, IVsProperties vsProperties) : base(vsProperties)
        {
            _debugController = debugController;
        }

        public override bool ShouldTriggerCompletion(IntellisenseSessionEventData sessionData, Microsoft.VisualStudio.Text.Editor.ITextView forTextView)
        {
            // IsInDebugMode is queried first on every call; when it is false and PreVS14 is true,
            // completion never triggers, whatever character was typed.
            return (IsInDebugMode || !VisualStudioServices.PreVS14) && IsCompletionTriggerCharacter(sessionData);
        }

        private bool IsInDebugMode => _debugController.CanEvaluateExpressionsNow();
    }
}
