/*
 * Names a string-to-int serializable dictionary type with a public parameterless constructor.
 */
using DebuggerShared.Extension_Methods;
using SafeDebuggerShared.Services.Telemetries;

namespace DebuggerShared.Services.Usage.Backend
{
    public class UsageStatisticsByTelemetryKey : SerializableDictionary<string, int>
    {
        public UsageStatisticsByTelemetryKey()
        {
        }
    }
}
