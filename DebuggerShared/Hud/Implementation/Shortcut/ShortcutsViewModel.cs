/*
 * View model for the shortcuts window. On each ShortcutsWindowUpdated event it rebuilds the list
 * for the handler's current Reason: it clears the list, recreates every entry, marks the matching
 * ones visible and removes the rest. ShowAgain is the negation of the saved
 * ShowShortcutsWindowAgain setting and is saved whenever it changes. CloseCommand clears the
 * controller's HUD, which hides the window.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Windows.Input;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Helpers;
using DebuggerShared.Package;
using DebuggerShared.Package.Menus;
using DebuggerShared.Services;

namespace DebuggerShared.Hud.Implementation.Shortcut
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class ShortcutsViewModel : ObservableObject
    {
        private readonly ShortcutsHandler _handler;
        private readonly ShortcutsHudController _hudController;
        public ICommand CloseCommand { get; set; }

        private bool _showAgain;

        /// <summary>
        /// UpdateShortcutsVisibility changes this same collection rather than replacing it, so
        /// bindings receive its Clear, Add and Remove notifications.
        /// </summary>
        private ObservableCollection<Shortcut> _shortcutsList = new ObservableCollection<Shortcut>();

        [ImportingConstructor]
        public ShortcutsViewModel(ShortcutsHandler handler, ShortcutsHudController hudController)
        {
            try
            {
                _handler = handler;
                _hudController = hudController;
                try
                {
                    CloseCommand = new RelayCommand(o => { _hudController.ClearAll(); });

                    // Reason is read when the event fires, not stored at subscription time, so
                    // each rebuild uses the latest context.
                    hudController.ShortcutsWindowUpdated += (sender, args) => UpdatePresentedShortcuts(_handler.Reason);
                }
                catch (Exception e)
                {
                    Services.ErrorNotification.ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI(e.Message, e);
                }
            }
            catch (Exception exp)
            {
                Services.ErrorNotification.ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI(
                    "Error in MEF ctor", exp);
            }
        }

        public ObservableCollection<Shortcut> ShortcutsList
        {
            get { return _shortcutsList; }
            set
            {
                if (_shortcutsList == value) return;
                _shortcutsList = value;
                RaisePropertyChanged("ShortcutsList");
            }
        }

        /// <summary>
        /// Inverted: true means the setting is false, so the handler no longer opens the window on
        /// Simplify or Glance events. The explicit command still opens it.
        /// </summary>
        public bool ShowAgain
        {
            get { return !ElviRioSettings.Default.ShowShortcutsWindowAgain; }
            set
            {
                // Neither saves nor notifies when the setting already matches.
                if (ElviRioSettings.Default.ShowShortcutsWindowAgain == !value) return;
                ElviRioSettings.Default.ShowShortcutsWindowAgain = !value;
                ElviRioSettings.Default.Save();
                RaisePropertyChanged("ShowAgain");
            }
        }

        public void UpdatePresentedShortcuts(OpeningReason openingReason)
        {
            UpdateShortcutsVisibility(openingReason);
        }

        /// <summary>
        /// Fills the list with every known shortcut. Three of the key texts are looked up from
        /// command bindings on each rebuild, so they match the bindings in effect at that moment.
        /// </summary>
        private void InitAllShortcuts()
        {
            _shortcutsList.Add(new Shortcut(OpeningReason.Simplify, "Close Simplify", "Esc"));
            _shortcutsList.Add(new Shortcut(OpeningReason.Simplify, "Simplify previous statement", "Alt + ▲"));
            _shortcutsList.Add(new Shortcut(OpeningReason.Simplify, "Simplify next statement", "Alt + ▼"));
            _shortcutsList.Add(new Shortcut(OpeningReason.Glance | OpeningReason.Simplify,
                                            "Activate Simplify on statement under cursor",
                                            "Ctrl + Shift + Mouse Hover"));
            _shortcutsList.Add(new Shortcut(OpeningReason.Glance | OpeningReason.Simplify | OpeningReason.SolvaVexGeneral,
                                            "Activate Simplify on specific statement",
                                            "Alt+1, Alt+2..."));

            var simplifyCurrentLine = DebuggerShared.Package.SolvaVexCommands.GetPrettyBindings(DebuggerShared.Package.Menus.SolvaVexCommands.SimplifyCurrentLine.ID, false);
            _shortcutsList.Add(new Shortcut(OpeningReason.Glance,
                                            "Activate Simplify on current line",
                                            simplifyCurrentLine));

            var toggleGlance = DebuggerShared.Package.SolvaVexCommands.GetPrettyBindings(DebuggerShared.Package.Menus.SolvaVexCommands.GlanceMode.ID, false);

            _shortcutsList.Add(new Shortcut(OpeningReason.SolvaVexGeneral | OpeningReason.Glance,
                                            "Toggle Glance Mode",
                                            toggleGlance));

            var quickAttach = DebuggerShared.Package.SolvaVexCommands.GetPrettyBindings(DebuggerShared.Package.Menus.SolvaVexCommands.QuickAttach.ID, false);
            _shortcutsList.Add(new Shortcut(OpeningReason.SolvaVexGeneral,
                                            "Quick Attach",
                                            quickAttach));
        }

        private void UpdateShortcutsVisibility(OpeningReason reason)
        {
            _shortcutsList.Clear();
            InitAllShortcuts();
            // An entry is kept when its flags contain every flag of reason. For example, with
            // reason Glance an entry flagged Glance | Simplify gives Glance and is kept, while a
            // Simplify-only entry gives none and is dropped.
            _shortcutsList.ForEach(s => s.Visible = ((s.ReasonToOpen & reason) == reason));
            // After this, every remaining entry has Visible true.
            _shortcutsList.RemoveWhere(s => !s.Visible);
        }
    }
}
