/*
 * Counts filter usage under the FeatureFilter action; each hit is one collection, shown with the
 * verb Filtered.
 */
using System.ComponentModel.Composition;
using SafeDebuggerShared.Services.Telemetries;

namespace DebuggerShared.Services.Usage.Statistics
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class FilterCollectionsUsageStatistic : UsageStatistic
    {
        /// <summary>
        /// The icon name Filter becomes the last segment of the icon pack URI that the base class
        /// builds.
        /// </summary>
        public FilterCollectionsUsageStatistic() : base(TelemetryAction.FeatureFilter, "Filter")
        {
        }

        public override string Subject
        {
            get { return "collection"; }
        }

        public override string ToString()
        {
            return "Filtered";
        }

        public override string HelpUrl
        {
            get { return "http://help.example/features#filter"; }
        }
    }
}
