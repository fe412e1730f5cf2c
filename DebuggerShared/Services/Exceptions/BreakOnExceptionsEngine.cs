/*
 * Flips breaking on thrown exceptions between "break on all" and "break on none", and keeps the
 * known state in step with the editor's exceptions command. The constructor takes the shared break
 * manager and subscribes to that command's after-execution event. Each time the command finishes,
 * the manager re-reads its current state, so the next toggle starts from whatever the user just
 * chose. Dispose only removes that handler.
 */
namespace DebuggerShared.Services.Exceptions
{
    using System;
    using System.ComponentModel.Composition;

    using DebuggerShared.Services.ErrorNotification;
    using DebuggerShared.Services.EventArgs;

    using SolvaVex.Infrastructure.Common;

    using Microsoft.VisualStudio.Debugger.Interop;

    using CommandEventsSubscription = DebuggerShared.Services.Events.CommandEventsSubscription;

    /// <summary>
    /// A class responsible for turning exceptions on/off
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    public class BreakOnExceptionsEngine : IDisposable
    {
        [ImportingConstructor]
        public BreakOnExceptionsEngine(ExceptionBreakManager breakManager)
        {
            // Failures are logged without showing the error UI, so the composition container still
            // receives an instance.
            try
            {
                _breakManager = breakManager;

                _eventsSubscription = new CommandEventsSubscription(Consts.CmdExceptions);
                // This is the only place the refresh is wired up; the handler stays attached until
                // Dispose.
                _eventsSubscription.AfterCommandExecuted += OnAfterCommandExecuted;
            }
            catch (Exception ex)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", ex);
            }
        }

        private readonly ExceptionBreakManager _breakManager;

        private readonly CommandEventsSubscription _eventsSubscription;

        /// <summary>
        /// Called after the specific command is executed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnAfterCommandExecuted(object sender, AfterCommandExecutionEventArg e)
        {
            // The user may have changed settings in the exceptions dialog, so the cached state is
            // re-read before any later toggle compares against it.
            _breakManager.RefreshCurrentState();
        }

        public ExceptionBreakManager BreakManager => _breakManager;

        /// <summary>
        /// Toggles exception debugging
        /// </summary>
        public void ToggleExceptions()
        {
            try
            {
                // The other states are not valid for toggling
                ExceptionBreakState newState = _breakManager.CurrentState != ExceptionBreakState.BreakOnAll
                                                   ? ExceptionBreakState.BreakOnAll
                                                   : ExceptionBreakState.BreakOnNone;
                // Example: from a mixed state, one toggle gives BreakOnAll and a second gives
                // BreakOnNone. Anything thrown while applying the state is logged below and does
                // not reach the caller.
                _breakManager.CurrentState = newState;
            }
            catch (Exception ex)
            {
                ErrorNotificationLogger.LogException(ex);
            }
        }

        /// <summary>
        /// Dispose this instance
        /// </summary>
        public void Dispose()
        {
            _eventsSubscription.AfterCommandExecuted -= OnAfterCommandExecuted;
        }
    }
}
