/*
 * Runs a caller's action on a thread-pool thread while this window stays open, then closes the
 * window. DialogResult is true on success and false when the action throws. Work is queued only
 * once the window's handle exists, after its control buttons are removed. Any exception is kept in
 * CaughtException, so the caller can inspect it after the dialog returns.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using JetBrains.Annotations;
using SolvaVex.Infrastructure.Common;
using SolvaVex.Infrastructure.Common.Interop;
using SolvaVex.Infrastructure.Common.Services;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Extension_Methods.DotNet_Extensions;
using SafeDebuggerShared.Services.Telemetries;

namespace DebuggerShared.Visualizer.Dialogs
{
    public partial class LongProcessDialog
    {
        private readonly Action _longProcess;

        public LongProcessDialog(string processName, Action longProcess)
        {
            InitializeComponent();

            ShowExceptions = true;

            Title = string.Format("{0} - {1}", "SolvaVex", processName);
            
            _longProcess = longProcess;
        }

        private void LongProcessDialog_OnSourceInitialized(object sender, EventArgs e)
        {
            NativeMethods.RemoveAllControlButtons(this);

            // Queued from SourceInitialized, so the window is already realized when the work's
            // completion tries to close it.
            ThreadPoolUtils.SafeQueueUserWorkItem(ExecuteLongProcess);
        }

        [UsedImplicitly]
        public bool ShowExceptions { get; set; }

        [CanBeNull]
        public Exception CaughtException { get; private set; }

        private void ExecuteLongProcess(object state)
        {
            try
            {
                _longProcess();
                // Close and DialogResult must run on the UI thread, so completion is marshalled
                // through the Dispatcher.
                Dispatcher.Invoke(OnProcessDone);
            }
            catch (Exception ex)
            {
                // Stored before the window closes, so CaughtException is already set when the
                // dialog's caller resumes.
                CaughtException = ex;
                // ShowExceptions only decides whether the error is logged; the dialog closes with
                // a false result either way.
                if (ShowExceptions)
                {
                    ErrorNotificationLogger.LogException(ex);
                }
                Dispatcher.Invoke(OnProcessError);
            }
        }

        private void OnProcessError()
        {
            DialogResult = false;
            Close();
        }

        private void OnProcessDone()
        {
            DialogResult = true;
            Close();
        }
    }
}
