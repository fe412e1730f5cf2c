/*
 * MEF-exported interline visualization for parameters, wiring the parameter adornment factory and
 * tagger provider with the open text views; argument order differs from the base constructor's.
 */
using System.ComponentModel.Composition;
using DebuggerShared.Hud.InterLine;

namespace DebuggerShared.Hud.Implementation.Identifier.Parameter
{
    [Export]
    internal class ParameterVisualization : InterlineVisualization
    {
        [ImportingConstructor]
        public ParameterVisualization(ParameterAdornmentFactory adornmentFactory, OpenTextViewCollection openTextViewCollection, ParameterHudVisualizationTaggerProvider taggerProvider) : base(openTextViewCollection, adornmentFactory, taggerProvider)
        {
        }
    }
}
