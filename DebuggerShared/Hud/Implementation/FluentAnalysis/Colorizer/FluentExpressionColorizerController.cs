/*
 * Keeps color annotations on the invocation parts selected in the shared fluent-part state, using
 * the target bookkeeping of HudVisualizationControllerBase. On its first call, Annotate fetches
 * the results-viewer dispatcher and subscribes to its hide event, so each later hide runs Annotate
 * again; every call then clears all annotations and calls Initiate. InitiateHudUpdate turns the
 * selected parts into a set of visualization targets, but only while the state is active. A theme
 * change repeats the clear-then-initiate cycle so the colors are rebuilt.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using DebuggerShared.Commands.FluentAnalysis;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Themes;
using SafeDebuggerShared.Visualizer.Controller;
using DebuggerShared.Visualizer.Suspendables;
using SolvaVex.Infrastructure.Common.Events;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;

namespace DebuggerShared.Hud.Implementation.FluentAnalysis.Colorizer
{
    /// <summary>
    /// Exported both as its own type and as IFluentColorizer with a shared creation policy, so both
    /// kinds of import get the same instance and the same set of targets.
    /// </summary>
    [Export]
    [Export(typeof(IFluentColorizer))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class FluentExpressionColorizerController : HudVisualizationControllerBase, IFluentColorizer
    {
        private readonly IFluentPartState _fluentPartState;
        /// <summary>
        /// Stays null until the first Annotate call, which fetches it from the component model
        /// instead of the constructor.
        /// </summary>
        private IFluentPartResultsViewerDispatcher _fluentPartResultsViewerDispatcher;

        [ImportingConstructor]
        public FluentExpressionColorizerController(OpenTextViewCollection textViewCollection, DebugController debugController, DelayedDispatcherActionRunner delayedActionRunner, 
            FluentExpressionColorizerVisualization selectedexpressionColorVisualization, IFluentPartState fluentPartState,
            IThemingManager themingManager, VisualizationCoordinatorFactory visualizationCoordinatorFactory) :
            base(textViewCollection, debugController, delayedActionRunner, selectedexpressionColorVisualization, visualizationCoordinatorFactory.GetVisualizationCoordinator())
        {
            // A failure here is logged without any UI and then swallowed, so the part still
            // composes, possibly without the theme subscription.
            try
            {
                _fluentPartState = fluentPartState;
                themingManager.ThemeChanged += OnThemeChanged;
            }
            catch (Exception e)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", e);
            }
        }

        public void Annotate()
        {
            if (_fluentPartResultsViewerDispatcher == null)
            {
                _fluentPartResultsViewerDispatcher = VisualStudioServices.ComponentModel.GetService<IFluentPartResultsViewerDispatcher>();
                // Because this is inside the null check, the hide handler is attached once,
                // however often Annotate runs.
                var weakHandler = this.CreateWeakHandler(FluentPartResultsViewerDispatcher_OnHide, h => _fluentPartResultsViewerDispatcher.OnHide -= h);
                _fluentPartResultsViewerDispatcher.OnHide += weakHandler;
            }
            // Clearing before Initiate removes the annotations of an earlier selection so they do
            // not linger.
            ClearAll();
            Initiate();
        }

        private void FluentPartResultsViewerDispatcher_OnHide(object sender, EventArgs e)
        {
            // Hiding the results viewer re-annotates from the current selection.
            Annotate();
        }

        public void ClearAnnotation()
        {
            ClearAll();
        }

        protected override void InitiateHudUpdate()
        {
            // While the state is inactive, the current targets are left as they are rather than
            // emptied.
            if (!_fluentPartState.Active)
            {
                return;
            }

            var updatedTargets = GetUpdatedTargets();

            UpdateCurrentTargets(updatedTargets);
        }

        /// <summary>
        /// Example: three selected parts give three targets, but parts whose targets are equal
        /// collapse into one entry of the hash set.
        /// </summary>
        private System.Collections.Immutable.ImmutableHashSet<VisualizationTarget> GetUpdatedTargets()
        {

            return System.Collections.Immutable.ImmutableHashSet.ToImmutableHashSet(
                _fluentPartState.SelectedInvocationParts.Select(vm => vm.InvocationNameAndParametersVisualizationTarget)
            );
        }

        /// <summary>
        /// Colors depend on the theme, so all targets are cleared and drawn again.
        /// </summary>
        private void OnThemeChanged(object? sender, ThemeChangedEventArgs e)
        {
            ClearAll();
            Initiate();
        }
    }
}
