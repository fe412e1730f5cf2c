/*
 * Pairs the semi-transparent classifier provider with the collection of open text views through
 * the TextClassifierVisualization base, so controllers can apply that classification to targets.
 */
using System.ComponentModel.Composition;
using DebuggerShared.Hud.TextClassifier;

namespace DebuggerShared.Hud.Implementation.Precognition.BooleanPrecognition
{
    [Export]
    internal class SemiTrasparentTextVisualization : TextClassifierVisualization
    {
        [ImportingConstructor]
        public SemiTrasparentTextVisualization(OpenTextViewCollection openTextViewCollection,
            SemiTrasparentTextClassifierProvider textClassifierProvider)
            : base(openTextViewCollection, textClassifierProvider)
        {
        }
    }
}
