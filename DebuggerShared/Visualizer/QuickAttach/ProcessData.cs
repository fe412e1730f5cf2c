using System.Diagnostics;
using DebuggerShared.Services;

namespace DebuggerShared.Visualizer.QuickAttach
{
    /// <summary>
    /// A row of the conflicts window: one of the running processes that share the chosen name.
    /// IsInDebug is set from a background task, so it notifies.
    /// </summary>
    public class ProcessData : ObservableObject, ISupportDebuggingState, ISupportSnapshot
    {
        private bool _isInDebug;

        public ProcessData(Process process, bool isWorkerProcess, string fullPath)
        {
            Process = process;
            ProcessId = process.Id;
            ProcessDataScreenshot = isWorkerProcess
                ? CreateWorkerProcessSnapshot(process.Id, fullPath)
                : new SnapshotData(fullPath, null, null);
        }

        private static SnapshotData CreateWorkerProcessSnapshot(int processId, string fullPath)
        {
            var appPoolName = WorkerProcessInfoProvider.GetWorkerProcessAppPoolName(processId);
            return new SnapshotData(fullPath, appPoolName, WorkerProcessInfoProvider.GetSiteInfo(appPoolName));
        }

        public Process Process { get; }

        public int ProcessId { get; }

        public string Title { get; set; }

        public SnapshotData ProcessDataScreenshot { get; }

        public bool IsInDebug
        {
            get { return _isInDebug; }
            set { Set(ref _isInDebug, value, nameof(IsInDebug)); }
        }
    }
}
