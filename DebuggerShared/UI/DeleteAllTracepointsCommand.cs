/*
 * MEF-exported command that deletes every tracepoint through the injected TracepointsManager after
 * the user confirms in a message box. CanExecute always returns true, and CanExecuteChanged starts
 * as an empty delegate and is never raised, so the command is always enabled.
 */
using System.ComponentModel.Composition;
using DebuggerShared.Services;
using System;
using System.Windows.Input;
using DebuggerShared.Services.ErrorNotification;

namespace DebuggerShared.UI
{
    /// <summary>
    /// The Shared policy gives one instance per container, so every importer receives the same
    /// command object.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class DeleteAllTracepointsCommand : ICommand
    {
        private readonly TracepointsManager _tpManager;

        public event EventHandler CanExecuteChanged = delegate { };

        [ImportingConstructor]
        public DeleteAllTracepointsCommand(TracepointsManager tpManager)
        {
            try
            {
                _tpManager = tpManager;
            }
            catch (Exception ex)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", ex);
            }
        }

        public void Execute(object unused)
        {
            // The parameter is ignored. Only an OK answer deletes anything; every other answer
            // leaves the tracepoints as they are.
            var answer = SolvaVexMessageBoxWindow.Show("Delete all Tracepoints", "Are you sure you want to delete all Tracepoints?", string.Empty, string.Empty, System.Windows.MessageBoxButton.OKCancel);
            if (answer == System.Windows.MessageBoxResult.OK)
            {
                _tpManager.DeleteAllTracepoints();
            }
        }

        public bool CanExecute(object parameter)
        {
             return true;
        }
    }
}
