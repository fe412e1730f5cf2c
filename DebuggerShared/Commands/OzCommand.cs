/*
 * Base for the extension's WPF commands. OzCommand adapts ICommand and hands re-query notification
 * to WPF's CommandManager. OzCommand<T> turns the untyped parameter into a typed context, records
 * telemetry and catches exceptions. Subclasses supply only CanExecuteImpl, ExecuteImpl and
 * GetTelemetryAction, and failures are logged without showing error UI.
 */
using System;
using System.Windows.Input;
using System.ComponentModel.Composition;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Visualizer.Factory;
using SafeDebuggerShared.Services.Telemetries;

namespace DebuggerShared.Commands
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [InheritedExport]
    public abstract class OzCommand : ICommand
    {
        public abstract bool CanExecute(object parameter);
        public abstract void Execute(object parameter);
        /// <summary>
        /// Handlers go to CommandManager.RequerySuggested, so WPF decides when CanExecute is
        /// queried again; nothing here raises the event itself.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }
    }

    public abstract class OzCommand<T> : OzCommand where T : ContextData
    {
        public abstract TelemetryAction GetTelemetryAction(T context);

        protected abstract bool CanExecuteImpl(T context);

        protected abstract void ExecuteImpl(T context);

        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        public override bool CanExecute(object parameter)
        {
            try
            {
                // A null parameter, or one that is not a T, yields false without calling
                // CanExecuteImpl.
                var ctx = parameter as T;
                return ctx != null && CanExecuteImpl(ctx);
            }
            catch (Exception exc)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Command.CanExecute failed", exc);
                return false;
            }
        }
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        public override void Execute(object parameter)
        {
            try
            {
                // Telemetry is recorded before ExecuteImpl runs. A null or wrongly typed parameter
                // throws on this line, so it is only logged.
                CompositeTelemetryService.Instance.TrackAction(GetTelemetryAction((T)parameter), ((T)parameter).SolvaVexContext);
                ExecuteImpl((T)parameter);
            }
            catch (Exception exc)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Command.Execute failed", exc);
            }
        }
    }
}
