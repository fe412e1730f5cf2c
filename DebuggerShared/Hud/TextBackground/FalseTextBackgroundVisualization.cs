/*
 * Supplies the true and false background colours for marked code through four shared MEF parts
 * that differ only in tagger factory type and brush source. Each passes the Mark position to the
 * shared base, so its tags are drawn on the Mark adornment layer, the last of the custom layers in
 * stacking order. The base picks opacity from the matching expression view model. The plain pair
 * reads theme colours, while the preview pair reads the brushes held by the HUD options view
 * model.
 */
using System.ComponentModel.Composition;
using System.Windows.Media;
using DebuggerShared.Hud.Implementation.Simplify;
using DebuggerShared.Services;
using DebuggerShared.Visualizer.StatementsVisualization.Model;


namespace DebuggerShared.Hud.TextBackground
{
    /// <summary>
    /// The Shared creation policy gives every importer the same instance; it pairs the false tagger
    /// factory with the theme's false brush.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class FalseTextBackgroundVisualization : TextBackgroundVisualization
    {
        [ImportingConstructor]
        public FalseTextBackgroundVisualization(OpenTextViewCollection openTextViewCollection, FalseTextBackgroundTaggerFactory visualizationProvider, CompleteExpressionViewModelRepository repository) : base(openTextViewCollection, visualizationProvider, TextBackgroundTag.TextBackgroundTagPosition.Mark, repository) { }

        protected override Brush GetBrush()
        {
            // Falls back to red when the theme has no false brush, so the tag never carries a null
            // brush.
            return ThemingManager.BooleanColors.FalseBackgroundBrush ?? Brushes.Red;
        }
    }

    /// <summary>
    /// Uses the same false tagger factory type as the class above; only the brush source differs.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class PreviewFalseTextBackgroundVisualization : TextBackgroundVisualization
    {
        [ImportingConstructor]
        public PreviewFalseTextBackgroundVisualization(OpenTextViewCollection openTextViewCollection, FalseTextBackgroundTaggerFactory visualizationProvider, CompleteExpressionViewModelRepository repository) : base(openTextViewCollection, visualizationProvider, TextBackgroundTag.TextBackgroundTagPosition.Mark, repository) { }

        protected override Brush GetBrush()
        {
            return Visualizer.Dialogs.Options.HudOptionsViewModel.HudOptions.FalseBackgroundBrush ?? Brushes.Red;
        }
    }

    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class TrueTextBackgroundVisualization : TextBackgroundVisualization
    {
        [ImportingConstructor]
        public TrueTextBackgroundVisualization(OpenTextViewCollection openTextViewCollection, TrueTextBackgroundTaggerFactory visualizationProvider, CompleteExpressionViewModelRepository repository) : base(openTextViewCollection, visualizationProvider, TextBackgroundTag.TextBackgroundTagPosition.Mark, repository) { }

        protected override Brush GetBrush()
        {
            return ThemingManager.BooleanColors.TrueBackgroundBrush ?? Brushes.Green;
        }
    }

    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class PreviewTrueTextBackgroundVisualization : TextBackgroundVisualization
    {
        [ImportingConstructor]
        public PreviewTrueTextBackgroundVisualization(OpenTextViewCollection openTextViewCollection, TrueTextBackgroundTaggerFactory visualizationProvider, CompleteExpressionViewModelRepository repository) : base(openTextViewCollection, visualizationProvider, TextBackgroundTag.TextBackgroundTagPosition.Mark, repository) { }

        protected override Brush GetBrush()
        {
            return Visualizer.Dialogs.Options.HudOptionsViewModel.HudOptions.TrueBackgroundBrush ?? Brushes.Green;
        }
    }
}
