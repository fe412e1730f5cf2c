/*
 * Counts foreach loop visualizations under the FeatureForEach action; the class and icon are named
 * differently from the action.
 */
using System.ComponentModel.Composition;
using SafeDebuggerShared.Services.Telemetries;

namespace DebuggerShared.Services.Usage.Statistics
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class ForeseeUsageStatistic : UsageStatistic
    {
        /// <summary>
        /// The feature display name is derived from FeatureForEach, not from the class name.
        /// </summary>
        public ForeseeUsageStatistic() : base(TelemetryAction.FeatureForEach, "Foresee")
        {
        }

        public override string Subject
        {
            get { return "foreach loop"; }
        }

        public override string ToString()
        {
            return "Visualized";
        }

        public override string HelpUrl
        {
            get { return "http://help.example/features#foresee"; }
        }
    }
}
