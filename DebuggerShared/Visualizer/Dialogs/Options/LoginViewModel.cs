/*
 * Sends the dialog's e-mail and a caller-supplied password to the licence data's login and
 * publishes the outcome through Result, raising a change notification for each property so the
 * bound window can react. Result stays null until a login attempt finishes. Any failure of the
 * attempt ends as a LoginFailed result instead of an exception.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using DebuggerShared.Helpers.License;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Services.License.Infra;
using SafeDebuggerShared.Helpers.License;

namespace DebuggerShared.Visualizer.Dialogs.Options
{
    /// <summary>
    /// Data context of the login dialog: the licence data the dialog logs in to, the e-mail, and the
    /// answer of LicenseAndTrialData.LoginAsync (the password comes from the window's PasswordBox).
    /// </summary>
    public class LoginViewModel : global::DebuggerShared.Services.ObservableObject
    {
        private string _email;
        private LoginAndCheckAuthorizationResult? _result;

        public LoginViewModel(ILicenseData licenseData)
        {
            LicenseData = licenseData;
        }

        public ILicenseData LicenseData { get; }

        public string Email
        {
            get { return _email; }
            set { _email = value; RaisePropertyChanged(); }
        }

        public LoginAndCheckAuthorizationResult? Result
        {
            get { return _result; }
            private set { _result = value; RaisePropertyChanged(); }
        }

        public async Task LoginAsync(string password)
        {
            try
            {
                // LicenseData must be a LicenseAndTrialData. A failed cast throws inside the try
                // and is handled like a failed login. CancellationToken.None means the attempt
                // can't be cancelled from here.
                Result = await ((LicenseAndTrialData)LicenseData).LoginAsync(Email, password, CancellationToken.None);
            }
            catch (Exception e)
            {
                // The error is only logged, with no notification UI, so the dialog reports the
                // failure through Result alone.
                Result = LoginAndCheckAuthorizationResult.LoginFailed;
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Login failed", e);
            }
        }
    }
}
