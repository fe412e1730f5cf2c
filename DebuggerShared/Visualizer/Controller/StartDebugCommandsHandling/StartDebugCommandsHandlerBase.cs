/*
 * Subscribes a derived class's OnBeforeStartDebugging handler to the before-execution event of six
 * commands that start or step a debug session, and can remove it again.
 */
using SolvaVex.Infrastructure.Common;
using DebuggerShared.Services;
using DebuggerShared.Package;

namespace DebuggerShared.Visualizer.Controller.StartDebugCommandsHandling
{
    internal abstract class StartDebugCommandsHandlerBase
    {
        private readonly VsCommandIdentifier[] _subscribedCommands = new[] {Consts.CmdStartDebugging, Consts.CmdStartNewInstance,
                            Consts.CmdStepOver, Consts.CmdStepIntoNewInstance, Consts.CmdStepInto, Consts.CmdRunToCursor };

        public StartDebugCommandsHandlerBase()
        {
            // Runs before any derived constructor body, so the handler is live as soon as the
            // object exists.
            SubscribeToCommands();
        }

        protected abstract void OnBeforeStartDebugging(object sender, BeforeCommandExecutionEventArg e);

        /// <summary>
        /// Each call adds the handler once more per command; UnsubscribeFromCommands removes one
        /// subscription of the same handler per command.
        /// </summary>
        protected void SubscribeToCommands()
        {
            foreach (VsCommandIdentifier command in _subscribedCommands)
            {
                VisualStudioEvents
                     .GetCommandEventsSubscription(command).BeforeCommandExecuted += OnBeforeStartDebugging;
            }
        }

        protected void UnsubscribeFromCommands()
        {
            foreach (VsCommandIdentifier command in _subscribedCommands)
            {
                VisualStudioEvents
                     .GetCommandEventsSubscription(command).BeforeCommandExecuted -= OnBeforeStartDebugging;
            }
        }

    }
}
