/*
 * Counts compare usage under the FeatureCompare action; hits are counted as values and described
 * as Compared.
 */
using System.ComponentModel.Composition;
using SafeDebuggerShared.Services.Telemetries;

namespace DebuggerShared.Services.Usage.Statistics
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class CompareUsageStatistic : UsageStatistic
    {
        public CompareUsageStatistic() : base(TelemetryAction.FeatureCompare, "Compare")
        {
        }

        /// <summary>
        /// The noun that the view model singularizes or pluralizes by hit count.
        /// </summary>
        public override string Subject
        {
            get { return "value"; }
        }

        /// <summary>
        /// Verb phrase surfaced through the view model's ClickableName.
        /// </summary>
        public override string ToString()
        {
            return "Compared";
        }

        public override string HelpUrl
        {
            get { return "http://help.example/features#compare"; }
        }
    }
}
