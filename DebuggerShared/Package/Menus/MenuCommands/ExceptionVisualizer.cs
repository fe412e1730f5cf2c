/*
 * Adds one trial-protected menu command that records a telemetry event and opens the exceptions
 * visualizer through the injected ExceptionsVisualizerEngine.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Design;

using DebuggerShared.Visualizer.Exceptions;
using DebuggerShared.Services.ErrorNotification;
using SafeDebuggerShared.Services.Telemetries;
using DebuggerShared.Visualizer.Factory;

namespace DebuggerShared.Package.Menus.MenuCommands
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class ExceptionVisualizer : MenuCommandBuilderBase
    {
        private readonly ExceptionsVisualizerEngine _exceptionsVisualizerEngine;

        [ImportingConstructor]
        public ExceptionVisualizer(
            ExceptionsVisualizerEngine exceptionsVisualizerEngine,
            IAboutWindowPresenter aboutWindowPresenter) : base(aboutWindowPresenter)
        {
            // An exception here is logged rather than rethrown, so the MEF part is still created.
            try
            {
                _exceptionsVisualizerEngine = exceptionsVisualizerEngine;
            }
            catch (System.Exception ex)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", ex);
            }
        }

        public override IEnumerable<MenuCommand> GetMenuItems()
        {
            // Because this is an iterator, a new command object is created each time GetMenuItems
            // is enumerated. The telemetry event is recorded before the visualizer is shown.
            yield return GetTrialProtectedMenuItem(SolvaVexCommands.ExceptionsViewer, () =>
            {
                CompositeTelemetryService.Instance.TrackAction(TelemetryAction.FeatureExceptionTrail, SolvaVexContext.UnknownContext);
                _exceptionsVisualizerEngine.Show();
            });
        }
    }
}
