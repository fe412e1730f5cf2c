/*
 * Keeps feature hit counts across sessions. Start copies saved counts from the settings into the
 * shared statistics, and every ended debug session and disposal write all counts back and save
 * them. Entries are matched by each statistic's Feature display name. Read and write failures are
 * logged as warnings and never thrown.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Services.Exceptions;
using SolvaVex.Infrastructure.Common.Services;
namespace DebuggerShared.Services.Usage.Backend
{
    // ReSharper disable once ClassNeverInstantiated.Global: Created by MEF.
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class UsageStatisticsBackend : IStartable, IDisposable
    {
        private readonly IUsageStatisticsProvider _usageStatisticsProvider;
        private readonly IDebugSessionManager _debugSessionManager;
        private readonly ElviRioSettings _settings;
        [ImportingConstructor]
        public UsageStatisticsBackend(IUsageStatisticsProvider usageStatisticsProvider, IDebugSessionManager debugSessionManager)
        {
            try
            {
                _usageStatisticsProvider = usageStatisticsProvider;
                _debugSessionManager = debugSessionManager;
                _settings = ElviRioSettings.Default;
                // Subscribing here means counts are saved after every debug session, not only when
                // the part is disposed.
                debugSessionManager.DebugSessionDestroyed += OnDebugSessionDestroyed;
            }
            catch (Exception ex)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", ex);
            }
        }

        private void OnDebugSessionDestroyed(object sender, System.EventArgs e)
        {
            SaveStatisticsToSettings();
        }

        public void Start()
        {
            try
            {
                LoadHitCountFromSettings();
            }
            catch (Exception ex)
            {
                Logger.SolvaVex.Warn("Unable to read usage statistics from settings file.", ex);
            }
        }

        public bool CanWaitForIdle
        {
            get { return false; }
        }

        private void LoadHitCountFromSettings()
        {
            // The provider stores only UsageStatistic instances, so the cast holds. Two statistics
            // with the same Feature name would make ToDictionary throw, which Start logs.
            var savedStatistics = _usageStatisticsProvider.UsageStatistics.ToDictionary(key => key.Feature, value => (UsageStatistic) value);
            foreach (var usageStatistic in _settings.UsageStatistics)
            {
                UsageStatistic statistic;
                // Saved names with no matching statistic are skipped, and statistics without a
                // saved entry keep their current count.
                if (savedStatistics.TryGetValue(usageStatistic.Key, out statistic))
                {
                    statistic.HitCount = usageStatistic.Value;
                }
            }
        }

        private void SaveStatisticsToSettings()
        {
            try
            {
                foreach (var statistic in _usageStatisticsProvider.UsageStatistics)
                    _settings.UsageStatistics[statistic.Feature] = statistic.HitCount;

                _settings.Save();
            }
            catch (Exception ex)
            {
                Logger.SolvaVex.Warn("Unable to save usage statistics to settings file.", ex);
            }
        }

        public void Dispose()
        {
            SaveStatisticsToSettings();
            // The manager is null when the constructor failed before storing it.
            if (_debugSessionManager != null)
            {
                _debugSessionManager.DebugSessionDestroyed -= OnDebugSessionDestroyed;
            }
        }
    }
}
