/*
 * Counts quick attach usage under FeatureQuickAttach; each hit is one process, described as
 * QuickAttached to.
 */
using System.ComponentModel.Composition;
using SafeDebuggerShared.Services.Telemetries;

namespace DebuggerShared.Services.Usage.Statistics
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class QuickAttachUsageStatistic : UsageStatistic
    {
        /// <summary>
        /// Registers the QuickAttach icon name with the base class.
        /// </summary>
        public QuickAttachUsageStatistic() : base(TelemetryAction.FeatureQuickAttach, "QuickAttach")
        {
        }

        public override string Subject
        {
            get { return "process"; }
        }

        public override string ToString()
        {
            return "QuickAttached to";
        }

        public override string HelpUrl
        {
            get { return "http://help.example/features#quickAttach"; }
        }
    }
}
