/*
 * Event data carrying the name of a command that has just run, set once in the constructor.
 */
using System;

namespace DebuggerShared.Services.EventArgs
{

    public class AfterCommandExecutionEventArg : System.EventArgs
    {
        public string CommandName { get; private set; }

        public AfterCommandExecutionEventArg(string commandName)
        {
            CommandName = commandName;
        }
    }
}
