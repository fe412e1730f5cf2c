/*
 * Registers through MEF the completion source for editable views of the quick-watch value content
 * type. MEF supplies the debug controller, hints service and glyph provider to the importing
 * constructor. These are combined with the quick-watch value content type instance into a
 * DefaultEditorCompletionStrategy. The base provider then uses that strategy to serve completions.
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
  [ContentType(QuickWatchValueEditorCSharpType.ContentTypeName)]
  [Microsoft.VisualStudio.Text.Editor.TextViewRole(Microsoft.VisualStudio.Text.Editor.PredefinedTextViewRoles.Editable)]
  [Name("Quick Watch Value Completion Source")]
  public class QuickWatchValueCompletionSourceProvider : EditorCompletionSourceProviderBase
  {
    [ImportingConstructor]
    public QuickWatchValueCompletionSourceProvider(DebugController debugController, IEditorIntellisenseHintsService intellisenseHintsService, IGlyphProvider glyphService) : base(new DefaultEditorCompletionStrategy(QuickWatchValueEditorCSharpType.Instance,
                                                                                      intellisenseHintsService,
                                                                                      glyphService,
                                                                                      debugController))
    {
    }
  }
}
