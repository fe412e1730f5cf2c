/*
 * Drives the floating joystick adornments. It builds one target per qualifying visible expression
 * view model in the repository and, through SimplifyPartControllerBase, passes them to
 * SimplifyJoystickVisualization. It also watches the GlanceMode setting and asks the repository
 * for an update whenever that setting changes.
 */
namespace DebuggerShared.Hud.Implementation.Simplify.Joystick
{
    #region Using Directives

    using System;
    using System.Collections.Immutable;
    using System.ComponentModel;
    using System.ComponentModel.Composition;
    using System.Linq;
    using System.Reactive.Linq;
    using DebuggerShared.Services.ErrorNotification;
    using DebuggerShared.Visualizer;
    using DebuggerShared.Visualizer.StatementsVisualization;
    using DebuggerShared.Visualizer.StatementsVisualization.Model;
    using DebuggerShared.Visualizer.Suspendables;
    using SafeDebuggerShared.Visualizer.Controller;

    #endregion

    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class SimplifyJoystickController : SimplifyPartControllerBase
    {
        [ImportingConstructor]
        public SimplifyJoystickController(OpenTextViewCollection textViewCollection,
                                          DebugController debugController,
                                          DelayedDispatcherActionRunner delayedActionRunner,
                                          SimplifyJoystickVisualization visualization,
                                          CompleteExpressionViewModelRepository repository,
                                          VisualizationCoordinatorFactory visualizationCoordinatorFactory
                                         )
            : base(
                textViewCollection,
                debugController,
                delayedActionRunner,
                visualization,
                repository,
                visualizationCoordinatorFactory.GetVisualizationCoordinator())
        {
            try
            {
                // Changes to other settings are filtered out. Throttle passes a GlanceMode change
                // through only after 150 ms with no further change, so a burst of changes produces
                // a single update request. ObserveOnDispatcher then runs the handler on the
                // dispatcher thread.
                Observable.FromEventPattern<PropertyChangedEventHandler, PropertyChangedEventArgs>(
                        h => ElviRioSettings.Default.PropertyChanged += h,
                        h => ElviRioSettings.Default.PropertyChanged -= h)
                    .Where(p => p.EventArgs.PropertyName == nameof(ElviRioSettings.GlanceMode))
                    .Throttle(TimeSpan.FromMilliseconds(150))
                    .ObserveOnDispatcher()
                    .Subscribe(_ => OnGlanceModeSettingsChanged());
            }
            catch (Exception ex)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI(
                    "Error in MEF ctor", ex);
            }
        }

        private void OnGlanceModeSettingsChanged()
        {
            _repository.RequestUpdate();
        }

        protected override bool ShouldClearBeforeUpdate => false;

        protected override ImmutableHashSet<VisualizationTarget> GetNewTargets()
        {
            // A view model is skipped only when it shows predictive data and has no presented
            // values; a view model without predictive data always qualifies. Collecting into an
            // immutable hash set keeps each equal target once.
            return
                _repository.GetVisibleViewModels().Where(
                    vm => !vm.IsShowingPredictiveData || vm.ValuesPresented.Any()).Select(
                        vm => new VisualizationTarget(vm.ExpressionBeingVisualized)).ToImmutableHashSet();
        }
    }
}
