using DebuggerShared.Services;
using EnvDTE;
using JetBrains.Annotations;

namespace DebuggerShared.Extension_Methods
{
    public static class DteExtensions
    {
        /// <summary>
        /// The solution's project that holds the code file, or null when none does.
        /// </summary>
        [CanBeNull]
        public static Project GetContainingProject(this string codeFilePath)
        {
            return VisualStudioServices.Dte.Solution?.FindProjectItem(codeFilePath)?.ContainingProject;
        }

        /// <summary>
        /// The value of the property in the project's active configuration (e.g. "DefineConstants"),
        /// or null when the project has no such configuration property.
        /// </summary>
        [CanBeNull]
        public static string TryReadActiveConfigurationProperty(this Project project, string propertyName)
        {
            try
            {
                return project.ConfigurationManager?.ActiveConfiguration?.Properties?.Item(propertyName)?.Value as string;
            }
            catch (System.ArgumentException)
            {
                return null;
            }
            catch (System.Runtime.InteropServices.COMException)
            {
                return null;
            }
        }
    }
}
