/*
 * Registers the shared base key processor, with nothing added, for editable custom-expression
 * views, ahead of the default key processor.
 */
using System.ComponentModel.Composition;
using DebuggerShared.UI.CodeEditor;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Utilities;

namespace DebuggerShared.Visualizer.WatchTree.UI.CustomExpression.Editor
{
  [Export( typeof(IKeyProcessorProvider))]
    [ContentType(CustomExpressionEditorCSharpType.ContentTypeName)]
    [TextViewRole(PredefinedTextViewRoles.Editable)]
    [Name("Custom Expression Key Processor")]
    [Order(Before = "default")]
    public class CustomExpressionKeyProcessorProvider : EditorKeyProcessorProviderBase
    {
    }
}
