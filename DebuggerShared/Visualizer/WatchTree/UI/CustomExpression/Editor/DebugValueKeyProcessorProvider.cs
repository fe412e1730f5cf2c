/*
 * Attaches the shared base key processor, unchanged, to editable debug-value views ahead of the
 * default key processor.
 */
using System.ComponentModel.Composition;
using DebuggerShared.UI.CodeEditor;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Utilities;

namespace DebuggerShared.Visualizer.WatchTree.UI.CustomExpression.Editor
{
  [Export( typeof(IKeyProcessorProvider))]
    [ContentType(DebugValueEditorCSharpType.ContentTypeName)]
    [TextViewRole(PredefinedTextViewRoles.Editable)]
    [Name("Debug Value Key Processor")]
    [Order(Before = "default")]
    public class DebugValueKeyProcessorProvider : EditorKeyProcessorProviderBase
    {
    }
}
