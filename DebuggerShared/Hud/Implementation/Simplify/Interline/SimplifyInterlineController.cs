/*
 * Keeps the inter-line annotations in step with the simplify view models. Targets are every
 * displayed value of each visible, enabled, initialised view model that is shown or in glance
 * mode. An update runs when the target set changes, when the active view model requests a forced
 * refresh, or when a starred-item change or a throttled MaxExpressionWidth change arrives. The
 * width subscription is made at most once, and only after the preview tab has been opened.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Reactive.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Extensions;
using DebuggerShared.Helpers;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;
using SafeDebuggerShared.Visualizer.Controller;
using DebuggerShared.Visualizer.Dialogs.Options;
using DebuggerShared.Visualizer.StatementsVisualization.Model;
using DebuggerShared.Visualizer.Suspendables;
using Microsoft.VisualStudio.Text;

namespace DebuggerShared.Hud.Implementation.Simplify.Interline
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    class SimplifyInterlineController : SimplifyPartControllerBase
    {
        [ImportingConstructor]
        public SimplifyInterlineController(
            OpenTextViewCollection textViewCollection,
            DebugController debugController,
            DelayedDispatcherActionRunner delayedActionRunner,
            SimplifyInterlineVisualization visualization,
            CompleteExpressionViewModelRepository repository,
            [ImportMany]
            IEnumerable<IStarsChangedObserver> starsChangedObservers,
            VisualizationCoordinatorFactory visualizationCoordinatorFactory)
            : base(textViewCollection, debugController, delayedActionRunner, visualization, repository, visualizationCoordinatorFactory.GetVisualizationCoordinator())
        {
            // Each observer's StarsChanged forces an update even when the target set is unchanged;
            // a failure here is logged without UI.
            try
            {
                foreach (var observer in starsChangedObservers)
                {
                    observer.StarsChanged +=
                        (s, args) => InitiateHudUpdate(true);
                } 

            }
            catch (Exception ex)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", ex);
            }
        }

        /// <summary>
        /// Set once the width subscription exists, so repeated update calls never subscribe twice.
        /// </summary>
        private bool registeredToWidthChanged;

        private void RegisterToExpandWidthChanged()
        {
            if (registeredToWidthChanged)
                return;
            // Until the preview tab has opened, this returns without setting the flag, so a later
            // call can still subscribe.
            if (!HudOptionPreviewViewModel.PreviewTabIsOpened)
                return;

            // Wraps the settings' PropertyChanged event in an observable; handlers are added on
            // subscribe and removed on dispose.
            Observable.FromEventPattern<PropertyChangedEventHandler, PropertyChangedEventArgs>(h =>
                {
                    ElviRioSettings.Default.PropertyChanged += h;
                },
                h =>
                {
                    ElviRioSettings.Default.PropertyChanged -= h;
                })
                .Where(e => e.EventArgs.PropertyName == nameof(ElviRioSettings.MaxExpressionWidth))
                .Throttle(TimeSpan.FromMilliseconds(120))
                .ObserveOnDispatcher()
                .Subscribe(pattern => ElviRioSettings_PropertyChanged(this, pattern.EventArgs));
            registeredToWidthChanged = true;
        }

        /// <summary>
        /// A width change alters every annotation's layout, so all are cleared first, then rebuilt
        /// only when the controller is enabled.
        /// </summary>
        private void ElviRioSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            ClearAll();
            if (IsEnabled)
                InitiateHudUpdate(shouldUpdate: true);
        }

        /// <summary>
        /// Old adornments stay while the new set is applied.
        /// </summary>
        protected override bool ShouldClearBeforeUpdate => false;

        protected override System.Collections.Immutable.ImmutableHashSet<VisualizationTarget> GetNewTargets()
        {
            return GetUpdatedTargets().ToImmutableHashSet();
        }
        /// <summary>
        /// The base entry point: it tries the one-time subscription, then updates only when the
        /// target set has changed.
        /// </summary>
        protected override void InitiateHudUpdate()
        {
            RegisterToExpandWidthChanged();
            if (IsEnabled)
                InitiateHudUpdate(shouldUpdate: false);
        }
        /// <summary>
        /// The active view model's ForceInterlineUpdate flag is used once: it is reset, everything
        /// is cleared and an update is forced. Otherwise an update runs when the caller asked or
        /// when the new set differs from Targets, for example when one value is added.
        /// </summary>
        private void InitiateHudUpdate(bool shouldUpdate)
        {
            var newTargets = GetUpdatedTargets().ToImmutableHashSet();
            var activeViewModel = _repository.ActiveVisualizationViewModel;
            if (activeViewModel?.ForceInterlineUpdate == true)
            {
                activeViewModel.ForceInterlineUpdate = false;
                shouldUpdate = true;
                ClearAll();
            }
            else if (!Targets.SetEquals(newTargets))
                shouldUpdate = true;

            if (shouldUpdate)
                UpdateCurrentTargets(newTargets);
        }

        /// <summary>
        /// Each displayed value becomes a target carrying its expression and that expression's
        /// span.
        /// </summary>
        private IEnumerable<VisualizationTarget> GetUpdatedTargets()
        {
            return _repository.GetVisibleViewModels()
                .Where(vm => vm.IsEnabled && vm.IsExpressionDataInitialized && (vm.IsShown || vm.IsInGlanceMode))
                .SelectMany(vm => vm.ValuesToDisplay)
                .Select(ev => new VisualizationTarget(ev.Expression, ev.Expression.GetSpanForExpression()));
        }

        /// <summary>
        /// A full rebuild: clears every adornment, then restarts the controller.
        /// </summary>
        public void Reevaluate()
        {
            ClearAll();
            Initiate();
        }
    }
}
