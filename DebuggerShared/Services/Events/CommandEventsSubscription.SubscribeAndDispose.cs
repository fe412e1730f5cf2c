/*
 * Hooks its two handlers to the before- and after-execute events of one DTE command, found by the
 * command's Guid and ID, and unhooks them in Dispose. _commandEvents holds the event source
 * between the two calls.
 */
using EnvDTE;

namespace DebuggerShared.Services.Events
{
    public partial class CommandEventsSubscription
    {
        private void SubscribeToCommand(Command command)
        {
            _commandEvents = VisualStudioServices.Dte.Events.get_CommandEvents(command.Guid, command.ID);
            _commandEvents.BeforeExecute += commandEvents_BeforeExecute;
            _commandEvents.AfterExecute += commandEvents_AfterExecute;
        }

        /// <summary>
        /// Stops listening to the command; the events are no longer raised.
        /// </summary>
        public void Dispose()
        {
            // After a first Dispose the field is null, so a second call does nothing.
            if (_commandEvents == null)
            {
                return;
            }
            _commandEvents.BeforeExecute -= commandEvents_BeforeExecute;
            _commandEvents.AfterExecute -= commandEvents_AfterExecute;
            _commandEvents = null;
        }
    }
}
