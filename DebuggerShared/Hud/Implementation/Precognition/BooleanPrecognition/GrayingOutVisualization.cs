/*
 * Connects the graying-out classifier provider to the open text views.
 * GrayOutDeadCodePathHudController receives it through MEF and draws its not-taken branch nodes
 * with it.
 */
using System.ComponentModel.Composition;
using DebuggerShared.Hud.TextClassifier;

namespace DebuggerShared.Hud.Implementation.Precognition.BooleanPrecognition
{
    [Export]
    internal class GrayingOutVisualization : TextClassifierVisualization
    {
        [ImportingConstructor]
        public GrayingOutVisualization(OpenTextViewCollection openTextViewCollection, GrayingOutTextClassifierProvider textClassifierProvider)
            : base(openTextViewCollection, textClassifierProvider)
        {
        }
    }
}
