/*
 * Builds the quick-attach menu items: one that presents attach options, plus one for each
 * QuickAttachCommandsEnum value. All of them are trial-protected and live in the visualizer
 * command set. Choosing a numbered item records a telemetry action and asks the engine to attach
 * by that item's command id; exceptions are logged.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Design;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Services.ToolWindows;
using DebuggerShared.Visualizer.Factory;
using DebuggerShared.Visualizer.QuickAttach;

namespace DebuggerShared.Package.Menus.MenuCommands
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class QuickAttach : MenuCommandBuilderBase
    {
        private readonly QuickProcessAttachEngine _quickProcessAttachEngine;

        [ImportingConstructor]
        public QuickAttach(QuickProcessAttachEngine quickProcessAttachEngine,
            IAboutWindowPresenter aboutWindowPresenter) : base(aboutWindowPresenter)
        {
            try
            {
                _quickProcessAttachEngine = quickProcessAttachEngine;
            }
            catch (System.Exception exception)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI($"Error in MEF ctor", exception);
            }
        }

        public override IEnumerable<MenuCommand> GetMenuItems()
        {
            yield return GetTrialProtectedMenuItem(SolvaVexCommands.QuickAttach, _quickProcessAttachEngine.PresentAttachOptions);
            // Enum values come back boxed, so they are cast to int to build the command id.
            foreach (object menuCommand in System.Enum.GetValues(typeof(QuickAttachCommandsEnum)))
            {
                var menuItemCommandId = new CommandID(GuidList.guidVisualizerCmdSet, (int)menuCommand);
                // The lambda captures this iteration's menuItemCommandId, so each item attaches
                // using its own id.
                yield return GetTrialProtectedMenuItem(menuItemCommandId, () => QuickAttachToProcess((uint)menuItemCommandId.ID));
            }
        }

        private void QuickAttachToProcess(uint commandMenuId)
        {
            try
            {
                // Telemetry is recorded before the attach attempt, so it is counted even when the
                // attach throws.
                SafeDebuggerShared.Services.Telemetries.CompositeTelemetryService.Instance.TrackAction
                    (SafeDebuggerShared.Services.Telemetries.TelemetryAction.FeatureQuickAttach, SolvaVexContext.Menu);
                _quickProcessAttachEngine.AttachToProcessByCommandMenuId(commandMenuId);
            }
            catch (System.Exception exception)
            {
                // Logging instead of rethrowing keeps a failed attach from escaping the menu
                // handler.
                ErrorNotificationLogger.LogException(exception);
            }
        }

        protected override bool VisibleOnLiteVersion()
        {
            return true;
        }
    }
}
