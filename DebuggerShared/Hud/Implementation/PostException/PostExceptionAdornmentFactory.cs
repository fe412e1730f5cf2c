/*
 * Creates the interline annotation shown after an exception. CreateView returns a new
 * PostExceptionView on each call, and CreateViewModel resolves a PostExceptionViewModel and
 * updates it from the target's syntax node.
 */
using System.ComponentModel.Composition;
using DebuggerShared.Hud.Implementation.Identifier;
using DebuggerShared.Services;
using JetBrains.Annotations;
using DebuggerShared.Visualizer.Suspendables;
using static DebuggerShared.Package.VisualizerShared;

namespace DebuggerShared.Hud.Implementation.PostException
{
    [Export]

    internal class PostExceptionAdornmentFactory : InterlineAnnotationAdornmentFactory
    {
        protected override System.Windows.FrameworkElement CreateView()
        {
            return new PostExceptionView();
        }

        protected override ObservableObject CreateViewModel(VisualizationTarget target)
        {
            var viewModel = ViewModelLocator.ResolveViewModel<PostExceptionViewModel>();
            // AsNode gives null when the target is a token rather than a node.
            viewModel.UpdateViewModel(target.SyntaxNodeOrToken.AsNode());
            return viewModel;

        }
    }
}
