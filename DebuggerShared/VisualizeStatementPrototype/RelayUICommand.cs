/*
 * Adds a read-only display label to RelayCommand, set once by the constructor; the two-argument
 * form passes a null canExecute predicate through to the base.
 */
using System;
using System.Linq.Expressions;
using DebuggerShared.Helpers;

namespace VisualizeStatementPrototype
{
    public class RelayUICommand : RelayCommand
    {
        public RelayUICommand(string text, Action<object> execute)
            : this(text, execute, null)
        {
        }

        public RelayUICommand(string text, Action<object> execute, Predicate<object> canExecute)
            : base(execute, canExecute)
        {
            Text = text;
        }

        public string Text
        {
            get;
            private set;
        }
    }
}
