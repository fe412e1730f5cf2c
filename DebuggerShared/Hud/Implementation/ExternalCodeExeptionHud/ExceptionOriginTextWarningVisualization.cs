/*
 * Ties the generic text-classifier visualization to the exception-origin classifier provider; the
 * exception controller imports it to mark its targets in open text views.
 */
using System.ComponentModel.Composition;
using DebuggerShared.Hud.TextClassifier;

namespace DebuggerShared.Hud.Implementation.ExternalCodeExeptionHud
{
    [Export]
    internal class ExceptionOriginTextWarningVisualization : TextClassifierVisualization
    {
        [ImportingConstructor]
        public ExceptionOriginTextWarningVisualization(OpenTextViewCollection openTextViewCollection, ExceptionOriginTextClassifierProvider textClassifierProvider) :
            base(openTextViewCollection, textClassifierProvider)
        {
        }
    }
}
