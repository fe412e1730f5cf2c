/*
 * The licence as the screens see it: an offline licence file or an online login, who holds it
 * and until when.
 */
using System;

namespace DebuggerShared.Helpers.License
{
    public interface ILicenseData
    {
        bool IsLicensed { get; }

        bool IsLoggedIn { get; }

        bool IsLicensedOffline { get; }

        DateTime? LicenseKeyEndDate { get; }

        string LicensedEmail { get; }

        string LicensedUserName { get; }

        string SubscriptionEndDate { get; }

        bool Logout();
    }
}
