/*
 * Resolves a Visual Studio command from an identifier, from a GUID and index, or as given, and
 * subscribes to it. It then republishes the command's before-execution and after-execution
 * callbacks as managed events. Each handler looks the command up again from the GUID and id it
 * receives and raises the event with that command as sender. Exceptions from the lookup or from
 * subscribers are logged and swallowed, so they never reach the caller of the callback.
 */
using DebuggerShared.Package;
using System;
using DebuggerShared.Services.EventArgs;
using EnvDTE;
using SolvaVex.Infrastructure.Common;

namespace DebuggerShared.Services.Events
{
    public partial class CommandEventsSubscription
    {
        private CommandEvents _commandEvents;

        /// <summary>
        /// Delegates to the GUID and index constructor using the identifier's two parts.
        /// </summary>
        public CommandEventsSubscription(VsCommandIdentifier cmd) : this(cmd.GUID, cmd.Index)
        {
            
        }

        public CommandEventsSubscription(string guid, int index)
        {
            var command = VisualStudioServices.Dte.Commands.Item(guid, index);
            SubscribeToCommand(command);
        }



        public CommandEventsSubscription(Command command)
        {
            SubscribeToCommand(command);
        }

        public event EventHandler<AfterCommandExecutionEventArg> AfterCommandExecuted;
        public event EventHandler<BeforeCommandExecutionEventArg> BeforeCommandExecuted;


        private void commandEvents_AfterExecute(string guid, int id, object customIn, object customOut)
        {
            try
            {
                // The command is looked up only when someone has subscribed.
                if (AfterCommandExecuted != null)
                {
                    var command = VisualStudioServices.Dte.Commands.Item(guid, id);
                    AfterCommandExecuted(command, new AfterCommandExecutionEventArg(command.Name));
                }
            }
            // ReSharper disable once CatchAllClause
            catch (System.Exception ex)
            {
                ErrorNotification.ErrorNotificationLogger.LogException(ex);
            }
        }
        private void commandEvents_BeforeExecute(string guid, int id, object customIn, object customOut, ref bool handled)
        {
            try
            {
                if (BeforeCommandExecuted != null)
                {
                    var command = VisualStudioServices.Dte.Commands.Item(guid, id);
                    var eventArgs = new BeforeCommandExecutionEventArg(command.Name, customIn);
                    // The incoming flag is seeded into the args and copied back afterwards, so a
                    // subscriber can set Handled to report the command as handled to the caller.
                    eventArgs.Handled = handled;

                    BeforeCommandExecuted(command, eventArgs);

                    handled = eventArgs.Handled;
                }
            }
            // ReSharper disable once CatchAllClause
            catch (System.Exception ex)
            {
                ErrorNotification.ErrorNotificationLogger.LogException(ex);
            }
        }
    }
}
