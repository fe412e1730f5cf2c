/*
 * Counts show all instances usage under FeatureShowAllInstances; each hit is one type inspected.
 */
using System.ComponentModel.Composition;
using SafeDebuggerShared.Services.Telemetries;

namespace DebuggerShared.Services.Usage.Statistics
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class ShowAllInstancesUsageStatistic : UsageStatistic
    {
        public ShowAllInstancesUsageStatistic() : base(TelemetryAction.FeatureShowAllInstances, "ShowAllInstances")
        {
        }

        public override string Subject
        {
            get { return "type"; }
        }

        /// <summary>
        /// A phrase rather than a single verb, since the view model surfaces it as ClickableName.
        /// </summary>
        public override string ToString()
        {
            return "inspected with Show All Instances";
        }

        public override string HelpUrl
        {
            get { return "http://help.example/features#showAllInstances"; }
        }
    }
}
