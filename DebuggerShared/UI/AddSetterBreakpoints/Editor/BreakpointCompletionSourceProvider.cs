/*
 * Exports a completion source provider through MEF for editable text views of the BreakpointCSharp
 * content type. The constructor only builds a BreakpointCompletionStategy from the imported
 * services and both breakpoint window controllers. It hands that strategy to
 * EditorCompletionSourceProviderBase, which does the provider work. The strategy asks the
 * controllers which breakpoint is being edited.
 */
using System.ComponentModel.Composition;
using DebuggerShared.UI.CodeEditor;
using DebuggerShared.Visualizer.Glyph;
using Microsoft.VisualStudio.Language.Intellisense;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Utilities;
using SafeDebuggerShared.Visualizer.Controller;
using SolvaVex.Infrastructure.Common;

namespace DebuggerShared.UI.AddSetterBreakpoints.Editor
{
    [Export(typeof(ICompletionSourceProvider)), ContentType(BreakpointEditorCSharpType.ContentTypeName),
    TextViewRole(PredefinedTextViewRoles.Editable), Name("Breakpoint Completion Source")]
    public class BreakpointCompletionSourceProvider : EditorCompletionSourceProviderBase
    {
        /// <summary>
        /// MEF supplies every argument. ConditionalBreakpointEditorWindowController is Shared, so
        /// this is the same instance the conditional editor uses.
        /// </summary>
        [ImportingConstructor()]
        public BreakpointCompletionSourceProvider(IRoslynServices roslynServices,
                                                  IEditorIntellisenseHintsService intellisenseHintsService,
                                                  IGlyphProvider glyphService,
                                                  DebugController debugController,
                                                  SetterBreakpointWindowController setterBreakpointWindowController,
                                                  ConditionalBreakpointEditorWindowController conditionalBreakpointEditorWindowController)
            : base(new BreakpointCompletionStategy(BreakpointEditorCSharpType.Instance, intellisenseHintsService, glyphService, 
                                                    debugController, setterBreakpointWindowController,
                                                   conditionalBreakpointEditorWindowController, roslynServices))
        {
        }
    }

}
