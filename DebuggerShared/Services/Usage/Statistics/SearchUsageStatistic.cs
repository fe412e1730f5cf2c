/*
 * Counts search usage under FeatureSearch; each hit is one object, shown with the verb Searched.
 */
using System.ComponentModel.Composition;
using SafeDebuggerShared.Services.Telemetries;

namespace DebuggerShared.Services.Usage.Statistics
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class SearchUsageStatistic : UsageStatistic
    {
        public SearchUsageStatistic() : base(TelemetryAction.FeatureSearch, "Search")
        {
        }

        /// <summary>
        /// The view model lowercases object and keeps it singular for exactly one hit, plural
        /// otherwise.
        /// </summary>
        public override string Subject
        {
            get { return "object"; }
        }

        public override string ToString()
        {
            return "Searched";
        }

        public override string HelpUrl
        {
            get { return "http://help.example/features#search"; }
        }
    }
}
