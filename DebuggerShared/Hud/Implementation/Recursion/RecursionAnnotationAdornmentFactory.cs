/*
 * Builds the recursion annotation's view and gives it the view model resolved from the locator
 * rather than one made per target.
 */
using System.ComponentModel.Composition;
using System.Windows;
using DebuggerShared.Hud.Floating;
using DebuggerShared.Services;
using static DebuggerShared.Package.VisualizerShared;

namespace DebuggerShared.Hud.Implementation.Recursion
{
    [Export]
    internal class RecursionAnnotationAdornmentFactory : FloatingAdornmentFactory
    {
        protected override FrameworkElement CreateView()
        {
            return new RecursionAnnotationView();
        }

        protected override ObservableObject CreateViewModel(VisualizationTarget visualizationTarget)
        {
            // The visualization target is not used; each box gets whatever the locator resolves.
            return ViewModelLocator.ResolveViewModel<RecursionAnnotationViewModel>();
        }
    }
}
