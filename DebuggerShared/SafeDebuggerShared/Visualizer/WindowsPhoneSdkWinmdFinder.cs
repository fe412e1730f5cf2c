/*
 * Locates the Windows.winmd metadata file for a Windows Phone SDK by reading the SDK's
 * "InstallationFolder" from the registry. Silverlight SDKs use the Windows Phone key and a
 * "Windows Metadata" subfolder; other SDKs use the Windows SDKs key and a References path. It
 * returns null when the key is missing or any error occurs.
 */
using System;
using System.ComponentModel.Composition;
using System.IO;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Visualizer.Controller.ModuleResolver;

namespace SafeDebuggerShared.Visualizer
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class WindowsPhoneSdkWinmdFinder
    {
        /// <summary>
        /// {0} is filled with sdk.GetVersion().
        /// </summary>
        private const string CommonKeyFormat = @"SOFTWARE\Microsoft\Microsoft SDKs\Windows\{0}\";
        private const string SilverlightKeyFormat = @"SOFTWARE\Microsoft\Microsoft SDKs\Windows Phone\{0}\";

        public string GetPhoneWinmdFile(WindowsPhoneSdk sdk)
        {
            try
            {
                DirectoryInfo sdkLocation;
                var isInstallFolderFound = WindowsPhone8ReferenceAssembliesProvider.GetDirectoryFromRegistry(
                    string.Format((sdk.IsSilverlight() ? SilverlightKeyFormat : CommonKeyFormat), sdk.GetVersion()), "InstallationFolder", out sdkLocation);
                // A missing registry value gives null rather than a path.
                if (!isInstallFolderFound)
                    return null;

                // Builds the path without checking that the file exists.
                return sdk.IsSilverlight() ? Path.Combine(sdkLocation.FullName, @"Windows Metadata\Windows.winmd") : Path.Combine(sdkLocation.FullName, @"References\CommonConfiguration\Neutral\Windows.winmd");
            }
            catch (Exception e)
            {
                // The error is logged without showing UI, and null tells the caller that no file
                // was found.
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Couldn't load Winmds for Windows Phone 8.? application", e);
                return null;
            }
        }
    }
}
