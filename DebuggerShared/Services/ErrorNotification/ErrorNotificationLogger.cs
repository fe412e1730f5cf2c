/*
 * A log4net appender that turns logged errors into user notifications and automatic error reports,
 * plus static helpers that write to the shared logger. The helpers only log an Error entry. Append
 * runs for each event log4net hands to this appender: it raises ErrorOccured, then reads the
 * exception's reporting setting to decide whether to show ErrorNotificationWindow on the UI
 * dispatcher and whether to submit a report.
 */
using System;
using DebuggerShared.Helpers;
using DebuggerShared.Helpers.Exceptions;
using DebuggerShared.Visualizer.Dialogs.ErrorReportSubmissionWindow;
using JetBrains.Annotations;
using log4net.Appender;
using log4net.Core;
using SolvaVex.Infrastructure.Common;
using SolvaVex.Infrastructure.Common.Services;

namespace DebuggerShared.Services.ErrorNotification {
    public class ErrorNotificationLogger : AppenderSkeleton
    {
        public static void LogErrorWithoutShowingErrorNotificationUI(string errorMessage)
        {
            LogErrorWithoutShowingErrorNotificationUI(errorMessage, new Exception());
        }

        public static void LogErrorWithoutShowingErrorNotificationUI(string errorMessage, [NotNull] Exception exception)
        {
            try
            {
                // Throwing and catching the wrapper gives it a stack trace before it is logged.
                // Its DontShowUser setting later keeps Append from opening the notification
                // window, while an automatic report is still allowed.
                throw new SolvaVexException(errorMessage, exception, SolvaVexException.ReportingSettingEnum.DontShowUser);
            }
            catch (SolvaVexException oe)
            {
                LogException(oe);
            }
        }

        public static void LogException(Exception e)
        {
            Logger.SolvaVex.Error("Exception occurred: " + e, e);
        }

        /// <summary>
        /// It starts with an empty delegate, so Append can raise it without a null check.
        /// </summary>
        public static event EventHandler<LoggingEventArgs> ErrorOccured = delegate { };

        protected override void Append(LoggingEvent loggingEvent)
        { 
            ErrorOccured(this, new LoggingEventArgs(loggingEvent));
            bool shouldDisplayErrorUserInterface = true;
            bool shouldReportExceptionAutomaticallyToFogbugz = true;

            // Reporting settings apply only to events that carry a SolvaVexException and come from
            // the logger with this exact name. Every other event keeps both flags true.
            if (loggingEvent.ExceptionObject != null && loggingEvent.LoggerName == "ElviRioLogger")
            {
                var solvaVexException = loggingEvent.ExceptionObject as SolvaVexException;
                if (solvaVexException != null)
                    switch (solvaVexException.ReportingSetting) {
                        case SolvaVexException.ReportingSettingEnum.DontShowUser:
                            shouldDisplayErrorUserInterface = false;
                            break;
                        case SolvaVexException.ReportingSettingEnum.DontSendToFogBugzNorShowUser:
                            shouldDisplayErrorUserInterface = false;
                            shouldReportExceptionAutomaticallyToFogbugz = false;
                            break;
                    }
            }

            if (shouldDisplayErrorUserInterface) {
                // BeginInvoke creates the window on the dispatcher's thread, whichever thread
                // logged the event, and does not wait for it.
                VisualStudioServices.DummyInvokeWindow.Dispatcher.BeginInvoke((Action)(() => ShowErrorWindow(loggingEvent)));
            }
            if (shouldReportExceptionAutomaticallyToFogbugz && ElviRioSettings.Default.IsAllowedToSendErrorReports) {
                BugScoutSubmission.Submit(loggingEvent, null);
            }
        }

        /// <summary>
        /// If the window cannot be shown, a warning with the original message is logged instead of
        /// an exception leaving the dispatcher callback.
        /// </summary>
        private static void ShowErrorWindow(LoggingEvent loggingEvent) {
            try {
                ErrorNotificationWindow.ShowIfNotAlreadyOpen(loggingEvent);
            }
            catch (Exception e) {
                //prepare the logging call to track the error by storing the original one
                var originalErrorMessage = String.Format("SolvaVex error: {0}\r\n\r\n---\r\n\r\nFailed to show error using"
                                                         +" standard error UI: {1}", loggingEvent.RenderedMessage, e);
                Logger.SolvaVex.Warn(originalErrorMessage);
            }
        }
    }
}
