/*
 * Builds the floating joystick adornment for a visualization target. It pairs a SimplifyJoystick
 * view with a SimplifyJoystickViewModel. That view model wraps the repository's expression view
 * model for the target's node, along with the glance menu factory that supplies its menu items.
 */
namespace DebuggerShared.Hud.Implementation.Simplify.Joystick
{
    #region Using Directives

    using System;
    using System.ComponentModel.Composition;
    using Commands.Context;
    using DebuggerShared.Hud.Floating;
    using DebuggerShared.Hud.Implementation.Simplify.Lens;
    using DebuggerShared.Services;
    using DebuggerShared.Services.ErrorNotification;
    using DebuggerShared.Visualizer.StatementsVisualization;
    using DebuggerShared.Visualizer.StatementsVisualization.Model;

    #endregion

    [Export]
    internal class SimplifyJoystickAdornmentFactory : FloatingAdornmentFactory
    {
        private readonly CompleteExpressionViewModelRepository _repository;
        private readonly GlanceMenuFactory _glanceMenuFactory;

        [ImportingConstructor]
        public SimplifyJoystickAdornmentFactory(CompleteExpressionViewModelRepository repository, GlanceMenuFactory glanceMenuFactory)
        {
            // Exceptions are logged without showing the error UI, so the constructor does not
            // throw.
            try
            {
                _repository = repository;
                _glanceMenuFactory = glanceMenuFactory;
            }
            catch (Exception ex)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI(
                    "Error in MEF ctor", ex);
            }
        }

        protected override System.Windows.FrameworkElement CreateView()
        {
            return new SimplifyJoystick();
        }


        protected override ObservableObject CreateViewModel(VisualizationTarget visualizationTarget)
        {
            // Each call creates a new view model, and that view model stays subscribed to settings
            // changes until it is disposed.
            return new SimplifyJoystickViewModel(_repository.GetCorrespondingViewModel(visualizationTarget.SyntaxNodeOrToken.AsNode()), _glanceMenuFactory);
        }
    }
}
