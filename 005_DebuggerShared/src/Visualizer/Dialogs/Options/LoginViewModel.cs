using DebuggerShared.Helpers.License;

namespace DebuggerShared.Visualizer.Dialogs.Options
{
    /// <summary>
    /// Data context of the login dialog: the licence data the dialog logs in to.
    /// </summary>
    public class LoginViewModel : global::DebuggerShared.Services.ObservableObject
    {
        public LoginViewModel(ILicenseData licenseData)
        {
            LicenseData = licenseData;
        }

        public ILicenseData LicenseData { get; }
    }
}
