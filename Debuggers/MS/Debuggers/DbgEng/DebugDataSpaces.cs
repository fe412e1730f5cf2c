/*
 * Wraps a data-spaces interface pointer that DebuggeeInfo passes in from its DataSpaces member.
 * Both disposal paths are light: MarshalFinalize has an empty body and DisposeManaged only sets
 * m_disposed, so disposing never touches the stored pointer.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.ExceptionServices;

namespace MS.Debuggers.DbgEng
{
    public class DebugDataSpaces : IDisposable
    {
        private unsafe IDebugDataSpaces4 *m_dataSpaces;

        private bool m_disposed;
        
        /// <summary>
        /// Stores the pointer exactly as given, with no null check.
        /// </summary>
        internal unsafe DebugDataSpaces(IDebugDataSpaces4 *dataSpaces)
        {
            this.m_dataSpaces = dataSpaces;
            this.m_disposed = false;
        }

        private void MarshalFinalize()
        {
        }

        private void DisposeManaged()
        {
            this.m_disposed = true;
        }

        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                this.DisposeManaged();
            }
            else
            {
                this.MarshalFinalize();
            }
        }

        /// <summary>
        /// Passing true only sets m_disposed; SuppressFinalize then skips the empty finalize path.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    }

}
