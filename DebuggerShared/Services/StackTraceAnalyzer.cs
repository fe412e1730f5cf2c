/*
 * Keeps one ClrMD runtime per debugged process and returns a thread's managed stack frames on
 * request. A break handler attaches to a process the first time it stops and marks all cached
 * runtimes stale. The next GetStackFrames call then flushes them once, so the frames reflect the
 * current stop. Unloading a process drops its runtime.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Services.EventArgs;
using DebuggerShared.Visualizer;
using Microsoft.Diagnostics.Runtime;
using SafeDebuggerShared.Visualizer.Controller;
using System;
using SolvaVex.Infrastructure.Common.Services;

namespace DebuggerShared.Services
{
    [Export, PartCreationPolicy(CreationPolicy.Shared)]
    public class StackTraceAnalyzer : IStartable
    {
        /// <summary>
        /// Attach timeout, in milliseconds.
        /// </summary>
        private const int timeout = 1000;
        private readonly Dictionary<int, ClrRuntime> _processes;
        private bool _needsFlush;

        [ImportingConstructor]
        public StackTraceAnalyzer(DebugController debugController)
        {
            try
            {
                _processes = new Dictionary<int, ClrRuntime>();
                debugController.BreakStateChanged += OnBreakStateChanged;
                VisualStudioEvents.DebuggerProcessUnloaded += OnDebuggerProcessUnloaded;
            }
            catch (Exception ex)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", ex);
            }
        }

        public void Start()
        {
        }

        public bool CanWaitForIdle => false;

        public IList<ClrStackFrame> GetStackFrames(int pid, int tid)
        {
            // An unknown process or thread yields an empty array, never null.
            if (!_processes.ContainsKey(pid))
                return new ClrStackFrame[0];

            // Cached runtime data is discarded once per break before the stack is read, so the
            // frames come from the current stop.
            FlushAll();

            // OS thread ids are compared after widening to long.
            var thread = _processes[pid].Threads.FirstOrDefault(t => (long)t.OSThreadId == tid);
            if (thread == null)
                return new ClrStackFrame[0];

            return thread.StackTrace;
        }

        private void OnBreakStateChanged(object sender, DebuggerBreakStateData breakStateData)
        {
            // Set on every break, even for an already known process, so cached data is flushed
            // before the next read.
            _needsFlush = true;
            var pid = (int) breakStateData.ProcessID;
            if (_processes.ContainsKey(pid))
                return;

            // Passive attach reads the target without attaching as a debugger, which Visual Studio
            // already is. The first CLR found in the process is used.
            var dataTarget = DataTarget.AttachToProcess(pid, timeout, AttachFlag.Passive);
            if (dataTarget.ClrVersions.Count == 0)
            {
                dataTarget.Dispose();
                return;
            }

            var dacLocation = dataTarget.ClrVersions[0].TryGetDacLocation();
            var runtime = dataTarget.CreateRuntime(dacLocation);
            _processes[pid] = runtime;
        }

        private void OnDebuggerProcessUnloaded(object sender, DebuggerProcessLoadEventArgs e)
        {
            // Dropping the entry means a later process that reuses the same id gets a fresh
            // runtime on its next break.
            var pid = (int)e.Process.GetProcessId();
            if (_processes.TryGetValue(pid, out var runtime))
                runtime.DataTarget.Dispose();
            _processes.Remove(pid);
        }

        private void FlushAll()
        {
            if (!_needsFlush)
                return;

            _needsFlush = false;
            _processes.Values.ForEach(rt => rt.Flush());
        }
    }
}
