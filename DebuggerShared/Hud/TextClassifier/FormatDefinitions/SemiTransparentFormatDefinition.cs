/*
 * Defines the SemiTransparent classification format, which draws text at 65 percent foreground
 * opacity. That is a milder fade than GrayOut's 30 percent. Name links the format to the
 * classification type of the same name. UserVisible lists it in the editor's color settings, and
 * Order places it after the named format.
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
    internal class SemiTransparentFormatDefinition : ClassificationFormatDefinition
    {
        public const string Name = "SemiTransparent";

        [ImportingConstructor]
        public SemiTransparentFormatDefinition()
        {
            // Exceptions from setting the properties are logged without UI and not rethrown, so
            // construction still completes.
            try
            {
                
                DisplayName = "SolvaVex Non-Branching Statement (Semi-Transparent)";
                ForegroundOpacity = 0.65;
            }
            catch (Exception e)
            {
                
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor",e);
            }
        }
    }
}
