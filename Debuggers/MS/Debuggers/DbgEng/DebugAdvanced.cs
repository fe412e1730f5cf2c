/*
 * Advanced-interface wrapper that DebuggeeInfo.DebugAdvanced creates once under its lock and gives
 * the DebuggeeInfo itself. Dispose(true) only sets m_disposed and Dispose(false) runs an empty
 * MarshalFinalize, so neither path releases an engine interface or the DebuggeeInfo.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.ExceptionServices;

namespace MS.Debuggers.DbgEng
{
    public class DebugAdvanced : IDisposable
    {

        /// <summary>
        /// The same DebuggeeInfo is shared with every other wrapper built from it.
        /// </summary>
        private DebuggeeInfo m_info;

        private bool m_disposed;

        internal DebugAdvanced(DebuggeeInfo info)
        {
            this.m_info = info;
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

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    }

    
}
