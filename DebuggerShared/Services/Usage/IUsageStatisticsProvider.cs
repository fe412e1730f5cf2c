/*
 * Describes per-feature usage counts with a help link and icon, plus a provider that lists them.
 * InheritedExport makes every IUsageStatistic implementation a MEF export.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;

namespace DebuggerShared.Services.Usage
{
    [InheritedExport]
    public interface IUsageStatistic
    {
        int HitCount { get; }
        string Subject { get; }
        string Feature { get; }
        string HelpUrl { get; }
        string Icon { get; }

    }

    public interface IUsageStatisticsProvider
    {
        IEnumerable<IUsageStatistic> UsageStatistics { get; }
    }
}
