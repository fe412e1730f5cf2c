using System;
using DebuggerShared.Helpers;
using DebuggerShared.Services;
using EnvDTE;

namespace DebuggerShared.Extension_Methods.Helpers
{
    /// <summary>
    /// A command of the views that show break-state values (the expression graph's navigation, a custom
    /// expression's refresh): it can run only while the debugger is in break mode.
    /// </summary>
    public class DebugModeCommand : RelayCommand
    {
        public DebugModeCommand(Action<object> execute, Predicate<object> canExecute = null) : base(execute, canExecute)
        {
        }

        public override bool CanExecute(object parameter)
        {
            return VisualStudioServices.DteDebugger.CurrentMode == dbgDebugMode.dbgBreakMode && base.CanExecute(parameter);
        }
    }
}
