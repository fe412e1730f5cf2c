/*
 * Counts expression simplification under the FeatureStatementVisualizaion action. The action name,
 * not Simplify, drives the displayed feature name.
 */
using System.ComponentModel.Composition;
using SafeDebuggerShared.Services.Telemetries;

namespace DebuggerShared.Services.Usage.Statistics
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class SimplifyUsageStatistic : UsageStatistic
    {
        public SimplifyUsageStatistic() : base(TelemetryAction.FeatureStatementVisualizaion, "Simplify")
        {
        }

        /// <summary>
        /// Each hit is one expression; the view model pluralizes it for counts other than 1.
        /// </summary>
        public override string Subject
        {
            get { return "expression"; }
        }

        public override string HelpUrl
        {
            get { return "http://help.example/features#simplify"; }
        }

        public override string ToString()
        {
            return "Simplified";
        }
    }
}
