/*
 * Joins the simplify adornment factory and tagger provider with the open text views into the
 * inter-line visualization, and decides when an annotation may give up its vertical space.
 */
using System.ComponentModel.Composition;
using DebuggerShared.Hud.InterLine;
using DebuggerShared.Services;
using DebuggerShared.Visualizer.StatementsVisualization.Model;
using DebuggerShared.Visualizer.StatementsVisualization.Model.ExpressionModel;

namespace DebuggerShared.Hud.Implementation.Simplify.Interline
{
    [Export]
    class SimplifyInterlineVisualization : InterlineVisualization
    {
        [ImportingConstructor]
        public SimplifyInterlineVisualization(
            SimplifyAdornmentFactory adornmentFactory,
            OpenTextViewCollection openTextViewCollection,
            SimplifyHudVisualizationTaggerProvider taggerProvider)
            : base(openTextViewCollection, adornmentFactory, taggerProvider)
        {
        }
        /// <summary>
        /// Null counts as yes. Otherwise the view model must be a SimplifyExpressionViewModel, and
        /// space is saved only when its statement is not shown and the GlanceAll setting is on.
        /// </summary>
        protected override bool CanConserveVerticalSpace(ObservableObject viewModel)
        {
            if (viewModel == null)
                return true;
            var statement = ((SimplifyExpressionViewModel)viewModel).StatementViewModel;
            return !statement.IsShown && Visualizer.StatementsVisualization.GlanceModeSettings.Default.GlanceAll;
        }
    }
}
