/*
 * Hooks the shared base key processor, with no changes, into editable quick-watch value views
 * before the default key processor.
 */
using System.ComponentModel.Composition;
using DebuggerShared.UI.CodeEditor;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Utilities;

namespace DebuggerShared.Visualizer.WatchTree.UI.CustomExpression.Editor
{
  [Export( typeof(IKeyProcessorProvider))]
    [ContentType(QuickWatchValueEditorCSharpType.ContentTypeName)]
    [TextViewRole(PredefinedTextViewRoles.Editable)]
    [Name("Quick Watch Value Key Processor")]
    [Order(Before = "default")]
    public class QuickWatchValueKeyProcessorProvider : EditorKeyProcessorProviderBase
    {
    }
}
