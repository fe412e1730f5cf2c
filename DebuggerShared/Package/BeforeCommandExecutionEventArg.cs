namespace DebuggerShared.Package
{
    using System;

    /// <summary>
    /// Defines contract for handling Visual Studio and Strikethrough commands.
    /// </summary>
    public class BeforeCommandExecutionEventArg : EventArgs
    {
        /// <summary>
        /// Gets the visual studio's command name
        /// </summary>
        public string CommandName { get; private set; }

        public BeforeCommandExecutionEventArg(string commandName, object parameter)
        {
            CommandName = commandName;
            Parameter = parameter;
        }

        /// <summary>
        /// Gets or sets a value indicating if the command was fully handled by the editor, and thus unsuitable for other command handlers
        /// </summary>
        public bool Handled { get; set; }

        /// <summary>
        /// Additional parameters
        /// </summary>
        public object Parameter { get; private set; }
    }
}
