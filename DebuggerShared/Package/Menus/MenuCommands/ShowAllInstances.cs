/*
 * Adds a menu command, shown only for C# projects, that records telemetry and opens the
 * all-instances view through ShowAllInstancesService. Its enabled state is decided by the override
 * below, which checks the debug controller's parse data instead of applying the base rule.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Design;

using SafeDebuggerShared.Services.Telemetries;
using SafeDebuggerShared.Visualizer.Controller;

using DebuggerShared.Visualizer.DumpHeapVisualizer;
using DebuggerShared.Visualizer.Factory;

using SolvaVex.Infrastructure.Common;
using SolvaVex.Infrastructure.Common.Extensions;

using Microsoft.VisualStudio.Shell;

namespace DebuggerShared.Package.Menus.MenuCommands
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class ShowAllInstances : MenuCommandBuilderBase
    {
        private readonly DebugController _debugController;
        private readonly ShowAllInstancesService _showAllInstancesService;

        [ImportingConstructor]
        public ShowAllInstances(
            DebugController debugController,
            ShowAllInstancesService showAllInstancesService,
            IAboutWindowPresenter aboutWindowPresenter,
            IRoslynServices roslynServices) :
                base(aboutWindowPresenter)
        {
            try
            {
                // Marks the command as C#-only before the dependencies are stored. Any exception
                // is logged, and the part is still created.
                VisibleOnlyOnCSharpProject = true;
                _debugController = debugController;
                _showAllInstancesService = showAllInstancesService;
            }
            catch (Exception ex)
            {
                DebuggerShared.Services.ErrorNotification.ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", ex);
            }
        }

        public override IEnumerable<MenuCommand> GetMenuItems()
        {
            yield return GetEnabledOnlyInDebugMenuItem(SolvaVexCommands.ShowAllInstances, () =>
            {
                CompositeTelemetryService.Instance.TrackAction(TelemetryAction.FeatureShowAllInstances, SolvaVexContext.UnknownContext);
                // Passes an empty string and null rather than a particular type.
                _showAllInstancesService.Show(string.Empty, null);
            });
        }

        /// <summary>
        /// The command stays visible but is enabled only when GetUpdatedParseData returns a
        /// non-null result. This is checked each time this handler runs.
        /// </summary>
        protected override void OnEnabledOnlyInDebugModeQueryStatus(object sender, EventArgs e)
        {
            var menuCommand = sender as OleMenuCommand;
            if (menuCommand != null)
            {
                menuCommand.Enabled = _debugController.GetUpdatedParseData() != null;
                menuCommand.Visible = true;
            }
        }
    }
}
