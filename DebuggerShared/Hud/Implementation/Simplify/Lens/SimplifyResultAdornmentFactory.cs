/*
 * Builds the floating Simplify result adornment: a SimplifyResultView whose view model is the
 * repository's CompleteExpressionViewModel for the target's node.
 */
namespace DebuggerShared.Hud.Implementation.Simplify.Lens
{
    #region Using Directives

    using System;
    using System.ComponentModel.Composition;
    using DebuggerShared.Hud.Floating;
    using DebuggerShared.Hud.Implementation.Precognition;
    using DebuggerShared.Visualizer;
    using DebuggerShared.Visualizer.StatementsVisualization;
    using DebuggerShared.Visualizer.StatementsVisualization.Model;
    using DebuggerShared.Services.ErrorNotification;

    #endregion

    [Export]
    internal class SimplifyResultAdornmentFactory : FloatingAdornmentFactory
    {
        private readonly CompleteExpressionViewModelRepository _repository;

        [ImportingConstructor]
        public SimplifyResultAdornmentFactory(CompleteExpressionViewModelRepository repository)
        {
            // Exceptions are logged without showing the error UI, so the constructor itself does
            // not throw.
            try
            {
                _repository = repository;
            }
            catch (Exception ex)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI(
                    "Error in MEF ctor", ex);
            }
        }

        protected override System.Windows.FrameworkElement CreateView()
        {
            return new SimplifyResultView();
        }

        protected override Services.ObservableObject CreateViewModel(VisualizationTarget visualizationTarget)
        {
            // Unlike the joystick factory, this returns the repository's view model directly
            // instead of wrapping it. The view therefore binds to the same expression view model
            // the repository holds.
            return _repository.GetCorrespondingViewModel(visualizationTarget.SyntaxNodeOrToken.AsNode());
        }
    }
}
