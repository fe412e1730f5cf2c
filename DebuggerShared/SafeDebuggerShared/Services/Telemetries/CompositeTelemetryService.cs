/*
 * Forwards each telemetry call to a fixed list of child services, but only when the user allows
 * error reports in `ElviRioSettings`. Action tracking has one exception: a `LicenseAccepted`
 * action is always forwarded, even when reports are off. Exceptions are never forwarded when
 * reports are off. `Instance` gives callers one shared composite over the three built-in services.
 */
using System.Collections.Generic;
using DebuggerShared;
using DebuggerShared.Visualizer.Factory;

namespace SafeDebuggerShared.Services.Telemetries
{
    public class CompositeTelemetryService : ITelemetryService
    {
        private static ITelemetryService _instance;

        /// <summary>
        /// The first read builds the composite and caches it in `_instance`, so every later read
        /// returns that same object with the same three services in this order.
        /// </summary>
        public static ITelemetryService Instance => _instance ?? (_instance = new CompositeTelemetryService(new ITelemetryService[]
        {
            new LegacyTelemetryService(),
            new AppInsightsTelemetryService(),
            new SolvaVexWebSiteTelemetryService()
        }));

        /// <summary>
        /// Children are called in enumeration order, and the sequence is enumerated afresh on every
        /// call.
        /// </summary>
        private readonly IEnumerable<ITelemetryService> _services;

        public CompositeTelemetryService(IEnumerable<ITelemetryService> services)
        {
            _services = services;
        }

        public void TrackAction(TelemetryAction action)
        {
            // Any action other than `LicenseAccepted` is dropped silently while reports are
            // disallowed.
            if (ElviRioSettings.Default.IsAllowedToSendErrorReports ||
                action == TelemetryAction.LicenseAccepted)
            {
                foreach (var telemetryService in _services)
                {
                    telemetryService.TrackAction(action);
                }
            }
        }

        public void TrackAction(TelemetryAction action, SolvaVexContext context)
        {
            if (ElviRioSettings.Default.IsAllowedToSendErrorReports ||
                action == TelemetryAction.LicenseAccepted)
            {
                foreach (var telemetryService in _services)
                {
                    telemetryService.TrackAction(action, context);
                }
            }
        }
        public void TrackAction(TelemetryAction action, IDictionary<string,string> properties)
        {
            if (ElviRioSettings.Default.IsAllowedToSendErrorReports ||
                action == TelemetryAction.LicenseAccepted)
            {
                foreach (var telemetryService in _services)
                {
                    telemetryService.TrackAction(action, properties);
                }
            }    
        }

        public void TrackException(System.Exception ex)
        {
            // Unlike actions, no exception gets through while reports are disallowed.
            if (!ElviRioSettings.Default.IsAllowedToSendErrorReports)
            {
                return;
            }

            foreach (var telemetryService in _services)
            {
                telemetryService.TrackException(ex);
            }
        }

        public void TrackException(System.Exception ex, string userSuppliedComment, string logPath)
        {
            if (!ElviRioSettings.Default.IsAllowedToSendErrorReports)
            {
                return;
            }

            foreach (var telemetryService in _services)
            {
                // The comment and log path pass through unchanged to each child.
                telemetryService.TrackException(ex, userSuppliedComment, logPath);
            }
        }
    }
}
