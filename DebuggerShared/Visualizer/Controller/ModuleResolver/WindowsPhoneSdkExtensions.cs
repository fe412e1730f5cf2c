/*
 * Maps Windows Phone SDK values to a version string and a Silverlight test, treating each
 * Silverlight SDK like the plain SDK of the same version.
 */
namespace DebuggerShared.Visualizer.Controller.ModuleResolver
{
    public static class WindowsPhoneSdkExtensions
    {
        public static string GetVersion(this WindowsPhoneSdk sdk)
        {
            switch (sdk)
            {
                case WindowsPhoneSdk.Sdk80:
                case WindowsPhoneSdk.SilverlightSdk80:
                    return "v8.0";

                case WindowsPhoneSdk.Sdk81:
                case WindowsPhoneSdk.SilverlightSdk81:
                    return "v8.1";

                // Any other SDK value gives an empty string rather than an error.
                default:
                    return string.Empty;
            }
        }

        public static bool IsSilverlight(this WindowsPhoneSdk sdk)
        {
            return sdk == WindowsPhoneSdk.SilverlightSdk80 || sdk == WindowsPhoneSdk.SilverlightSdk81;
        }
    }
}
