/*
 * Gives text classified as the tracepoint curly-braces scope a bold font and a display name. It is
 * tied by name to that classification type and ordered after 'High Priority' formats; UserVisible
 * lets the format appear in the editor's font and color settings.
 */
using System.ComponentModel.Composition;
using Microsoft.VisualStudio.Text.Classification;
using Microsoft.VisualStudio.Utilities;

namespace DebuggerShared.Visualizer.TracePoints.Editor.SyntaxHighlighting
{
    [Export(typeof(EditorFormatDefinition))]
    [ClassificationType(ClassificationTypeNames = TracepointTaggerFormats.CurlyBracesScopeFormatName)]
    [Name(TracepointTaggerFormats.CurlyBracesScopeFormatName)]
    [UserVisible(true)]
    [Order(After = "High Priority")]
    public class CurlyBracesScopeFormat : ClassificationFormatDefinition
    {
        public CurlyBracesScopeFormat()
        {
            this.IsBold = true;
            this.DisplayName = TracepointTaggerFormats.CurlyBracesScopeFormatName;
        }
    }
}
