/*
 * Completion strategy for the breakpoint editors. On top of
 * AbstractBreakpointsEditorComletionStrategy, it only reports the breakpoint being edited, asking
 * the setter controller first and the conditional controller second.
 */
using DebuggerShared.Services;
using DebuggerShared.UI.CodeEditor;
using DebuggerShared.Visualizer.Glyph;
using SafeDebuggerShared.Visualizer.Controller;
using SolvaVex.Infrastructure.Common;

namespace DebuggerShared.UI.AddSetterBreakpoints.Editor
{
    public class BreakpointCompletionStategy : AbstractBreakpointsEditorComletionStrategy
    {
        private readonly SetterBreakpointWindowController _setterBreakpointWindowController;
        private readonly ConditionalBreakpointEditorWindowController _conditionalBreakpointEditorWindowController;

        public BreakpointCompletionStategy(EditorContentType contentType,
                                           IEditorIntellisenseHintsService intellisenseHintsService,
                                           IGlyphProvider glyphService,
                                           DebugController debugController,
                                           SetterBreakpointWindowController setterBreakpointWindowController,
                                           ConditionalBreakpointEditorWindowController conditionalBreakpointEditorWindowController,
                                           IRoslynServices roslynServices
                                           ) : base(contentType, intellisenseHintsService, glyphService, debugController, roslynServices)
        {
            _setterBreakpointWindowController = setterBreakpointWindowController;
            _conditionalBreakpointEditorWindowController = conditionalBreakpointEditorWindowController;
        }

        /// <summary>
        /// The setter editor takes priority: if both windows are open, its breakpoint is returned.
        /// Each controller yields null while its window is closed, so with the setter editor closed
        /// and the conditional one open, the conditional breakpoint is returned. The result is null
        /// only when neither editor is open.
        /// </summary>
        protected override BreakpointInfoBase GetCurrentlyEditedBreakpoint()
        {
            return _setterBreakpointWindowController.CurrentlyEditedBreakpoint
                                      ?? (BreakpointInfoBase)_conditionalBreakpointEditorWindowController.CurrentlyEditedBreakpoint;
        }


    }
}
