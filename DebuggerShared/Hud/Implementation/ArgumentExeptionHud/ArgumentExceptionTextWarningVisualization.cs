/*
 * Binds the argument-exception classifier provider to the open text views, so
 * ArgumentExceptionClassifierHudController can mark parameter identifiers with the
 * ExceptionImminent classification.
 */
using System.ComponentModel.Composition;
using DebuggerShared.Hud.TextClassifier;
using Microsoft.VisualStudio.Text.Classification;

namespace DebuggerShared.Hud.Implementation.ArgumentExeptionHud
{
    [Export]
    internal class ArgumentExceptionTextWarningVisualization : TextClassifierVisualization
    {
        [ImportingConstructor]
        public ArgumentExceptionTextWarningVisualization(OpenTextViewCollection openTextViewCollection, ArgumentExceptionTextClassifierProvider textClassifierProvider)
            : base(openTextViewCollection, textClassifierProvider)
        {
        }
    }
}
