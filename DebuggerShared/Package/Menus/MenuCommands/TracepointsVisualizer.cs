/*
 * Adds one trial-protected menu command, shown only for C# projects, that records telemetry and
 * opens the tracepoints viewer through TracepointsVisualizerEngine.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Design;
using DebuggerShared.Visualizer.Tracepoints;
using SafeDebuggerShared.Services.Telemetries;
using DebuggerShared.Visualizer.Factory;

namespace DebuggerShared.Package.Menus.MenuCommands
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class TracepointsVisualizer : MenuCommandBuilderBase
    {
        private readonly TracepointsVisualizerEngine _tracepointsVisualizerEngine;
        
        [ImportingConstructor]
        public TracepointsVisualizer(
            TracepointsVisualizerEngine tracepointsVisualizerEngine,
            IAboutWindowPresenter aboutWindowPresenter) : base(aboutWindowPresenter)
        {
            try
            {
                // Any exception in this block is logged instead of rethrown, so the MEF part is
                // still created.
                VisibleOnlyOnCSharpProject = true;
                _tracepointsVisualizerEngine = tracepointsVisualizerEngine;
            }
            catch (Exception ex)
            {
                DebuggerShared.Services.ErrorNotification.ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", ex);
            }
        }

        public override IEnumerable<MenuCommand> GetMenuItems()
        {
            // A new command object is built each time the iterator is enumerated, and the
            // telemetry event is recorded before the viewer opens.
            yield return GetTrialProtectedMenuItem(SolvaVexCommands.TracepointsViewer, () =>
            {
                CompositeTelemetryService.Instance.TrackAction(TelemetryAction.FeatureTracepointsViewer, SolvaVexContext.UnknownContext);
                _tracepointsVisualizerEngine.Show();
            });
        }
    }
}
