/*
 * Declares the classification type name for brace-enclosed tracepoint text and exports its MEF
 * definition. The format and the tagger both look this definition up by that same name.
 */
using System.ComponentModel.Composition;
using System.IO.MemoryMappedFiles;
using Microsoft.VisualStudio.Text.Classification;
using Microsoft.VisualStudio.Utilities;

namespace DebuggerShared.Visualizer.TracePoints.Editor.SyntaxHighlighting
{
    public sealed class TracepointTaggerFormats
    {
        internal const string CurlyBracesScopeFormatName = "Tracepoint Curly Braces Scope";

        /// <summary>
        /// MEF reads only the Export and Name attributes; the field value itself stays null.
        /// </summary>
        [Export]
        [Name(CurlyBracesScopeFormatName)]
        public static readonly ClassificationTypeDefinition CurlyBracesScopeDefinition = null;
    }
}
