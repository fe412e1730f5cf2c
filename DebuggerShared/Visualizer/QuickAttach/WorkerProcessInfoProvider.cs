/*
 * Reads web server configuration through ServerManager to describe a worker process: its
 * application pool name by process id, and a one-line summary of a site's bindings. Each call
 * opens and disposes its own ServerManager, and both calls return "Unknown" when access is denied.
 */
using System.Linq;
using DebuggerShared.Extension_Methods;
using Microsoft.Web.Administration;

namespace DebuggerShared.Visualizer.QuickAttach
{
    public static class WorkerProcessInfoProvider
    {
        public static string GetWorkerProcessAppPoolName(int processId)
        {
            try
            {
                // Stays empty when no worker process has this id.
                var appPoolName = string.Empty;
                using (var serverManager = new ServerManager())
                {
                    var workerProcess = serverManager.WorkerProcesses.FirstOrDefault(proc => proc.ProcessId == processId);
                    if (workerProcess != null)
                    {
                        appPoolName = workerProcess.AppPoolName;
                    }
                }

                return appPoolName;
            }
            catch (System.UnauthorizedAccessException)
            {
                return "Unknown";
            }
        }

        public static string GetSiteInfo(string applicationPoolName)
        {
            try
            {
                var appPoolName = applicationPoolName;
                var siteInfo = string.Empty;

                using (var serverManager = new ServerManager())
                {
                    // The site is looked up by an application that runs in the pool passed in,
                    // falling back to a site that has exactly that name.
                    var site = serverManager.Sites.FirstOrDefault(s => s.Applications.Any(a => string.Equals(a.ApplicationPoolName, appPoolName, System.StringComparison.OrdinalIgnoreCase)))
                               ?? serverManager.Sites[appPoolName];

                    if (site == null) return siteInfo;
                    foreach (var binding in site.Bindings)
                    {
                        if (binding.EndPoint == null) continue;
                        siteInfo += string.Format("Binding type: {0}, Port: {1} |", binding.EndPoint.AddressFamily, binding.EndPoint.Port);
                    }
                    // Cuts off from the last separator onward: with bindings on ports 80 and 443,
                    // the text ends in "Port: 80 |Binding type: InterNetwork, Port: 443 " and
                    // keeps its trailing space. The check stops LastIndexOf's -1 from reaching
                    // Substring when there were no bindings.
                    if (!siteInfo.IsEmpty())
                    {
                        siteInfo = siteInfo.Substring(0, siteInfo.LastIndexOf("|", System.StringComparison.Ordinal));
                    }
                }
                return siteInfo;
            }
            catch (System.UnauthorizedAccessException)
            {
                return "Unknown";
            }

        }
    }
}
