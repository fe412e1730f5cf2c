/*
 * Base for per-feature usage counters. Each counter holds a telemetry action, a hit count, and
 * display data for the trial view.
 */
using Humanizer;
using JetBrains.Annotations;
using Microsoft.VisualStudio.Text.Adornments;
using SolvaVex.Infrastructure.Common;
using SolvaVex.Infrastructure.Common.Interop;
using SolvaVex.Infrastructure.Common.Services;
using SafeDebuggerShared.Services.Telemetries;

namespace DebuggerShared.Services.Usage
{
    [UsedImplicitly]
    abstract class UsageStatistic: IUsageStatistic
    {
        public int HitCount {get; internal set; }
        internal TelemetryAction TelemetryAction { get; private set; }
        /// <summary>
        /// The display name comes from the action's name in title case, not from the subclass name.
        /// </summary>
        public virtual string Feature { get { return TelemetryAction.Humanize(LetterCasing.Title); } }

        public abstract string Subject { get; }
        public virtual string HelpUrl { get; private set; }
        public string Icon { get; private set; }

        protected UsageStatistic(TelemetryAction telemetryAction, string iconName = null)
        {
            TelemetryAction = telemetryAction;
            // Builds a pack URI into the blue feature icon folder; a null iconName leaves just the
            // folder path.
            Icon = "pack://application:,,,/DebuggerShared;component/Resources/FeatureIconsBlue/"+iconName;
        }
    }
}
