/*
 * Builds interline adornment tags whose views come from the base pool. Each time a tag realizes
 * its adornment, a fresh view model is created for the target and bound to a pooled view; on
 * removal the view's bindings and width limits are cleared and the base Cleanup disposes the view
 * model and pools the view.
 */
using System.Windows;
using System.Windows.Data;
using DebuggerShared.Hud.InterLine;
using DebuggerShared.Services;
using DebuggerShared.Visualizer.StatementsVisualization.Model;
using DebuggerShared.Visualizer.StatementsVisualization.Model.ExpressionModel;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace DebuggerShared.Hud.Implementation.Identifier
{
    public abstract class InterlineAnnotationAdornmentFactory : AdornmentFactory
    {
        protected virtual int MaxExpand => ElviRioSettings.Default.MaxExpressionWidth;

        public InterLineAdornmentTag CreateTag(VisualizationTarget visualizationTarget, System.Func<ObservableObject, bool> conserveVerticalSpace = null)
        {
            return new InterLineAdornmentTag((tag, view, trackingSpan) =>
            {
                var viewModel = CreateViewModel(visualizationTarget);
                var fwe = CreateViewOrGetFromPool();
                fwe.DataContext = viewModel;
                return fwe;
            },
                GetInterlineVerticalHeight,
                ShouldBeAboveLine(visualizationTarget),
                HorizontalPositioningMode.TextRelative,
                MarginFromRightEdge: 0,
                removalCallback: Cleanup)
            {
                CanExpandHorizontally = vm =>
                {
                    var expressionViewModel = vm as ExpressionViewModel;
                    // Only an ExpressionViewModel that asks to expand may widen; other or null
                    // view models give false.
                    return expressionViewModel?.ShouldExpandWidthIfNeccesary() == true;
                },
                ConserveVerticalSpace = conserveVerticalSpace,
                MaxExpand = MaxExpand
            };
        }

        protected virtual bool ShouldBeAboveLine(VisualizationTarget visualizationTarget)
        {
            return true;
        }

        private void Cleanup(Microsoft.VisualStudio.Text.Editor.IWpfTextView view, ActiveTag tag, FrameworkElement element)
        {
            // The tag's Tag must be a DependencyObject or the cast throws; its bindings are
            // cleared before the view is reused.
            BindingOperations.ClearAllBindings((DependencyObject)tag.Tag);
            // Clearing MinWidth and MaxWidth keeps a reused view from inheriting the width limits
            // of its previous placement.
            element.ClearValue(FrameworkElement.MinWidthProperty);
            element.ClearValue(FrameworkElement.MaxWidthProperty);
            Cleanup(element);
        }

        protected virtual double GetInterlineVerticalHeight(double adornmentHeight, IInterlineViewModel interlineViewModel)
        {
            return adornmentHeight;
        }
    }
}
