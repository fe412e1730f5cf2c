/*
 * Base class that turns a process's Exited event into a call to the abstract OnProcessExited,
 * passing the exit code cast to uint, so -1 arrives as 4294967295. The constructor enables events,
 * and Dispose unsubscribes and disposes the process.
 */
using System;
using System.Diagnostics;

namespace SolvaVex.Infrastructure.Common.Services
{
    /// <summary>
    /// Represents a monitor for process exit.
    /// This class can be inherited so the behavior on exit can be customized.
    /// </summary>
    public abstract class ProcessExitMonitor : IDisposable
    {
        private readonly Process _process;

        /// <summary>
        /// GetProcessById throws ArgumentException when no running process has this id.
        /// </summary>
        protected ProcessExitMonitor(int processId) : this(Process.GetProcessById(processId))
        {
        }

        protected ProcessExitMonitor(Process process)
        {
            _process = process;
            _process.EnableRaisingEvents = true;
            _process.Exited += OnProcessExited;
        }

        protected abstract void OnProcessExited(uint exitCode);

        public bool HasExited
        {
            get { return _process.HasExited; }
        }

        private void OnProcessExited(object sender, EventArgs e)
        {
            OnProcessExited((uint) _process.ExitCode);
        }

        public virtual void Dispose()
        {
            _process.Exited -= OnProcessExited;
            _process.Dispose();
        }
    }
}
