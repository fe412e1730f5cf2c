namespace DebuggerShared.Services
{
    using System;
    using System.ComponentModel.Composition;
    using System.Linq;
    using SolvaVex.Infrastructure.Common.Services;
    using SafeDebuggerShared.Services.Telemetries;

    /// <summary>
    /// Represents an SolvaVex session and make sure telemetry of session beginning and ending are sent to backoffice.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class TelemetrySession : IStartable, IDisposable
    {
        public void Start()
        {
            Logger.SolvaVex.InfoFormat("Machine information: {0}", MachineDetails.AllDetails);

            var infoDictionary = MachineDetails
                .GetMachineDetails()
                .ToDictionary(pair => pair.Key, pair => pair.Value);

            CompositeTelemetryService.Instance.TrackAction(TelemetryAction.Startup, infoDictionary);
        }
        
        /// <summary>
        /// At the end of the boot time, we want to wait for the UI to stabilize to catch all the "DocumentEvent" from it
        /// </summary>
        public bool CanWaitForIdle => true;

        public void Dispose()
        {
            Logger.SolvaVex.InfoFormat("Shutting down SolvaVex");
            CompositeTelemetryService.Instance.TrackAction(
                TelemetryAction.Shutdown,
                new System.Collections.Generic.Dictionary<string, string> { { "Session ID", MachineDetails.SessionId.ToString() } });
        }
    }
}
