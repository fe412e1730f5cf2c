/*
 * Defines the GrayOut classification format, which draws text at 30 percent foreground opacity.
 * Name links the format to the classification type of the same name. UserVisible lists it in the
 * editor's color settings, and Order places it after the named format.
 */
using System;
using System.ComponentModel.Composition;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Visualizer.Dialogs.Options;
using Microsoft.VisualStudio.Text.Classification;
using Microsoft.VisualStudio.Utilities;

namespace DebuggerShared.Hud.TextClassifier.FormatDefinitions
{
    [Export(typeof(EditorFormatDefinition))]
    [Name(Name)]
    [ClassificationType(ClassificationTypeNames = Name)]
    [UserVisible(true)]
    [Order(After = "High Priority")]
    internal class GrayOutFormatDefinition : ClassificationFormatDefinition
    {
        public const string Name = "GrayOut";

        [ImportingConstructor]
        public GrayOutFormatDefinition()
        {
            // Exceptions from setting the properties are logged without UI and not rethrown, so
            // construction still completes.
            try
            {
                
                DisplayName = "SolvaVex Non-Branching Statement";
                ForegroundOpacity = 0.30;
            }
            catch (Exception e)
            {
                
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor",e);
            }
        }
    }
}
