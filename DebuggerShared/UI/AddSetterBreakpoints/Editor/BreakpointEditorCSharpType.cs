/*
 * Defines the BreakpointCSharp editor content type, based on "code", as one static
 * EditorContentType instance; the private constructor allows no other instance.
 */
using System.ComponentModel.Composition;
using DebuggerShared.UI.CodeEditor;
using Microsoft.VisualStudio.Utilities;

namespace DebuggerShared.UI.AddSetterBreakpoints.Editor
{
    public class BreakpointEditorCSharpType : EditorContentType
    {
        public static readonly EditorContentType Instance = new BreakpointEditorCSharpType();
        internal new const string ContentTypeName = "BreakpointCSharp";

        private BreakpointEditorCSharpType()
        {
        }

        public override string TypeName
        {
            get { return ContentTypeName; }
        }

        /// <summary>
        /// The Name and BaseDefinition attributes on this export carry the definition, so the
        /// property itself returns null.
        /// </summary>
        [Export]
        [Name(ContentTypeName)]
        [BaseDefinition("code")]
        protected override ContentTypeDefinition ExportContentTypeDefinition
        {
            get { return null; }
        }
    }
}
