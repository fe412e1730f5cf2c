/*
 * Builds the inline exception adornment for the HUD. The view is a fresh FluentExceptionView, and
 * its view model wraps the first fluent part whose SelectedIndexThrowException flag is set in the
 * shared part state.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using DebuggerShared.Hud.Implementation.Identifier;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;

namespace DebuggerShared.Hud.Implementation.FluentAnalysis
{
    [Export]
    internal class FluentExceptionAdornmentFactory : InterlineAnnotationAdornmentFactory
    {
        private readonly IFluentPartState _fluentPartState;

        [ImportingConstructor]
        public FluentExceptionAdornmentFactory(IFluentPartState fluentPartState)
        {
            try
            {
                _fluentPartState = fluentPartState;
            }
            catch (Exception e)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", e);
            }
        }

        protected override FrameworkElement CreateView() => new FluentExceptionView();

        /// <summary>
        /// At least one part must be flagged, because First throws when none is;
        /// FluentExceptionHudController.Annotate returns early in that case, so no target is
        /// created.
        /// </summary>
        protected override ObservableObject CreateViewModel(VisualizationTarget visualizationTarget) =>
            new FluentExceptionViewModel(_fluentPartState.Parts.First(p => p.SelectedIndexThrowException));
    }
}
