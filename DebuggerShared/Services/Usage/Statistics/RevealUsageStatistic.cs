/*
 * Counts reveal usage under the FeatureStar action, so the displayed feature name comes from that
 * action rather than from Reveal.
 */
using System.ComponentModel.Composition;
using SafeDebuggerShared.Services.Telemetries;

namespace DebuggerShared.Services.Usage.Statistics
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class RevealUsageStatistic : UsageStatistic
    {
        public RevealUsageStatistic() : base(TelemetryAction.FeatureStar, "Reveal")
        {
        }

        /// <summary>
        /// Each hit counts as one value, pluralized by the view model.
        /// </summary>
        public override string Subject
        {
            get { return "value"; }
        }

        public override string HelpUrl
        {
            get { return "http://help.example/features#reveal"; }
        }

        public override string ToString()
        {
            return "Revealed";
        }
    }
}
