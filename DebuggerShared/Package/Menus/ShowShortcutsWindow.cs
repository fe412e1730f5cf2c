/*
 * Adds one trial-protected menu command that raises OpenShortcutWindow when invoked; the command
 * opens nothing itself and leaves that to subscribers. The item is hidden when no C# project is
 * open, stays visible in the lite version, and is enabled only while the IDE is in debug mode.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Design;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;
using Microsoft.VisualStudio.Shell;

namespace DebuggerShared.Package.Menus
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(ShowShortcutsWindow))]
    internal class ShowShortcutsWindow : MenuCommandBuilderBase
    {
        private MenuCommand _trialProtectedMenuItem;

        [ImportingConstructor]
        public ShowShortcutsWindow(IAboutWindowPresenter aboutWindowPresenter) : base(aboutWindowPresenter)
        {
            try
            {
                VisibleOnlyOnCSharpProject = true;
                _trialProtectedMenuItem = GetTrialProtectedMenuItem(SolvaVexCommands.ShowShortcutsWindow, ShowShortcutWindow, BeforeQueryStatus);
            }
            catch (Exception e)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", e);
            }
        }

        private void BeforeQueryStatus(object sender, EventArgs e)
        {
            var oleMenuCommand = sender as OleMenuCommand;
            if (oleMenuCommand != null)
            {
                oleMenuCommand.Enabled = VisualStudioServices.DteDebugger.DTE.Mode == EnvDTE.vsIDEMode.vsIDEModeDebug;
            }
        }

        /// <summary>
        /// Starts with an empty handler, so raising it with no outside subscriber does nothing.
        /// </summary>
        public event EventHandler OpenShortcutWindow = (a, b) => { };

        public override IEnumerable<MenuCommand> GetMenuItems()
        {
            yield return _trialProtectedMenuItem;
        }

        /// <summary>
        /// Reached only through the base class's trial check, so an expired license shows the trial
        /// window instead of raising the event.
        /// </summary>
        private void ShowShortcutWindow()
        {
            OpenShortcutWindow.Raise(this);
        }

        protected override bool VisibleOnLiteVersion()
        {
            return true;
        }
    }
}
