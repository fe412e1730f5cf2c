// A plain stand-in for the crash-report service (Mindscape Raygun4Net, which NuGet here doesn't serve): reports are
// written to the trace listeners instead of being sent.
using System.Diagnostics;

namespace SafeDebuggerShared.Services.Telemetries
{
    internal static class RayGunIntegration
    {
        public static void SendToRaygun(System.Exception exception, string userSuppliedComment, string logPath)
        {
            Trace.TraceError("Crash report: {0}{1}{2}", exception,
                string.IsNullOrEmpty(userSuppliedComment) ? string.Empty : " | comment: " + userSuppliedComment,
                string.IsNullOrEmpty(logPath) ? string.Empty : " | log: " + logPath);
        }
    }
}
