/*
 * Backs the error-report form for one logged event. It shows the event's rendered message, keeps
 * the reporter's email in the shared settings, and submits the event with an optional description
 * on a BackgroundWorker. Submitting raises SubmitStarted first, then runs the upload off the
 * calling thread. On completion the handler sets Status and raises SubmitFinished only when the
 * result is true.
 */
using System;
using System.ComponentModel;
using System.Windows.Input;
using DebuggerShared.Helpers;
using DebuggerShared.Services;
using SolvaVex.Infrastructure.Common;
using log4net.Core;
using SolvaVex.Infrastructure.Common.Extensions;
using SolvaVex.Infrastructure.Common.Services;

namespace DebuggerShared.Visualizer.Dialogs.ErrorReportSubmissionWindow
{
    public class UserReportSubmissionWindowViewModel : ObservableObject
    {
        private readonly LoggingEvent _loggingEvent;
        private string _status;

        /// <summary>
        /// Empty default handlers let both events be raised without a null check, even when no
        /// window has subscribed.
        /// </summary>
        public event EventHandler SubmitFinished = (a, b) => { };
        public event EventHandler SubmitStarted = (a, b) => { };

        private readonly BackgroundWorker _submitWorker = new BackgroundWorker();

        public UserReportSubmissionWindowViewModel(LoggingEvent loggingEvent)
        {
            _loggingEvent = loggingEvent;

            SubmitCommand = new RelayCommand(OnSubmitCommand);

            // Starts empty, so with no text typed, DoWork sends a null description.
            UserDescription = string.Empty;
            _submitWorker.DoWork += submitWorker_DoWork;
            _submitWorker.RunWorkerCompleted += submitWorker_RunWorkerCompleted;
        }

        public string ErrorMessage
        {
            get { return _loggingEvent.RenderedMessage; }
        }

        public string Status
        {
            get { return _status; }
            private set
            {
                _status = value;
                RaisePropertyChanged("Status");
            }
        }

        public string Email
        {
            get { return ElviRioSettings.Default.ErrorReportUserEmail; }
            set
            {
                // An unchanged value returns early, so nothing is saved and no change is raised.
                if (value == ElviRioSettings.Default.ErrorReportUserEmail)
                {
                    return;
                }

                ElviRioSettings.Default.ErrorReportUserEmail = value;
                ElviRioSettings.Default.Save();
                RaisePropertyChanged("Email");
            }
        }

        public ICommand SubmitCommand { get; private set; }
        public string UserDescription { get; set; }

        private void OnSubmitCommand(object obj)
        {
            SubmitStarted(this, EventArgs.Empty);
            // RunWorkerAsync throws InvalidOperationException while the worker is still busy, so a
            // second submit during an upload fails at this call.
            _submitWorker.RunWorkerAsync();
        }

        private void submitWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if ((bool)e.Result)
            {
                Status = @"Submitted successfully";
                SubmitFinished(this, null);
            }
            else
            {
                Status = @"Submit failed.";
            }
        }

        private void submitWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Example: typing "crash on open" sends "User manual submission: crash on open"; an
            // empty box sends null.
            string description = !string.IsNullOrEmpty(UserDescription) ? string.Format("{0}: {1}", "User manual submission", UserDescription) : null;
            BugScoutSubmission.Submit(_loggingEvent, description);
            // Set only after Submit returns; the completion handler casts it to bool.
            e.Result = true;
        }
    }
}
