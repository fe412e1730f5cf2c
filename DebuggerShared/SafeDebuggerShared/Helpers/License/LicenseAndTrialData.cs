/*
 * Keeps one shared view of the user's trial, offline license file and online login state. Each
 * property is worked out when it is read, from three sources: a trial expiry date kept in
 * settings, a license file that is validated lazily and cached, and login flags set by
 * CheckLoggedInOnStartup, LoginAsync and Logout. State changes raise PropertyChanged with the
 * names "IsLicensed", "IsLoggedIn" and "IsLoggedInAndLicensed". The constructor stores itself in a
 * static field, and the static InvalidateLicense and the validator's invalidation callback act on
 * that stored instance.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using DebuggerShared;
using DebuggerShared.Helpers.License;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Services.License.Impl;
using DebuggerShared.Services.License.Infra;
using DebuggerShared.UI;
using JetBrains.Annotations;
using SolvaVex.Infrastructure.Common;
using SolvaVex.Infrastructure.Common.Services;
using Rhino.Licensing;

namespace SafeDebuggerShared.Helpers.License
{
    /// <summary>
    /// Exported to MEF as ITrialData with a shared creation policy, so one container hands out a
    /// single instance.
    /// </summary>
    [Export(typeof(ITrialData))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class LicenseAndTrialData : ITrialData, INotifyPropertyChanged, ILicenseData
    {
        /// <summary>
        /// Returns the most recently constructed instance. If none exists yet, it builds a new one,
        /// and that constructor stores itself in _instance.
        /// </summary>
        [Obsolete("Use injected ITrialData or ILicenseData instead!")]
        public static LicenseAndTrialData Instance { get { return _instance ?? new LicenseAndTrialData(); } }
        private static LicenseAndTrialData _instance;
        /// <summary>
        /// RSA public key in XML form, handed to the validator to check the license file's
        /// signature.
        /// </summary>
        private const string publicKey = "<RSAKeyValue><Modulus>pCdjAmGqK4FltiRiXEMYRQN2w9UdMwDHgM0RUS4xbaMgAx3+pFfQ+e/OLV04DH9KhBfUPEImw6rsTFY+IqUqQguGWucx41qpAdQyyUckPF8Y1dFeC10u0t1b0R9uWbBMpnCD2SRw8G3BXgiI9e4HHMPUWsVVUfZ360iMf0SMtx8=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";
        private readonly LicenseValidator _licenseValidator;
        private readonly LicensingClient _licenseClient;
        private readonly LicensingConfig _licenseConfig;
        public string MachineId { get { return _licenseConfig.MachineId; } }
        /// <summary>
        /// Starts as an empty delegate so every raise below can call it without a null check.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = delegate(object a, PropertyChangedEventArgs b) { };
        /// <summary>
        /// Static and shared by all instances; each constructor overwrites it with the value from
        /// settings.
        /// </summary>
        private static DateTime _trialExpireDate;

        public LicenseAndTrialData()
        {
            _licenseConfig = new LicensingConfig();
            _licenseClient = new LicensingClient(_licenseConfig, new LicenseWebRequest(), new SecureRandom());
            try
            {
                // The trial date is reset to 28 days from today in three cases: it was never set,
                // the reset flag is unset, or the stored date is earlier than the fixed cutoff.
                if (!ElviRioSettings.Default.IsTrialExpireDateSet || !ElviRioSettings.Default.TrialWasReset || ElviRioSettings.Default.TrialExpireDate < new DateTime(2017, 3, 7))
                {
                    ElviRioSettings.Default.TrialExpireDate = DateTime.Today.AddDays(28);
                    ElviRioSettings.Default.IsTrialExpireDateSet = true;
                    ElviRioSettings.Default.TrialWasReset = true;
                    ElviRioSettings.Default.IsLicenseReminderOn = true;
                    // Saving makes later constructions read the same date, so the trial counts
                    // down instead of starting over.
                    ElviRioSettings.Default.Save();
                }

                _trialExpireDate = ElviRioSettings.Default.TrialExpireDate;

                // Any exception in this block is only logged and construction carries on.
                _licenseValidator = new LicenseValidator(publicKey, Consts.LicenseFile);
                _licenseValidator.LicenseInvalidated += OnLicenseInvalidated;
            }
            catch (Exception e)
            {
                ErrorNotificationLogger.LogException(e);
            }
            // Assigned even when the block above failed, so Instance and InvalidateLicense still
            // reach this object.
            _instance = this;
        }

        /// <summary>
        /// The invalidation type is ignored; every kind of invalidation removes the license file.
        /// </summary>
        private static void OnLicenseInvalidated(InvalidationType obj)
        {
            InvalidateLicense();
        }
        [UsedImplicitly]
        public int DayInTrial
        {
            get
            {
                // Both dates fall at midnight, so Days is a whole count. With expiry 28 days ahead
                // this gives 28 - 28 = 0; with 10 days left it gives 18; after expiry it exceeds
                // 28.
                TimeSpan timeSpan = _trialExpireDate - DateTime.Today;
                var dayInTrial = 28 - timeSpan.Days;
                return dayInTrial;
            }
        }

        [UsedImplicitly]
        public int TotalDaysInTrial
        {
            get { return 28; }
        }

        public bool IsInTrial
        {
            get
            {
                // The trial only counts while the expiry is still in the future and at most 90
                // days away. A date 120 days ahead is therefore not in trial.
                bool isTrailExpirationDateInRange = (_trialExpireDate - DateTime.Today).TotalDays <= 90;
                return DateTime.Today < _trialExpireDate && isTrailExpirationDateInRange;
            }
        }

        ILicenseData ITrialData.LicenseData
        {
            get { return this; }
        }

        public bool IsEarlyAccessBuildExpired
        {
            get
            {
                // Always false here.
                return false;
            }
        }

        [UsedImplicitly]
        public bool IsExpired
        {
            get
            {
                // Expired means neither in trial nor licensed. Reading IsLicensed may validate the
                // license file.
                return !IsInTrial && !IsLicensed;
            }
        }

        [UsedImplicitly]
        public string LicensedUserName
        {
            get
            {
                // The offline license is checked first. IsLicensedOffline is also true when a
                // license file was found expired, so the validator's name is returned in that case
                // too.
                if (IsLicensedOffline) return _licenseValidator.Name;
                if (IsLicensedOnline)
                {
                    // Builds "First Last", then appends " (Org)" only when the organization name
                    // is non-empty.
                    var name = _licenseConfig.FirstName + " " + _licenseConfig.LastName;
                    if (!String.IsNullOrEmpty(_licenseConfig.OrganizationName)) name += " (" + _licenseConfig.OrganizationName + ")";
                    return name;
                }
                return null;
            }
        }

        public string LicensedEmail
        {
            get { return _licenseConfig.Email; }
        }

        private bool _isLoggedIn;

        public bool IsLoggedIn
        {
            get { return _isLoggedIn; }
            // Raises the change on every set, even when the value does not change.
            set { _isLoggedIn = value; PropertyChanged(this, new PropertyChangedEventArgs("IsLoggedIn")); }
        }

        public string SubscriptionEndDate
        {
            get { return _licenseConfig.SubscriptionEndDate; }
        }

        public string AuthorizationReachedLimitMessage
        {
            // Fills the host into {0} and the organization id into {1}, which appears twice in the
            // link.
            get { return string.Format(AuthorizationReachedLimitMessageFormat, "licensing-portal.example", _licenseConfig.OrganizationId); }
        }

        public bool IsLicensed
        {
            // The offline check runs first and may read or delete the license file and raise
            // "IsLicensed".
            get { return CheckOfflineLicenseKey() || IsLoggedInAndLicensed; }
        }

        public bool IsLicensedOnline
        {
            // True whenever the user is logged in, including a login whose result was
            // NoSubscription or NoAuthorization.
            get { return IsLoggedInAndLicensed || IsLoggedIn; }
        }

        public bool IsLicensedOffline
        {
            // Also true after an expired license file was found, because that path records its
            // expiry date.
            get { return CheckOfflineLicenseKey() || LicenseKeyEndDate != null; }
        }

        /// <summary>
        /// Caches a successful validation. Once true, the file is not read again until
        /// InvalidateLicense clears the flag.
        /// </summary>
        private bool _hasValidLicense;

        private static string AuthorizationReachedLimitMessageFormat
        {
            get
            {
                return "You have reached the limit of computers you are authorized to use SolvaVex on." + Environment.NewLine +
                        "To use SolvaVex on this computer, please <a href=\"http://{0}/CustomerPortal?redirectUrl=subscription/{1}/authorization#/subscription/{1}/authorization\">de-authorize another computer.</a>";
            }
        }

        private bool CheckOfflineLicenseKey()
        {
            // Returns the cached true at once. When no file exists it returns false without
            // validating.
            if (_hasValidLicense || !File.Exists(Consts.LicenseFile)) return _hasValidLicense;
            try
            {
                // Throws for an expired or missing license. On success the end date is recorded
                // and listeners are told that "IsLicensed" changed.
                _licenseValidator.AssertValidLicense();
                _hasValidLicense = true;
                LicenseKeyEndDate = _licenseValidator.ExpirationDate;
                PropertyChanged(this, new PropertyChangedEventArgs("IsLicensed"));
            }
            catch (LicenseExpiredException e)
            {
                Logger.SolvaVex.Warn("License expired. " + e);
                // The end date is kept but _hasValidLicense stays false, so the next call
                // validates the file again.
                LicenseKeyEndDate = e.Expiration;
            }
            catch (LicenseNotFoundException e)
            {
                Logger.SolvaVex.Warn("Failed to validate license: " + e, e);
                // Deleting the file makes later calls stop at File.Exists. Exceptions of other
                // types are not caught here and reach the caller.
                File.Delete(Consts.LicenseFile);
            }
            return _hasValidLicense;
        }

        /// <summary>
        /// Set by the offline check and cleared by InvalidateLicense; null means no license file
        /// end date is known.
        /// </summary>
        public DateTime? LicenseKeyEndDate { get; set; }
        private bool _isLoggedInAndLicensed;

        public bool IsLoggedInAndLicensed
        {
            get { return _isLoggedInAndLicensed; }
            set {
                // Setting true also sets IsLoggedIn. Setting false leaves IsLoggedIn unchanged,
                // which is why Logout clears both.
                if (value)
                {
                    IsLoggedIn = true;
                }
                _isLoggedInAndLicensed = value;
                PropertyChanged(this, new PropertyChangedEventArgs("IsLoggedInAndLicensed"));
            }
        }

        /// <summary>
        /// Acts on the shared Instance rather than on the object that owns the validator that
        /// fired.
        /// </summary>
        internal static void InvalidateLicense()
        {
            try
            {
                File.Delete(Consts.LicenseFile);
                // If the delete throws, the end date is not cleared, but the finally block still
                // drops the cache and notifies listeners.
                Instance.LicenseKeyEndDate = null;
            }
            catch (Exception e)
            {
                Logger.SolvaVex.Warn("Unable to delete license file " + e, e);
            }
            finally
            {
                // Always clears the cached validity, so the next IsLicensed read validates the
                // file again.
                Instance._hasValidLicense = false;
                Instance.PropertyChanged(Instance, new PropertyChangedEventArgs("IsLicensed"));
            }
        }

        /// <summary>
        /// async void: the caller cannot await this or observe failures. Every exception is caught
        /// and logged, and the result is reported only through the login flags.
        /// </summary>
        public async void CheckLoggedInOnStartup()
        {
            try
            {
                Logger.SolvaVex.Info(string.Format("Checking license details for email: {0}.", _licenseConfig.Email));

                var result = await _licenseClient.Check();

                switch (result)
                {
                    case LoginAndCheckAuthorizationResult.AuthorizationOk:
                        IsLoggedInAndLicensed = true;
                        Logger.SolvaVex.Info("User is logged in and licensed to use SolvaVex.");
                        break;

                    // A failed login leaves all flags unchanged.
                    case LoginAndCheckAuthorizationResult.LoginFailed:
                        Logger.SolvaVex.Info("User is not logged into SolvaVex, or does not have a valid SolvaVex account.");
                        break;

                    case LoginAndCheckAuthorizationResult.NoSubscription:
                        IsLoggedIn = true;
                        Logger.SolvaVex.Info("User is logged in, but does not have an active SolvaVex license.");
                        break;

                    case LoginAndCheckAuthorizationResult.NoAuthorization:
                        IsLoggedIn = true;
                        Logger.SolvaVex.Info("User reached maximum allowed authorizations.");
                        // Shows the HTML message whose link lets the user de-authorize another
                        // computer.
                        SolvaVexMessageBoxWindow.ShowHtml("Login Failed", AuthorizationReachedLimitMessage);
                        break;
                }
            }
            catch (Exception e)
            {
                Logger.SolvaVex.Info("Login failed with exception ");
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("error in check subscription", e);
            }
        }

        public async Task<LoginAndCheckAuthorizationResult> LoginAsync(string email, string password, CancellationToken cancellationToken)
        {
            // The email is stored before the attempt, so it stays even when the login fails or is
            // cancelled.
            _licenseConfig.Email = email;
            // Cancellation is checked before the request starts, and the token is also passed down
            // to the request.
            cancellationToken.ThrowIfCancellationRequested();
            var result = await _licenseClient.PerformInitialLoginAndCheck(email, password, cancellationToken);

            // Only AuthorizationOk changes state here. Unlike the startup check, NoSubscription and
            // NoAuthorization leave IsLoggedInAndLicensed as it was.
            if (result == LoginAndCheckAuthorizationResult.AuthorizationOk)
            {
                IsLoggedInAndLicensed = true;
            }

            return result;
        }

        public bool Logout()
        {
            try
            {
                // If Reset throws, both flags keep their values and the method returns false.
                _licenseConfig.Reset();
                IsLoggedIn = false;
                // Each flag raises its own change notification, IsLoggedIn first.
                IsLoggedInAndLicensed = false;

                return true;
            }
            catch (Exception e)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Reset license config failed", e);
                return false;
            }
        }
    }
}
