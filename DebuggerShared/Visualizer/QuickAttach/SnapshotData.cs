using JetBrains.Annotations;

namespace DebuggerShared.Visualizer.QuickAttach
{
    /// <summary>
    /// What a process offered for attaching looked like when the list was made: its executable and,
    /// for a web server worker process, its application pool and site bindings.
    /// </summary>
    public class SnapshotData
    {
        public SnapshotData(string fullPath, string appPoolName, string siteInfo)
        {
            FullPath = fullPath;
            AppPoolName = appPoolName;
            SiteInfo = siteInfo;
        }

        [UsedImplicitly]
        public string FullPath { get; }

        [UsedImplicitly]
        public string AppPoolName { get; }

        [UsedImplicitly]
        public string SiteInfo { get; }
    }
}
