/*
 * Gathers a fixed set of diagnostic key/value pairs about the editor and the machine on first
 * request and exposes them as an immutable dictionary and as formatted text. The dictionary is
 * built once from the editor's DTE object, the registry, the OS and the host process's main
 * module, and the text form is then built from that dictionary and reused. Each helper turns its
 * own failure into a message string, so one bad source does not stop the others. Because the
 * DTE-based helpers must run on the UI thread, so must the first call to GetMachineDetails or
 * AllDetails.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Diagnostics;
using Process = System.Diagnostics.Process;
using System.Text;
using Microsoft.Win32;
using DebuggerShared;
using DebuggerShared.Helpers;
using DebuggerShared.Services;
using EnvDTE;
using JetBrains.Annotations;
using SolvaVex.Infrastructure.Common;
using SolvaVex.Infrastructure.Common.Services;

/// <summary>
/// SolvaVex logs helpers to determine machine-related details (VS version, service pack, addins, locale ID etc.)
/// </summary>
internal static class MachineDetails
{
    /// <summary>
    /// Created once when the class is initialized, so every report from this process shows the same
    /// session id.
    /// </summary>
    internal static readonly Guid SessionId = Guid.NewGuid();
    /// <summary>
    /// Formatted text behind AllDetails; null until it is first read.
    /// </summary>
    private static string _machineDetails;

    /// <summary>
    /// Lazy with default thread safety runs this factory once, so the DTE, registry and add-in
    /// queries happen on the first caller's thread and never again; if the factory throws, that
    /// exception is cached and rethrown on every later read.
    /// </summary>
    private static readonly Lazy<IImmutableDictionary<string, string>> _machineDetailsLazy =
        new Lazy<IImmutableDictionary<string, string>>(
            () => new Dictionary<string, string>
            {
                { "SolvaVex version", Consts.VersionNumeric },
                { "Session ID", SessionId.ToString() },
                { "Product ID", ElviRioSettings.Default.ElviRioIdentifier.ToString() },
                { "Visual Studio version", $"{VisualStudioServices.Dte.Version} ({GetDevEnvVersion()})" },
                { "Visual Studio edition", VisualStudioServices.Dte.Edition },
                { "Visual Studio service pack", GetServicePack() },
                { "Windows version", Environment.OSVersion.ToString() },
                { "Is 64bit", WindowsArchitecture.Is64Bit().ToString() },
                { "Locale ID", GetVsLocaleId() },
                { "Installed addins", GetAddIns().Trim() },
            }.ToImmutableDictionary()
        );

    /// <summary>
    /// Read during static initialization, before any details are requested; it may be null, and
    /// then GetDevEnvVersion returns a message and GetProductVersion returns null.
    /// </summary>
    private static readonly FileVersionInfo _vsVersion = GetVisualStudioExactVersion();

    /// <summary>
    /// get the complete set of details - cached copy most of the time
    /// </summary>
    public static string AllDetails
    {
        get
        {
            // There is no lock around this check, so two threads can both build the string; both
            // read the same cached dictionary and produce the same text, and the last write is
            // kept.
            if (_machineDetails == null)
            {
                var builder = new StringBuilder();

                foreach (var keyValuePair in GetMachineDetails())
                {
                    // Each pair becomes one line such as "Is 64bit: True"; the order follows the
                    // immutable dictionary's hashing, not the order of the initializer above.
                    builder.AppendLine($"{keyValuePair.Key}: {keyValuePair.Value}");
                }

                _machineDetails = builder.ToString();
            }
            return _machineDetails;
        }
    }

    /// <summary>
    /// cached copy of machine details
    /// </summary>
    public static IImmutableDictionary<string, string> GetMachineDetails()
    {
        return _machineDetailsLazy.Value;
    }

    /// <summary>
    /// must not be accessed from the background! will crash!
    /// </summary>
    private static string GetVsLocaleId()
    {
        try
        {
            int localeId = VisualStudioServices.Dte.LocaleID;
            return localeId.ToString();
        }
        catch (Exception exception)
        {
            return "Failed to get locale: " + exception.Message;
        }
    }

    /// <summary>
    /// must not be accessed from the background! will crash!
    /// </summary>
    private static string GetServicePack()
    {
        string servicePack = "";

        try
        {
            // The key path uses the DTE version string; GetValue returns the "Unknown" default
            // when only the value is missing, but null when the key itself does not exist, which
            // makes ToString throw and routes into the catch.
            servicePack = Registry.GetValue(
                $@"HKEY_LOCAL_MACHINE\Software\Microsoft\DevDiv\VS\Servicing\{VisualStudioServices.Dte.Version}\",
                "SP",
                "Unknown"
            ).ToString();
        }
        catch (Exception exception)
        {
            var message = "Failed to get servicepack: " + exception.Message;
            servicePack = message;
            Logger.SolvaVex.Warn(message);
        }

        return servicePack;
    }

    /// <summary>
    /// must not be accessed from the background! will crash!
    /// </summary>
    private static string GetAddIns()
    {
        var s = string.Empty;
        // Editors with major version 14 or higher skip the DTE add-in query and return a fixed
        // note.
        if (VisualStudioServices.GetVisualStudioVersion().Major >= 14)
        {
            s = "VS2015 or higher - so there are no addins!";
            return s;
        }

        var builder = new StringBuilder(s);

        try
        {
            AddIns addins = VisualStudioServices.Dte.AddIns;
            if (addins == null)
            {
                // A null collection is taken to mean the editor is shutting down and is reported
                // as text rather than as an exception.
                return "Shutdown in progress - can't fetch AddIns";
            }

            foreach (AddIn addin in addins)
            {
                try
                {
                    // Each add-in adds one tab-indented line; the caller trims the outer
                    // whitespace of the whole block.
                    builder.AppendLine($"\tAddin name: {addin.Name}. Loaded: {addin.Connected}");
                }
                catch (Exception)
                {
                    // A failing add-in adds an error line, and the loop goes on with the rest.
                    builder.AppendLine("\tERROR - Retrieval of addin details failed. List might be incomplete");
                    Logger.SolvaVex.Warn("\tERROR - Retrieval of addin details failed. List might be incomplete");
                }
            }
        }
        catch (Exception exception)
        {
            var message = "\tFailed to get add-ins: " + exception.Message;
            // A failure of the collection itself discards the lines gathered so far, leaving only
            // the error message.
            builder = new StringBuilder(message);
            Logger.SolvaVex.Warn(message);
        }

        return builder.ToString();
    }

    private static string GetDevEnvVersion()
    {
        if (_vsVersion == null)
        {
            return "Could not be determined.";
        }
        return _vsVersion.FileVersion;
    }

    /// <summary>
    /// Converts a FileVersionInfo to a System.Version using all four of it's parts.
    /// </summary>
    private static Version ToProductVersion(this FileVersionInfo fileVersion)
    {
        return fileVersion == null ?
            null : new Version(fileVersion.ProductMajorPart, fileVersion.ProductMinorPart, fileVersion.ProductBuildPart, fileVersion.ProductPrivatePart);
    }

    /// <summary>
    /// Exposes the underlying ProductVersion of devenv.exe without it's build number.
    /// </summary>
    public static Version GetProductVersion()
    {
        return _vsVersion.ToProductVersion();
    }

    [CanBeNull]
    private static FileVersionInfo GetVisualStudioExactVersion()
    {
        try
        {
            // Reads the version resource of the host process's main executable; access errors are
            // logged and give null.
            return Process.GetCurrentProcess().MainModule.FileVersionInfo;
        }
        catch (Exception exception)
        {
            var message = "Exception on getting devenv version: " + exception.Message;
            Logger.SolvaVex.WarnFormat(message);
            return null;
        }
    }
}
