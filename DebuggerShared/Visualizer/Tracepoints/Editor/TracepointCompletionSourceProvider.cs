/*
 * Registers through MEF the completion source for editable views of the tracepoint content type.
 * The provider holds no logic of its own. It builds a TracepointCompletionStrategy from the
 * imported services and hands it to the base class, which does the completion work.
 */
using System.ComponentModel.Composition;
using System.IO.MemoryMappedFiles;
using DebuggerShared.Services;
using DebuggerShared.UI.CodeEditor;
using SolvaVex.Infrastructure.Common;
using Microsoft.VisualStudio.Language.Intellisense;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Utilities;
using SafeDebuggerShared.Visualizer.Controller;
using DebuggerShared;

namespace DebuggerShared.Visualizer.TracePoints.Editor
{
    /// <summary>
    /// Content type and view role limit this source to editable tracepoint editors, so other C#
    /// views never receive it.
    /// </summary>
    [Export(typeof(ICompletionSourceProvider))]
    [ContentType(TracepointEditorCSharpType.ContentTypeName)]
    [TextViewRole(PredefinedTextViewRoles.Editable)]
    [Name("Tracepoint Completion Source")]
    public class TracepointCompletionSourceProvider : EditorCompletionSourceProviderBase
    {
        /// <summary>
        /// MEF supplies all five services, and they pass straight into a new strategy, so each
        /// provider instance builds exactly one strategy.
        /// </summary>
        [ImportingConstructor]
        public TracepointCompletionSourceProvider(IRoslynServices roslynServices, TracepointEditorWindowController tracepointController, IEditorIntellisenseHintsService intellisenseHintsService, DebuggerShared.Visualizer.Glyph.IGlyphProvider glyphService, DebugController debugController)
            : base(new TracepointCompletionStrategy(roslynServices, tracepointController, intellisenseHintsService, glyphService, debugController))
        {
        }
    }
}
