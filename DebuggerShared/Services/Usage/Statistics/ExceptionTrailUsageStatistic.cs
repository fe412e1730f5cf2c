/*
 * Counts exception trail usage under FeatureExceptionTrail; each hit is one exception, described
 * as analyzed with the trail.
 */
using System.ComponentModel.Composition;
using SafeDebuggerShared.Services.Telemetries;

namespace DebuggerShared.Services.Usage.Statistics
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class ExceptionTrailUsageStatistic : UsageStatistic
    {
        public ExceptionTrailUsageStatistic() : base(TelemetryAction.FeatureExceptionTrail, "ExceptionTrail")
        {
        }

        /// <summary>
        /// The view model turns exception into exceptions for any count other than 1.
        /// </summary>
        public override string Subject
        {
            get { return "exception"; }
        }

        public override string ToString()
        {
            return "analyzed with Exceptions Trail";
        }

        public override string HelpUrl
        {
            get { return "http://help.example/features#exceptionsTrail"; }
        }
    }
}
