/*
 * Builds the floating graph adornment for simplified expressions, plus two one-way WPF value
 * converters. The shared factory only configures tags that the base creates and supplies a
 * SimplifyGraph view. Every view is bound to the repository's active visualization view model,
 * whatever target is asked for.
 */
using System;
using System.ComponentModel.Composition;
using DebuggerShared.Helpers;
using DebuggerShared.Hud.Floating;
using DebuggerShared.Hud.Implementation.Precognition.BooleanPrecognition;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Visualizer.StatementsVisualization.Model;

using Microsoft.VisualStudio.Text.Tagging;
using System.Windows;

namespace DebuggerShared.Hud.Implementation.Simplify.Graph
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    class SimplifyGraphAdornmentFactory : FloatingAdornmentFactory
    {
        /// <summary>
        /// Held from construction and read on each CreateViewModel call.
        /// </summary>
        private readonly CompleteExpressionViewModelRepository _repository;

        [ImportingConstructor]
        public SimplifyGraphAdornmentFactory(CompleteExpressionViewModelRepository repository)
        {
            // Any exception here is logged without UI, so composition still completes, though with
            // the field possibly unset.
            try
            {
                _repository = repository;
            }
            catch (Exception ex)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", ex);
            }
        }

        public override FloatingAdornmentTag Create(double offset, VisualizationTarget target, FloatingPositioning floatingPositioning)
        {
            // Starts from the base tag and adjusts three behaviours before returning it.
            var tag = base.Create(offset, target, floatingPositioning);
            // Lets the user drag the graph to a new position.
            tag.AllowMouseDragRepositioning = true;
            // Anchors the graph to the last line of the target.
            tag.AnchorTarget = AnchorTarget.LastLine;
            // On collision with another floating adornment the graph moves upward.
            tag.ColisionBehavior = ColisionBehavior.MoveUp;
            return tag;
        }

        /// <summary>
        /// Turning caching off makes the base build a fresh view for each adornment.
        /// </summary>
        protected override bool CacheAdornmentViews => false;

        protected override FrameworkElement CreateView()
        {
            return new SimplifyGraph();
        }

        /// <summary>
        /// The target is ignored: every adornment shares the active view model, which may be null
        /// when nothing is active.
        /// </summary>
        protected override ObservableObject CreateViewModel(VisualizationTarget visualizationTarget)
        {
            return _repository.ActiveVisualizationViewModel;
        }
    }
    /// <summary>
    /// Negates half the bound number, for example 40.0 becomes -20.0; only a boxed double can be
    /// converted.
    /// </summary>
    class MinusHalfConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return -(double)value / 2;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // One-way only: binding back from the target throws.
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Negates the bound number, for example 12.5 becomes -12.5; only a boxed double can be
    /// converted.
    /// </summary>
    class MinusConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return -(double)value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

}
