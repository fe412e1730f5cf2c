/*
 * Reports exceptions to Raygun through `RayGunIntegration` and ignores all action tracking. As a
 * child of the composite, it therefore only acts on exceptions, and only when reports are allowed.
 */
using DebuggerShared.Helpers;
using DebuggerShared.Visualizer.Factory;
using System.Collections.Generic;

namespace SafeDebuggerShared.Services.Telemetries
{
    class LegacyTelemetryService : ITelemetryService
    {
        public void TrackAction(TelemetryAction action)
        {
        }

        public void TrackAction(TelemetryAction action, SolvaVexContext context)
        {
        }
        public void TrackAction(TelemetryAction action, IDictionary<string,string> properties)
        {
        }

        public void TrackException(System.Exception ex)
        {
            // With no user comment or log available, empty strings are sent in their place.
            RayGunIntegration.SendToRaygun(ex, string.Empty, string.Empty);
        }

        public void TrackException(System.Exception ex, string userSuppliedComment, string logPath)
        {
            RayGunIntegration.SendToRaygun(ex, userSuppliedComment, logPath);
        }
    }
}
