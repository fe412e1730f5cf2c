using System.ComponentModel.Composition;
using DebuggerShared.UI.CodeEditor;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Utilities;

namespace DebuggerShared.Visualizer.TracePoints.Editor
{
    [Export(typeof(IKeyProcessorProvider))]
    [ContentType(TracepointEditorCSharpType.ContentTypeName)]
    [TextViewRole(PredefinedTextViewRoles.Editable)]
    [Name("Tracepoint Key Processor")]
    [Order(Before = "default")]
    public class TracepointKeyProcessorProvider: EditorKeyProcessorProviderBase
    {
    }
}
