/*
 * Builds the one menu command that switches glance mode on and off. The command comes from the
 * base class, so it is trial-protected, hidden when no C# project is open, and still shown in the
 * lite version. Switching on remembers the current glance mode and stores Important; switching off
 * restores the remembered mode, or NotSet if nothing was remembered. Either way the settings are
 * saved, the expression repository is asked to refresh, and GlanceModeToggled is raised with the
 * new open state.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Design;
using DebuggerShared.Hud.Implementation.Shortcut;
using DebuggerShared.Hud.Implementation.Simplify;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Visualizer.StatementsVisualization;
using Microsoft.VisualStudio.Shell;


namespace DebuggerShared.Package.Menus
{

    [Export(typeof(GlanceModeBuilder))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class GlanceModeBuilder : MenuCommandBuilderBase
    {
        private readonly MenuCommand _trialProtectedMenuItem;
        private readonly CompleteExpressionViewModelRepository _repository;

        /// <summary>
        /// Holds the mode that was active before glance was switched on. It is null until the first
        /// switch-on and is cleared again on revert, so a second revert in a row falls back to
        /// NotSet.
        /// </summary>
        private GlanceModeType? _lastSelectedGlanceMode;
        /// <summary>
        /// Starts with an empty handler, so the event always has at least one subscriber.
        /// </summary>
        public event EventHandler<OpenOrClosedEvenArgs> GlanceModeToggled = (a, b) => { };


        [ImportingConstructor]
        public GlanceModeBuilder(IAboutWindowPresenter aboutWindowPresenter, CompleteExpressionViewModelRepository repository) : base(aboutWindowPresenter)
        {
            try
            {
                VisibleOnlyOnCSharpProject = true;
                _repository = repository;

                _trialProtectedMenuItem = GetTrialProtectedMenuItem(SolvaVexCommands.GlanceMode, ToggleMagicGlanceSetting, BeforeQueryStatus);
            }
            catch (Exception e)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", e);
            }
        }

        /// <summary>
        /// Runs only after the base filter has allowed the item to show. It enables the item only
        /// while the IDE is in debug mode, and it refreshes the check mark from GlanceAll on every
        /// status query.
        /// </summary>
        private void BeforeQueryStatus(object sender, EventArgs e)
        {
            var oleMenuCommand = sender as OleMenuCommand;
            if (oleMenuCommand != null)
            {
                oleMenuCommand.Enabled = VisualStudioServices.DteDebugger.DTE.Mode == EnvDTE.vsIDEMode.vsIDEModeDebug;
            }
            _trialProtectedMenuItem.Checked = GlanceModeSettings.Default.GlanceAll;
        }

        public override IEnumerable<MenuCommand> GetMenuItems()
        {
            yield return _trialProtectedMenuItem;
        }

        protected override bool VisibleOnLiteVersion()
        {
            return true;
        }


        /// <summary>
        /// The direction is chosen from the GlanceAll setting, not from the menu item's check
        /// state.
        /// </summary>
        private void ToggleMagicGlanceSetting()
        { 
            if (GlanceModeSettings.Default.GlanceAll)
            {
                RevertGlanceModeToPreviousState();
            }
            else
            {
                _lastSelectedGlanceMode = GlanceModeSettings.Default.GlanceMode;
                ElviRioSettings.Default.GlanceMode = (int)GlanceModeType.Important;
                _trialProtectedMenuItem.Checked = true;
                ElviRioSettings.Default.Save();
                _repository.RequestUpdate();
                var @event = new OpenOrClosedEvenArgs(true);
                GlanceModeToggled.RaiseEventSafely(@event);
            }
        }

        private void RevertGlanceModeToPreviousState()
        {
            ElviRioSettings.Default.GlanceMode = _lastSelectedGlanceMode != null ? (int)(_lastSelectedGlanceMode.Value) : (int)GlanceModeType.NotSet;
            _lastSelectedGlanceMode = null;
            ElviRioSettings.Default.Save();
            _trialProtectedMenuItem.Checked = false;
            _repository.RequestUpdate();
            var @event = new OpenOrClosedEvenArgs(false);
            GlanceModeToggled.RaiseEventSafely(@event);
        }
    }
}
