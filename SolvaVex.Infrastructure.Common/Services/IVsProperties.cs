/*
 * Exposes a version, two registry roots, a root suffix string and an IntelliTrace support check.
 */
namespace SolvaVex.Infrastructure.Common.Services
{
    using System;
    using Microsoft.Win32;

    public interface IVsProperties
    {
        Version Version { get; }

        RegistryKey ConfigRoot { get; }

        RegistryKey UserSettingsRoot { get; }

        string RootSuffix { get; }

        bool SupportsIntelliTrace();
    }
}
