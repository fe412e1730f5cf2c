using DebuggerShared.Roslyn;
using DebuggerShared.Services;
using DebuggerShared.Visualizer;
using DebuggerShared.Visualizer.Glyph;
using SafeDebuggerShared.Visualizer.Controller;
using SolvaVex.Infrastructure.Common;

namespace DebuggerShared.UI.CodeEditor
{
    /// <summary>
    /// Completion for the breakpoint and tracepoint editors: expressions are looked up where the edited
    /// breakpoint is bound, from the file's current syntax tree, so completion works before the debugger
    /// stops there.
    /// </summary>
    public abstract class AbstractBreakpointsEditorComletionStrategy : DefaultEditorCompletionStrategy
    {
        protected AbstractBreakpointsEditorComletionStrategy(EditorContentType contentType, IEditorIntellisenseHintsService intellisenseHintsService,
            IGlyphProvider glyphService, DebugController debugController, IRoslynServices roslynServices)
            : base(contentType, intellisenseHintsService, glyphService, debugController)
        {
            RoslynServices = roslynServices;
        }

        protected IRoslynServices RoslynServices { get; set; }

        protected abstract BreakpointInfoBase GetCurrentlyEditedBreakpoint();

        protected override SemanticPosition GetSemanticPosition()
        {
            var location = GetCurrentlyEditedBreakpoint()?.ActualLocation;
            if (location == null)
            {
                return base.GetSemanticPosition();
            }
            var semanticModel = RoslynServices.GetSemanticModel(location.FilePath);
            return semanticModel == null ? null : new SemanticPosition(semanticModel, semanticModel.SyntaxTree.GetPosition(location.Location));
        }
    }
}
