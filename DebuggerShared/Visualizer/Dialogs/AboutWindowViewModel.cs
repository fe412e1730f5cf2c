/*
 * Exposes licence, subscription and trial facts for the about dialog, each read live from the
 * trial data passed in, so every getter reflects that object at the moment it is read. Several
 * properties combine flags so the view can show one state, such as licensed, in trial or trial
 * expired. The login or logout caption is plain settable text with change notification, set from
 * the login state when the view model is built.
 */
using Microsoft.VisualStudio.Shell.Interop;
using System;
using System.Globalization;
using System.Security.Cryptography;
using System.Windows;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Helpers;
using DebuggerShared.Helpers.License;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Services.Usage;
using DebuggerShared.Visualizer.Dialogs;
using DebuggerShared.Visualizer.Dialogs.Options;
using SolvaVex.Infrastructure.Common;

namespace DebuggerShared.Visualizer.Dialogs
{
    public class AboutWindowViewModel : global::DebuggerShared.Services.ObservableObject
    {
        private readonly ITrialData _trialData;
        private readonly IUsageStatisticsProvider _usageStatisticsProvider;
        private string _loginLogoutText;

        public string LoginLogoutText
        {
            get { return _loginLogoutText; }
            set
            {
                _loginLogoutText = value;
                RaisePropertyChanged("LoginLogoutText");
            }
        }

        internal ITrialData TrialData => _trialData;

        internal AboutWindowViewModel(ITrialData trialData, IUsageStatisticsProvider usageStatisticsProvider)
        {
            _trialData = trialData;
            _usageStatisticsProvider = usageStatisticsProvider;
            LoginLogoutText = IsLoggedIn ? "Logout" : "Login";
        }

        public IUsageStatisticsProvider UsageStatisticsProvider => _usageStatisticsProvider;

        public string Version => Consts.VersionNumeric;

        /// <summary>
        /// A licence overrides trial status even while the trial period is still running.
        /// </summary>
        public bool IsTrial => !IsLicensed && _trialData.IsInTrial;

        public bool IsLicensed => _trialData.LicenseData.IsLicensed;
        public bool IsLoggedIn => _trialData.LicenseData.IsLoggedIn;

        public string RenewSubscriptionUrl
        {
            get
            {
                // Inserts the licensed email as the query value of the renewal address.
                string receipt = string.Format("http://{0}/CustomerPortal/#/subscription/mgmt?email={1}",
                                               "product.example", _trialData.LicenseData.LicensedEmail);
                return receipt;
            }
        }

        public string LicensedUserName => _trialData.LicenseData.LicensedUserName;

        /// <summary>
        /// True only for a logged-in user with a subscription end date present; the date itself is
        /// not compared with today.
        /// </summary>
        public bool SubscriptionIsGoingToExpire => IsLoggedIn && !string.IsNullOrEmpty(SubscriptionEndDate);

        public bool LicenseKeyHasExpiry => _trialData.LicenseData.LicenseKeyEndDate.HasValue;

        public string LicenseKeyExpiryWarning
        {
            get
            {
                if (_trialData.LicenseData.LicenseKeyEndDate == null)
                {
                    return string.Empty;
                }

                // Compared against the current UTC time, so the message reads will expire or has
                // expired, followed by the date as a long date in the invariant culture.
                var expireText = (_trialData.LicenseData.LicenseKeyEndDate > DateTime.UtcNow)
                                     ? "will expire"
                                     : "has expired";

                return string.Format("Your license key {0} on {1}",
                                     expireText,
                                     _trialData.LicenseData.LicenseKeyEndDate.Value.ToString("D", CultureInfo.InvariantCulture));
            }
        }

        public bool IsRegisteredOffline => _trialData.LicenseData.IsLicensedOffline;

        public string SubscriptionEndDate
        {
            get
            {
                var endDate = _trialData.LicenseData.SubscriptionEndDate;
                // Parsed and reformatted as a long date in the current culture; empty or null
                // input yields null, which SubscriptionIsGoingToExpire relies on.
                return !string.IsNullOrEmpty(endDate) ? DateTime.Parse(endDate).ToString("D") : null;
            }
        }

        /// <summary>
        /// Shifted by one for display, so a raw value of 0 shows as day 1.
        /// </summary>
        public int DayInTrial => _trialData.DayInTrial + 1;

        public int TotalDaysInTrial => _trialData.TotalDaysInTrial;

        /// <summary>
        /// An expired early access build takes precedence, so the two expired states are never both
        /// true.
        /// </summary>
        public bool IsTrialExpired => _trialData.IsExpired && !IsEarlyAccessBuildExpired;

        public bool IsEarlyAccessBuildExpired => _trialData.IsEarlyAccessBuildExpired;

        public bool IsTrialOrExpired => IsTrial || IsTrialExpired;
    }
}
