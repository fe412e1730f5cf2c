/*
 * The trial as the screens and commands see it: the day count, whether it runs or has expired,
 * and the licence behind it. Exported by LicenseAndTrialData.
 */
using System.ComponentModel;

namespace DebuggerShared.Helpers.License
{
    public interface ITrialData : INotifyPropertyChanged
    {
        int TotalDaysInTrial { get; }

        int DayInTrial { get; }

        bool IsInTrial { get; }

        bool IsExpired { get; }

        bool IsEarlyAccessBuildExpired { get; }

        ILicenseData LicenseData { get; }
    }
}
