/*
 * Counts custom expression usage under FeatureCustomExpression, with values as the counted noun
 * and a phrase that names the feature.
 */
using System.ComponentModel.Composition;
using SafeDebuggerShared.Services.Telemetries;

namespace DebuggerShared.Services.Usage.Statistics
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class CustomExpressionUsageStatistic : UsageStatistic
    {
        public CustomExpressionUsageStatistic() : base(TelemetryAction.FeatureCustomExpression, "CustomExpression")
        {
        }

        public override string Subject
        {
            get { return "value"; }
        }

        /// <summary>
        /// Returned as the view model's ClickableName, so it reads as a phrase rather than a single
        /// verb.
        /// </summary>
        public override string ToString()
        {
            return "calculated with Custom Expressions";
        }

        public override string HelpUrl
        {
            get { return "http://help.example/features#custom"; }
        }
    }
}
