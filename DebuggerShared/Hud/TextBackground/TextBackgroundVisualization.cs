/*
 * Base for background visualizations whose opacity follows the expression data. Each tag's opacity
 * comes from the view model that the repository finds for the target syntax node. Subclasses fix
 * the tag position through the constructor and supply the brush, and they may override the opacity
 * and the coverage.
 */
using System.Windows.Media;
using DebuggerShared.Hud.Implementation.Simplify;
using DebuggerShared.Visualizer.StatementsVisualization.Model;
using Microsoft.CodeAnalysis;

namespace DebuggerShared.Hud.TextBackground
{
    internal abstract class TextBackgroundVisualization : HudVisualization<TextBackgroundTag>
    {
        private const double TrueFalseBackgroundOpacity = 0.7;
        private const double TrueFalseBackgroundOpacityForActualData = 0.5;

        private readonly TextBackgroundTag.TextBackgroundTagPosition _tagPosition;
        private readonly CompleteExpressionViewModelRepository _repository;

        protected TextBackgroundVisualization(OpenTextViewCollection openTextViewCollection,
            TextBackgroundTaggerFactory visualizationProvider,
            TextBackgroundTag.TextBackgroundTagPosition tagPosition,
            CompleteExpressionViewModelRepository repository) : base(openTextViewCollection, visualizationProvider)
        {
            _tagPosition = tagPosition;
            _repository = repository;
        }

        protected override TextBackgroundTag CreatePayload(VisualizationTarget target)
        {
            CompleteExpressionViewModel vm = _repository.GetCorrespondingViewModel(target.SyntaxNodeOrToken.AsNode());
            return new TextBackgroundTag(GetBrush(), GetOpacity(vm), this.TextBackgroundOptions, _tagPosition);
        }

        /// <summary>
        /// No view model, or one showing predictive data, gives 0.7; actual data gives 0.5, so real
        /// values show a fainter tint than predicted ones.
        /// </summary>
        protected virtual double GetOpacity(CompleteExpressionViewModel vm)
        {
            if (vm == null)
            {
                return TrueFalseBackgroundOpacity;
            }

            return vm.IsShowingPredictiveData ? TrueFalseBackgroundOpacity : TrueFalseBackgroundOpacityForActualData;
        }

        protected abstract Brush GetBrush();

        /// <summary>
        /// Virtual so subclasses can widen the coverage to the whole line or to the interline area.
        /// </summary>
        public virtual TextBackgroundOptions TextBackgroundOptions
        {
            get { return TextBackgroundOptions.CoverTextItself; }
        }
    }
}
