using Microsoft.VisualStudio.Utilities;

namespace DebuggerShared.UI.CodeEditor
{
    /// <summary>
    /// A content type of the extension's small C# editors (tracepoint message, breakpoint condition,
    /// custom expression...). Each subclass exports its <see cref="ContentTypeDefinition"/> to the
    /// editor through MEF and names it in <see cref="TypeName"/>.
    /// </summary>
    public abstract class EditorContentType
    {
        protected EditorContentType()
        {
        }

        protected abstract ContentTypeDefinition ExportContentTypeDefinition { get; }

        public abstract string TypeName { get; }

        public override string ToString()
        {
            return TypeName;
        }
    }
}
