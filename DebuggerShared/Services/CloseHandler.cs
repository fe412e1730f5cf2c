using DebuggerShared.Helpers;
using System;
using System.ComponentModel;
using System.Windows;
using DebuggerShared.Visualizer.Dialogs;

using SolvaVex.Infrastructure.Common.Interop;

namespace DebuggerShared.Services
{
    /// <summary>
    /// Closes a dialog window that hosts a viewmodel. When the viewmodel is closed, the Visual Studio main window is made active,
    /// the subscriptions to the window and the viewmodel are removed and the host window is closed.
    /// When the window is closed by itself, the subscriptions are removed.
    /// </summary>
    public class CloseHandler
    {
        private readonly Window _host;
        private readonly SolvaVexDialogViewModelBase _viewModel;

        private CloseHandler(Window host, SolvaVexDialogViewModelBase viewModel)
        {
            _host = host;
            _viewModel = viewModel;
            host.Closing += HostOnClosing;
            viewModel.Closed += ViewModelOnClosed;
        }

        public static CloseHandler Create(Window host, SolvaVexDialogViewModelBase viewModel)
        {
            return new CloseHandler(host, viewModel);
        }

        private void HostOnClosing(object sender, CancelEventArgs cancelEventArgs)
        {
            _host.Closing -= HostOnClosing;
            _viewModel.Closed -= ViewModelOnClosed;
        }

        private void ViewModelOnClosed(bool? result)
        {
            NativeMethods.SetActiveWindow(VisualStudioServices.Dte.MainWindow.HWnd);
            _host.Closing -= HostOnClosing;
            _viewModel.Closed -= ViewModelOnClosed;
            _host.Close();
        }
    }
}
