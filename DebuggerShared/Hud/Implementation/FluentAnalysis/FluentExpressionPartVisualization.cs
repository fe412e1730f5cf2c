/*
 * Exports one shared MEF instance of InterlineVisualization for fluent expression parts. It hands
 * the open text views, the fluent part adornment factory and the fluent part tagger provider to
 * the base class and adds no behavior of its own.
 */
using System.ComponentModel.Composition;
using DebuggerShared.Hud.InterLine;

namespace DebuggerShared.Hud.Implementation.FluentAnalysis
{
    [Export, PartCreationPolicy(CreationPolicy.Shared)]
    internal class FluentExpressionPartVisualization : InterlineVisualization
    {
        [ImportingConstructor]
        protected FluentExpressionPartVisualization(OpenTextViewCollection openTextViewCollection,
            FluentExpressionPartAdornmentFactory expressionPartAdornmentFactory,
            FluentExpressionPartAdornmentTaggerProvider expressionPartAdornmentTaggerProvider)
            : base(openTextViewCollection, expressionPartAdornmentFactory, expressionPartAdornmentTaggerProvider)
        {
        }
    }
}
