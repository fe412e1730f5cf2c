/*
 * Supplies the context-actions menu command, which opens the submenu of the margin item on the
 * caret's line in the active editor. The command is enabled only while the setting allows context
 * actions and ActiveMarginTracker holds an active margin controller.
 */
using DebuggerShared;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Windows;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Package;
using DebuggerShared.Package.Menus;
using DebuggerShared.QuickActions;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Visualizer.ContextActions;
using SolvaVexCommands = DebuggerShared.Package.Menus.SolvaVexCommands;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.TextManager.Interop;
using SolvaVex.Infrastructure.Common.Services;

namespace Visualizer2010.Margin
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class QuickActionsMenuBuilder : MenuCommandBuilderBase
    {
        /// <summary>
        /// The settings object is captured once, but IsContextActionsEnabled is read again on every
        /// status query.
        /// </summary>
        private readonly ElviRioSettings _settings;
        private readonly IMarginItemFinder _marginItemFinder;
        private readonly ActiveMarginTracker _activeMarginTracker;

        [ImportingConstructor]
        public QuickActionsMenuBuilder(
            IMarginItemFinder marginItemFinder,
            ActiveMarginTracker activeMarginTracker,
            IAboutWindowPresenter aboutWindowPresenter) : base(aboutWindowPresenter)
        {
            try
            {
                _settings = ElviRioSettings.Default;
                _marginItemFinder = marginItemFinder;
                _activeMarginTracker = activeMarginTracker;
            }
            catch (Exception ex)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", ex);
            }
        }


        public override IEnumerable<System.ComponentModel.Design.MenuCommand> GetMenuItems()
        {
            // Yields the only command this builder provides, passing the action to run and the
            // handler that sets its enabled state.
            yield return
                GetTrialProtectedMenuItem(
                    SolvaVexCommands.ContextActions,
                    ShowCaretContextActions,
                    ShouldShowContextActions);
           
        }

        private void ShowCaretContextActions()
        {
            var view = VisualStudioServices.VsTextManager.GetActiveView();
            // The start of the current selection gives the line whose margin item is opened.
            var activeLine = view.GetSelection().GetBeginLocation().Line;
            var model = _marginItemFinder.GetMarginItemViewModel(view, activeLine);

            // Without an item on that line, or without a controller for the view, the command does
            // nothing.
            if (model == null) return;
            
            // Sets the view model's IsSubmenuOpen flag so the item's submenu is shown.
            model.IsSubmenuOpen = true;
        }

        private void ShouldShowContextActions(object sender, EventArgs e)
        {
            if (sender is OleMenuCommand cmd)
                cmd.Enabled = _settings.IsContextActionsEnabled && _activeMarginTracker.IsMarginItemVisible;
        }
    }
}
