/*
 * Exported through MEF as a key processor provider for editable views of the BreakpointCSharp
 * content type, ordered before the default provider, with all behavior inherited from
 * EditorKeyProcessorProviderBase.
 */
using System.ComponentModel.Composition;
using DebuggerShared.UI.CodeEditor;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Utilities;

namespace DebuggerShared.UI.AddSetterBreakpoints.Editor
{
    [Export(typeof(IKeyProcessorProvider))]
    [ContentType("BreakpointCSharp")]
    [TextViewRole(PredefinedTextViewRoles.Editable)]
    [Name("Breakpoint Key Processor")]
    [Order(Before = "default")]
    public class BreakpointKeyProcessorProvider : EditorKeyProcessorProviderBase
    {
        public BreakpointKeyProcessorProvider() : base()
        {
        }
    }
}
