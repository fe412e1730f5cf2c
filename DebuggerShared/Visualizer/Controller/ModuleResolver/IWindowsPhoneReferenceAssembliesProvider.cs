/*
 * Try-pattern lookup of a Windows Phone SDK folder, chosen by WindowsPhoneSdk, where Unknown is 0.
 */
using System.IO;

namespace DebuggerShared.Visualizer.Controller.ModuleResolver
{
    public interface IWindowsPhoneReferenceAssembliesProvider
    {
        bool TryGetWindowsPhoneSdkLocation(WindowsPhoneSdk sdk, out DirectoryInfo location);
    }

    public enum WindowsPhoneSdk
    {
        Unknown,
        Sdk80,
        SilverlightSdk80,
        Sdk81,
        SilverlightSdk81
    }
}
