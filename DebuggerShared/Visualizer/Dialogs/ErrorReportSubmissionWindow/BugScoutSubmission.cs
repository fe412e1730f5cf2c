/*
 * Sends an error report: the logged exception (or, without one, the logged message), the user's
 * own description when there is one, and where the log files are, through the telemetry services.
 */
using System;
using log4net.Core;
using SafeDebuggerShared.Services.Telemetries;
using SolvaVex.Infrastructure.Common;

namespace DebuggerShared.Visualizer.Dialogs.ErrorReportSubmissionWindow
{
    public static class BugScoutSubmission
    {
        public static void Submit(LoggingEvent loggingEvent, string userDescription)
        {
            var exception = loggingEvent.ExceptionObject ?? new Exception(loggingEvent.RenderedMessage);
            CompositeTelemetryService.Instance.TrackException(exception, userDescription, Consts.LogFolder);
        }
    }
}
