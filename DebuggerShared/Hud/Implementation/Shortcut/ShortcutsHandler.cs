/*
 * Decides when the shortcuts window opens or closes, and records why in Reason. The constructor
 * subscribes to changes of the active Simplify visualization, to Glance mode toggles and to the
 * explicit show-shortcuts command. Automatic opening depends on the ShowShortcutsWindowAgain
 * setting, while the explicit command always opens the window. Construction errors are logged
 * instead of thrown.
 */
using System;
using DebuggerShared.Hud.Implementation.Simplify;
using System.ComponentModel.Composition;

namespace DebuggerShared.Hud.Implementation.Shortcut
{
    /// <summary>
    /// Event data holding a settable open or closed flag.
    /// </summary>
    public class OpenOrClosedEvenArgs : EventArgs
    {
        public bool IsOpen { get; set; }

        public OpenOrClosedEvenArgs(bool isOpen)
        {
            IsOpen = isOpen;
        }
    }

    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class ShortcutsHandler
    {
        private readonly Package.Menus.GlanceModeBuilder _glanceModeBuilderToggler;

        /// <summary>
        /// Starts with an empty handler, so the event is not null before anyone subscribes.
        /// </summary>
        public event EventHandler OpenShortcutWindow = delegate { };

        public event EventHandler CloseShortcutWindow = delegate { };

        public OpeningReason Reason { get; set; }

        [ImportingConstructor]
        internal ShortcutsHandler(CompleteExpressionViewModelRepository repository, Package.Menus.GlanceModeBuilder glanceModeBuilderToggler, Package.Menus.ShowShortcutsWindow showShortcutsWindow)
        {
            try
            {
                _glanceModeBuilderToggler = glanceModeBuilderToggler;
                // The default reason until Simplify or Glance takes over.
                Reason = OpeningReason.SolvaVexGeneral;
                // The inner catch logs the exception's own message; the outer one logs a fixed
                // text.
                try
                {
                    repository.OnActiveVisualizationViewModelChanged += (sender, args) =>
                    {
                        // The Linq display type is ignored entirely: Reason stays as it was and no
                        // open or close is raised.
                        if (repository.CurrentDisplayType == StatementDisplayType.Linq) return;

                        // Reason is set before the open event is raised, so listeners reading
                        // Reason see Simplify. Closing resets Reason to SolvaVexGeneral.
                        Reason = OpeningReason.Simplify;

                        if (args.IsOpen)
                        {
                            if (ElviRioSettings.Default.ShowShortcutsWindowAgain)
                                OpenShortcutWindow.Raise(this);
                        }
                        else
                        {
                            Reason = OpeningReason.SolvaVexGeneral;
                            CloseShortcutWindow.Raise(this);
                        }
                    };

                    _glanceModeBuilderToggler.GlanceModeToggled += (sender, args) =>
                   {
                       Reason = OpeningReason.Glance;

                       if (args.IsOpen)
                       {
                           if (ElviRioSettings.Default.ShowShortcutsWindowAgain)
                               OpenShortcutWindow.Raise(this);
                       }
                       else
                       {
                           Reason = OpeningReason.SolvaVexGeneral;
                           CloseShortcutWindow.Raise(this);
                       }
                   };

                    showShortcutsWindow.OpenShortcutWindow += (sender, args) =>
                    {
                        // Opens the window regardless of the setting and leaves Reason as it was,
                        // so the list shows the most recent context.
                        OpenShortcutWindow.Raise(this);
                    };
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
    }
}
