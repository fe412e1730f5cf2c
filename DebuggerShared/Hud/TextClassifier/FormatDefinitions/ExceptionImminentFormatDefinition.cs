/*
 * Defines the red, bold format for the ExceptionImminent classification. Name serves as both the
 * format name and the classification type name, which links the two. UserVisible lists the format
 * in the editor's color settings, and Order places it after the named format.
 */
using System.ComponentModel.Composition;
using System.Windows.Media;
using Microsoft.VisualStudio.Text.Classification;
using Microsoft.VisualStudio.Utilities;

namespace DebuggerShared.Hud.TextClassifier.FormatDefinitions
{
    [Export(typeof(EditorFormatDefinition))]
    [Name(Name)]
    [ClassificationType(ClassificationTypeNames = Name)]
    [UserVisible(true)]
    [Order(After = "High Priority")]
    internal class ExceptionImminentFormatDefinition : ClassificationFormatDefinition
    {
        public const string Name = "ExceptionImminent";

        public ExceptionImminentFormatDefinition()
        {
            ForegroundBrush = Brushes.Red;
            IsBold = true;
            DisplayName = "SolvaVex Exception Imminent";
        }
    }
}
