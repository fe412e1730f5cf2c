/*
 * Base for debugger visualizations that act as WPF commands. Execute calls the subclass's
 * ShowVisualization and passes any exception to ErrorNotificationLogger.LogException instead of
 * letting it escape.
 */
using System;
using System.Windows.Input;
using DebuggerShared.Services.ErrorNotification;

namespace DebuggerShared.Services.DebugVisualizers {
    public abstract class DebuggerVisualization : ICommand
    {
        public abstract void ShowVisualization();

        public DebuggerVisualization(string visualizationName)
        {
            VisualizationName = visualizationName;
        }

        public string VisualizationName { get; private set; }

        public void Execute(object parameter)
        {
            try
            {
                ShowVisualization();
            }
            catch (Exception e)
            {
                // Logging here instead of rethrowing keeps a failing visualizer from breaking
                // whatever invoked the command.
                ErrorNotificationLogger.LogException(e);
            }
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public event EventHandler CanExecuteChanged;
    }
}
