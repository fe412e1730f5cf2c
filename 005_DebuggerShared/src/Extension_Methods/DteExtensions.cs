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
    }
}
