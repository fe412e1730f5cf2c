/*
 * Wraps a named auto-reset event that starts unsignaled, so one Set releases a single WaitOne
 * caller; construction fails if an event of that name already exists.
 */
using System.Threading;
using System;

namespace DebuggerShared.Visualizer.Controller
{
    public class DisposableEventWaitHandle : IDisposable
    {
        private EventWaitHandle _waitHandle;

        public DisposableEventWaitHandle(string name)
        {
            bool createdNew;
            _waitHandle = new EventWaitHandle(false, EventResetMode.AutoReset, name, out createdNew);

            if (createdNew == false)
            {
                throw new InvalidOperationException(String.Format("EventWaitHandle '{0}' already exists! This shouldn't happen.", name));
            }
        }

        /// <summary>
        /// Returns false when the timeout elapses before Set is called.
        /// </summary>
        public bool WaitOne(int millisecondsTimeout)
        {
            return _waitHandle.WaitOne(millisecondsTimeout);
        }

        public bool Set()
        {
            return _waitHandle.Set();
        }

        public void Dispose()
        {
            _waitHandle.Close();
            _waitHandle = null;
        }
    }

}
