/*
 * Records telemetry: an action alone, with the SolvaVexContext it came from, or with custom string
 * properties. It also records exceptions, optionally with a user comment and a log path.
 */
using System;
using System.Collections.Generic;
using DebuggerShared.Visualizer.Factory;

namespace SafeDebuggerShared.Services.Telemetries
{
    public interface ITelemetryService
    {
        void TrackAction(TelemetryAction action);

        void TrackAction(TelemetryAction action, SolvaVexContext context);

        void TrackAction(TelemetryAction action, IDictionary<string, string> properties);

        void TrackException(Exception ex);

        void TrackException(Exception ex, string userSuppliedComment, string logPath);
    }
}
