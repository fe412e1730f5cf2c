/*
 * MEF-exported, shared provider that finds a Windows Phone SDK's reference assemblies folder by
 * reading a path from HKEY_LOCAL_MACHINE under the SDK's version key.
 */
using System;
using System.ComponentModel.Composition;
using System.IO;
using Microsoft.Win32;

namespace DebuggerShared.Visualizer.Controller.ModuleResolver
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class WindowsPhone8ReferenceAssembliesProvider : IWindowsPhoneReferenceAssembliesProvider
    {
        public bool TryGetWindowsPhoneSdkLocation(WindowsPhoneSdk sdk, out DirectoryInfo location)
        {
            // The empty value name reads the key's default value.
            return GetDirectoryFromRegistry($@"SOFTWARE\Microsoft\Microsoft SDKs\WindowsPhone\{sdk.GetVersion()}\Framework Reference Assemblies", "", out location);
        }

        public static bool GetDirectoryFromRegistry(string path, string key, out DirectoryInfo location)
        {
            using (var softwareKey = Registry.LocalMachine.OpenSubKey(path))
            {
                // A missing key gives null here; a missing, non-string or blank value also ends in
                // false with location null. The folder itself is not checked for existence.
                var value = softwareKey?.GetValue(key) as string;

                if (!String.IsNullOrWhiteSpace(value))
                {
                    location = new DirectoryInfo(value);
                    return true;
                }
            }

            location = null;
            return false;
        }
    }
}
