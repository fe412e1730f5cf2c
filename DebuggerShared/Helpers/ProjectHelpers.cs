/*
 * Enumerates the open solution's top-level projects and flattens solution folders through a
 * recursive iterator, so only real projects come out; nothing is read from the solution until the
 * caller starts iterating.
 */
using System.Collections.Generic;
using DebuggerShared.Services;
using EnvDTE;
using EnvDTE80;

namespace DebuggerShared.Helpers
{
    /// <summary>
    /// The projects of the open solution, solution folders opened up, that could be its startup project.
    /// </summary>
    public static class ProjectHelpers
    {
        public static IEnumerable<Project> GetAllCandidateProjects()
        {
            var solution = VisualStudioServices.Dte.Solution;
            // Without an open solution or its project collection the sequence is simply empty.
            if (solution == null || solution.Projects == null)
                yield break;

            foreach (Project project in solution.Projects)
            {
                foreach (var candidate in GetProjects(project))
                    yield return candidate;
            }
        }

        private static IEnumerable<Project> GetProjects(Project project)
        {
            if (project == null)
                yield break;

            // Anything that is not a solution folder is a leaf and yields itself; a folder never
            // yields itself, only the projects nested in it.
            if (project.Kind != ProjectKinds.vsProjectKindSolutionFolder)
            {
                yield return project;
                yield break;
            }

            foreach (ProjectItem item in project.ProjectItems)
            {
                // An item that holds no project gives a null SubProject, which the null check at
                // the top turns into nothing.
                foreach (var nested in GetProjects(item.SubProject))
                    yield return nested;
            }
        }
    }
}
