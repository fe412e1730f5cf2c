using System;
using System.Collections.Generic;
using System.Linq;
using DebuggerShared.Services;
using EnvDTE;
using JetBrains.Annotations;
using Microsoft.VisualStudio;
using VisualStudioServices = DebuggerShared.Services.VisualStudioServices;
using Microsoft.VisualStudio.Shell.Interop;

namespace DebuggerShared.ProjectModel
{
    public static class ProjectExtensions
    {
        /// <summary>
        /// The project type GUIDs of the project (its flavors and its base type); none when the project
        /// doesn't tell them.
        /// </summary>
        public static IEnumerable<Guid> GetProjectGuids(this Project project)
        {
            IVsHierarchy hierarchy;
            string projectTypeGuids = null;
            if (ErrorHandler.Succeeded(VisualStudioServices.VsSolution.GetProjectOfUniqueName(project.UniqueName, out hierarchy)))
            {
                (hierarchy as IVsAggregatableProject)?.GetAggregateProjectTypeGuids(out projectTypeGuids);
            }
            return (projectTypeGuids ?? string.Empty)
                .Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(g => new Guid(g.Trim()));
        }

        public static bool IsProjectFlavor<TFlavor>(this Project project) where TFlavor : IProjectFlavor, new()
        {
            return project.GetProjectGuids().Contains(new TFlavor().Guid);
        }

        /// <summary>
        /// The project's property of that name, or null when it has none.
        /// </summary>
        [CanBeNull]
        public static Property TryGetProperty(this Project project, string propertyName)
        {
            try
            {
                return project.Properties?.Item(propertyName);
            }
            catch (ArgumentException)
            {
                return null;
            }
        }
    }
}
