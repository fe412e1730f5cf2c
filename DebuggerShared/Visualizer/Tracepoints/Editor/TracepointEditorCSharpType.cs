/*
 * Defines the 'TracepointCSharp' editor content type, derived from the 'code' base type. It also
 * exposes the single shared instance that the tracepoint providers pass to their base classes.
 */
using System.ComponentModel.Composition;
using Microsoft.VisualStudio.Utilities;
using DebuggerShared.UI.CodeEditor;

namespace DebuggerShared.Visualizer.TracePoints.Editor
{
    public class TracepointEditorCSharpType : EditorContentType
    {
        internal const string ContentTypeName = "TracepointCSharp";
        /// <summary>
        /// The private constructor makes Instance the only object of this type.
        /// </summary>
        private TracepointEditorCSharpType() : base() { }
        public static readonly EditorContentType Instance = new TracepointEditorCSharpType();

        /// <summary>
        /// MEF reads only the attributes on this export to register the content type; the property
        /// value itself is null.
        /// </summary>
        [Export]
        [Name(ContentTypeName)]
        [BaseDefinition("code")]
        protected override ContentTypeDefinition ExportContentTypeDefinition => null;

        public override string TypeName
        {
            get
            {
                return TracepointEditorCSharpType.ContentTypeName;
            }
        }
    }
}
