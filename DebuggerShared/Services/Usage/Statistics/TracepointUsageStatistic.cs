/*
 * Counts tracepoint use under FeatureCreateTracepointHere with the Trace icon; each hit is one
 * method call, described as Traced.
 */
using System.ComponentModel.Composition;
using SafeDebuggerShared.Services.Telemetries;

namespace DebuggerShared.Services.Usage.Statistics
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class TracepointUsageStatistic : UsageStatistic
    {
        public TracepointUsageStatistic() : base(TelemetryAction.FeatureCreateTracepointHere, "Trace")
        {
        }

        public override string Subject
        {
            // A multi-word noun that the view model lowercases and pluralizes by hit count.
            get { return "method call"; }
        }

        public override string ToString()
        {
            return "Traced";
        }

        public override string HelpUrl
        {
            get { return "http://help.example/features#trace"; }
        }
    }
}
