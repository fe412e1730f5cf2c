/*
 * Registers through MEF the completion source for editable views of the custom-expression content
 * type. The imported debug controller, hints service and glyph provider are wrapped in a
 * CustomExpressionCompletionStrategy. The base provider then uses that strategy for its completion
 * work, so the behaviour specific to this editor lives in the strategy.
 */
using System.ComponentModel.Composition;
using DebuggerShared.UI.CodeEditor;
using DebuggerShared.Visualizer.Glyph;
using DebuggerShared.Visualizer.WatchTree.UI.CustomExpression.Editor;
using DebuggerShared.Visualizer.WatchTree.UI.Editor;
using Microsoft.VisualStudio.Language.Intellisense;
using Microsoft.VisualStudio.Utilities;
using SafeDebuggerShared.Visualizer.Controller;

namespace DebuggerShared.Visualizer.WatchTree.UI.CustomExpression.Editor
{
    [Export(typeof(ICompletionSourceProvider))]
    [ContentType(CustomExpressionEditorCSharpType.ContentTypeName)]
    [Microsoft.VisualStudio.Text.Editor.TextViewRole(Microsoft.VisualStudio.Text.Editor.PredefinedTextViewRoles.Editable)]
    [Name("Custom Expression Completion Source")]
    public class CustomExpressionCompletionSourceProvider : EditorCompletionSourceProviderBase
    {
        /// <summary>
        /// MEF builds the provider through this constructor and supplies all three services.
        /// </summary>
        [ImportingConstructor]
        public CustomExpressionCompletionSourceProvider(DebugController debugController, IEditorIntellisenseHintsService intellisenseHintsService, IGlyphProvider glyphService) : base(new CustomExpressionCompletionStrategy(debugController, intellisenseHintsService, glyphService))
        {
        }
    }
}
