/*
 * Collects the MEF-imported usage statistics into a static map keyed by telemetry action. Because
 * the map is static, the static Track method can bump a feature's count from anywhere.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using DebuggerShared.Services.ErrorNotification;
using SafeDebuggerShared.Services.Telemetries;

namespace DebuggerShared.Services.Usage
{
    [Export(typeof(IUsageStatisticsProvider))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    class UsageStatisticsProvider : IUsageStatisticsProvider
    {
        /// <summary>
        /// Static, so that Track, which needs no instance, and every provider see the same entries.
        /// </summary>
        static readonly Dictionary<TelemetryAction, UsageStatistic> _statistics = new Dictionary<TelemetryAction, UsageStatistic>();
        
        [ImportingConstructor]
        public UsageStatisticsProvider([ImportMany]IEnumerable<IUsageStatistic> usageStatistics)
        {
            try
            {
                BuildSolvaVexStatistics(usageStatistics);
            }
            catch (System.Exception ex)
            {
                // Failures are logged without UI, so composition of this part still succeeds.
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", ex);
            }
        }

        private void BuildSolvaVexStatistics(IEnumerable<IUsageStatistic> usageStatistics)
        {
            // Only UsageStatistic subclasses are kept and other implementations are ignored. A
            // later entry for the same action replaces an earlier one.
            foreach (var feature in usageStatistics.OfType<UsageStatistic>())
            {
                _statistics[feature.TelemetryAction] = feature;
            }
        }

        internal static void Track(TelemetryAction telemetryAction)
        {
            lock (_statistics)
            {
                UsageStatistic featureUsage;
                // Actions with no registered statistic are silently ignored.
                if (_statistics.TryGetValue(telemetryAction, out featureUsage))
                    featureUsage.HitCount++;
            }
        }

        public IEnumerable<IUsageStatistic> UsageStatistics
        {
            get { return _statistics.Values; }
        }
    }
}
