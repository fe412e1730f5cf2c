/*
 * Holds the context commands a subclass registers and, for each context, hands the work to the
 * first one whose CanExecute accepts that context. CanExecuteImpl, GetTelemetryAction and
 * ExecuteImpl each search the list again, so the command chosen depends on registration order and
 * on the current context.
 */
using System.Collections.Generic;
using System.Linq;
using DebuggerShared.Visualizer.ContextMenuProvider.Factory;
using SafeDebuggerShared.Services.Telemetries;

namespace DebuggerShared.Commands.Context
{
    /// <summary>
    /// Several context commands offered as one: it runs the first registered command that can execute.
    /// </summary>
    public abstract class CompositeContextCommand : ContextCommand
    {
        private readonly List<ContextCommand> _commands = new List<ContextCommand>();

        protected void RegisterCommand(ContextCommand command)
        {
            _commands.Add(command);
        }

        /// <summary>
        /// Registration order decides precedence when several commands accept the same context; the
        /// result is null when none does.
        /// </summary>
        private ContextCommand FindCommand(ExpressionTextAndValue context)
        {
            return _commands.FirstOrDefault(c => c.CanExecute(context));
        }

        public override TelemetryAction GetTelemetryAction(ExpressionTextAndValue context)
        {
            return FindCommand(context).GetTelemetryAction(context);
        }

        protected override bool CanExecuteImpl(ExpressionTextAndValue context)
        {
            return FindCommand(context) != null;
        }

        /// <summary>
        /// The chosen command tracks its own telemetry.
        /// </summary>
        public override void Execute(object parameter)
        {
            // Casts the parameter directly, so a parameter of any other type throws
            // InvalidCastException.
            ExecuteImpl((ExpressionTextAndValue)parameter);
        }

        protected override void ExecuteImpl(ExpressionTextAndValue context)
        {
            FindCommand(context)?.Execute(context);
        }
    }
}
