/*
 * Shows a trial-reminder window at startup when the product is unlicensed and in trial.
 * ShowTrialNotification computes the remaining days, and only 1, 2, 3 and 14 to 16 qualify. Each
 * qualifying day maps to a persisted ElviRioSettings flag: ShouldShowNotification reads it, and
 * after the window is shown DontShowAgainForSpecificDay sets it and saves, so each reminder
 * appears at most once, and days 14, 15 and 16 share one flag and produce a single reminder
 * between them.
 */
namespace DebuggerShared.Services
{
    using System;
    using System.ComponentModel.Composition;
    using Helpers.License;
    using SolvaVex.Infrastructure.Common.Services;
    using Usage;

    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class TrialNotifications : IStartable
    {
        private readonly IUsageStatisticsProvider _usageStatistics;
        private readonly ITrialData _trialData;
        private readonly ElviRioSettings _settings;

        [ImportingConstructor]
        public TrialNotifications(IUsageStatisticsProvider usageStatistics, ITrialData trialData)
        {
            // A failure here is logged instead of thrown, so MEF composition of the part still
            // succeeds.
            try
            {
                _usageStatistics = usageStatistics;
                _trialData = trialData;
                _settings = ElviRioSettings.Default;
            }
            catch (Exception ex)
            {
                ErrorNotification.ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", ex);
            }
        }

        public void Start()
        {
            ShowTrialNotification();
        }

        private void ShowTrialNotification()
        {
            if (_trialData.LicenseData.IsLicensed || !_trialData.IsInTrial)
            {
                return;
            }

            // Example: TotalDaysInTrial 30 and DayInTrial 27 give 3 remaining days, which is a
            // reminder day.
            var remainingDays = _trialData.TotalDaysInTrial - _trialData.DayInTrial;

            Logger.SolvaVex.InfoFormat("Trial version, {0} days remaining.", remainingDays);

            switch (remainingDays)
            {
                // Cases 1 to 3 fall through to the same call as 14 to 16; any other count shows
                // nothing.
                case 1:
                case 2:
                case 3:

                case 14:
                case 15:
                case 16:
                    DisplayNotificationOnce(remainingDays);
                    break;
            }
        }

        private void DisplayNotificationOnce(int remainingDays)
        {
            if (ShouldShowNotification(remainingDays))
            {
                Logger.SolvaVex.InfoFormat("Remaining days: {0}. Showing trial notification window", remainingDays);
                try
                {
                    ShowNotificationWindow();
                }
                finally
                {
                    // The flag is set in finally, so a window that fails to open still suppresses
                    // that day's reminder.
                    DontShowAgainForSpecificDay(remainingDays);
                }
            }
            else
            {
                Logger.SolvaVex.InfoFormat("Not showing trial notification for day {0}", remainingDays);
            }
        }

        private void DontShowAgainForSpecificDay(int dayInTrial)
        {
            switch (dayInTrial)
            {
                case 3:
                    _settings.DontShowAgainTrial3Days = true;
                    break;
                case 2:
                    _settings.DontShowAgainTrial2Days = true;
                    break;
                case 1:
                    _settings.DontShowAgainTrial1Day = true;
                    break;
                case 14:
                case 15:
                case 16:
                    // Days 14 to 16 share one flag, so once any of them shows, the other two are
                    // skipped.
                    _settings.DontShowAgainTrial15Days = true;
                    break;
            }
            _settings.Save();
        }

        private bool ShouldShowNotification(int dayInTrial)
        {
            switch (dayInTrial)
            {
                case 3:
                    return !_settings.DontShowAgainTrial3Days;
                case 2:
                    return !_settings.DontShowAgainTrial2Days;
                case 1:
                    return !_settings.DontShowAgainTrial1Day;
                case 14:
                case 15:
                case 16:
                    return !_settings.DontShowAgainTrial15Days;
            }

            // Days without a flag would always show; ShowTrialNotification only passes days listed
            // above.
            return true;
        }

        public bool CanWaitForIdle
        {
            get { return false; }
        }

        /// <summary>
        /// Being virtual, it can be overridden to replace the window; the view model receives the
        /// trial data and usage statistics.
        /// </summary>
        protected virtual void ShowNotificationWindow()
        {
            var model = new Notifications.TrialMessageViewModel(_trialData, _usageStatistics);
            var notificationWindow = new Notifications.TrialNotificationWindow(model);
            notificationWindow.Show();
        }
    }
}
