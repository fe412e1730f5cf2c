/*
 * Control wrapper that DebuggeeInfo.DebugControl creates once and gives the DebuggeeInfo itself.
 * On the managed path, disposal only sets m_disposed, and MarshalFinalize is empty, so disposing
 * neither releases anything nor disposes the DebuggeeInfo it holds.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.ExceptionServices;

namespace MS.Debuggers.DbgEng
{
    public class DebugControl : IDisposable
    {
        /// <summary>
        /// Owner passed in by DebuggeeInfo; never disposed here.
        /// </summary>
        private DebuggeeInfo m_info;

        private bool m_disposed;

        internal DebugControl(DebuggeeInfo info)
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
