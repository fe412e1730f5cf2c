/*
 * Feature flags that combine a named boolean user setting with the licence state; each subclass
 * supplies only its setting name.
 */
using System.Diagnostics.CodeAnalysis;

namespace DebuggerShared.Services
{
    /// <summary>
    /// This class is the base class for all premium features.
    /// It calculates the feature enabled state by looking at license state and settings (what the user enable / disabled).
    /// Every premium feature need to inherit from it.
    /// </summary>
    public abstract class FeatureToggle
    {
        private readonly string _settingName;
        private readonly bool _isFreeFeature;

        public static bool IsRunningLiteVersion
        {
            get
            {
                return false;
            }
        }

        protected FeatureToggle(string settingName, bool isFreeFeature = false)
        {
            _settingName = settingName;
            _isFreeFeature = isFreeFeature;
        }

        public bool IsEnabled
        {
            get
            {
                // The setting is checked first, so a switched-off feature never touches the
                // licence data; the unboxing cast throws if the stored value is not a bool.
                if (!(bool)ElviRioSettings.Default[_settingName])
                {
                    return false;
                }
                var licenseData = SafeDebuggerShared.Helpers.License.LicenseAndTrialData.Instance;
                // With the setting on, the feature is enabled exactly when the licence has not
                // expired.
                return (!licenseData.IsExpired);
            }
        }
    }

    public class LINQFeatureToggle : FeatureToggle
    {
        /// <summary>
        /// Each toggle passes its settings key; these three keep the default of not being a free
        /// feature.
        /// </summary>
        public LINQFeatureToggle() : base("IsElviRioLinqEnabled")
        {
        }
    }

    public class QuickWatchFeatureToggle : FeatureToggle
    {
        public QuickWatchFeatureToggle() : base("IsElviRioQuickWatchEnabled")
        {
        }
    }

    public class MarginItemsFeatureToggle : FeatureToggle
    {
        public MarginItemsFeatureToggle() : base("IsContextActionsEnabled")
        {
        }
    }
}
