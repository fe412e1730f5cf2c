/*
 * Registers through MEF the completion source for editable views of the debug-value content type.
 * Instead of a strategy of its own, it passes the DefaultEditorCompletionStrategy to the base
 * provider. That strategy is built from the debug-value content type instance and the imported
 * hints service, glyph provider and debug controller.
 */
using System.ComponentModel.Composition;
using DebuggerShared.UI.CodeEditor;
using DebuggerShared.Visualizer.Glyph;
using DebuggerShared.Visualizer.WatchTree.UI.Editor;
using Microsoft.VisualStudio.Language.Intellisense;
using Microsoft.VisualStudio.Utilities;
using SafeDebuggerShared.Visualizer.Controller;

namespace DebuggerShared.Visualizer.WatchTree.UI.CustomExpression.Editor
{
  [Export(typeof(ICompletionSourceProvider))]
  [ContentType(DebugValueEditorCSharpType.ContentTypeName)]
  [Microsoft.VisualStudio.Text.Editor.TextViewRole(Microsoft.VisualStudio.Text.Editor.PredefinedTextViewRoles.Editable)]
  [Name("Debug Value Completion Source")]
  public class DebugValueCompletionSourceProvider : EditorCompletionSourceProviderBase
  {
    [ImportingConstructor]
    public DebugValueCompletionSourceProvider(DebugController debugController, IEditorIntellisenseHintsService intellisenseHintsService, IGlyphProvider glyphService) : base(new DefaultEditorCompletionStrategy(DebugValueEditorCSharpType.Instance,intellisenseHintsService, glyphService, debugController))
    {
    }
  }
}
