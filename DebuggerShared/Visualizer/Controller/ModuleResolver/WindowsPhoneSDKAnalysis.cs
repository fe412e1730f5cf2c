/*
 * Works out which Windows Phone SDK a debugged process targets. The answer is Unknown unless the
 * process runs under the Windows Phone 8 debug engine and one of the possible startup projects has
 * a Windows Phone or Windows Phone 8.1 flavor. The first such project's TargetFrameworkMoniker is
 * parsed into a name and a version and mapped to one of four SDK values. Anything unmapped is
 * logged and reported as Unknown.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using static DebuggerShared.Package.VisualizerShared;
using DebuggerShared.ProjectModel;
using DebuggerShared.Services.ErrorNotification;
using EnvDTE;
using EnvDTE90;
using static SolvaVex.Infrastructure.Common.Consts;
using SafeDebuggerShared.Visualizer.Controller;

namespace DebuggerShared.Visualizer.Controller.ModuleResolver
{
    public static class WindowsPhoneSDKAnalysis
    {
        public static WindowsPhoneSdk GetWindowsPhoneSdk(DebugProcess process)
        {
            if (!process.UsesDebugEngine(DebugEngineGuids.WindowsPhone8))
            {
                return WindowsPhoneSdk.Unknown;
            }

            // Only the first matching startup project is examined, in the order the controller
            // returns them.
            var startupProject = Package.VisualizerShared.DebugController.GetAllPossibleStartupProjects().FirstOrDefault(IsWindowsPhoneProject);
            if (startupProject == null)
            {
                return WindowsPhoneSdk.Unknown;
            }
            return TryGetWindowsPhoneSdk(startupProject);
        }

        private static bool IsWindowsPhoneProject(Project project)
        {
            return project.IsProjectFlavor<WindowsPhoneProjectFlavor>() ||
                   project.IsProjectFlavor<WindowsPhone81ProjectFlavor>();
        }

        private static WindowsPhoneSdk TryGetWindowsPhoneSdk(Project project)
        {
            var projectMoniker = project.TryGetProperty("TargetFrameworkMoniker");
            // Any exception while reading Value here yields Unknown.
            try
            {
                if (projectMoniker == null || projectMoniker.Value == null)
                {
                    return WindowsPhoneSdk.Unknown;
                }
            }
            catch (Exception)
            {
                return WindowsPhoneSdk.Unknown;
            }

            ProjectMoniker moniker;
            // Example: "WindowsPhoneApp,Version=v8.1" maps to Sdk81 and
            // "WindowsPhone,Version=v8.0" maps to SilverlightSdk80. Versions are compared as exact
            // strings, so "v8.10" falls through.
            if (ProjectMoniker.TryParse(projectMoniker.Value.ToString(), out moniker))
            {
                if (moniker.Name == "WindowsPhoneApp")
                {
                    if (moniker.Version == "v8.0")
                    {
                        return WindowsPhoneSdk.Sdk80;
                    }
                    if (moniker.Version == "v8.1")
                    {
                        return WindowsPhoneSdk.Sdk81;
                    }
                }
                if (moniker.Name == "WindowsPhone")
                {
                    if (moniker.Version == "v8.0")
                    {
                        return WindowsPhoneSdk.SilverlightSdk80;
                    }
                    if (moniker.Version == "v8.1")
                    {
                        return WindowsPhoneSdk.SilverlightSdk81;
                    }
                }
            }

            // Reached when the moniker does not parse or matches no SDK; the log records it
            // without showing the error UI.
            var guids = string.Join(";", project.GetProjectGuids());
            ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI($"Unable to determine Windows Phone project type. ProjectMoniker={projectMoniker.Value}, Project guid(s): {guids}");

            return WindowsPhoneSdk.Unknown;
        }

        private class ProjectMoniker
        {
            private ProjectMoniker(string name, string version)
            {
                Name = name;
                Version = version;
            }

            public string Name { get; private set; }
            public string Version { get; private set; }

            public static bool TryParse(string s, out ProjectMoniker result)
            {
                // The pattern is not anchored and Version takes the rest of the string.
                // ".NETFramework,Version=v4.5" gives the name "NETFramework" and the version
                // "v4.5". "WindowsPhone,Version=v8.0,Profile=X" gives the version
                // "v8.0,Profile=X", which matches no SDK.
                var regex = @"(?<ProjectType>\w+),Version=(?<Version>.*)";
                var match = Regex.Match(s, regex);

                if (!match.Success)
                {
                    result = null;
                    return false;
                }

                result = new ProjectMoniker(match.Groups["ProjectType"].Value, match.Groups["Version"].Value);
                return true;
            }
        }
    }
}
