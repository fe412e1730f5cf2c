/*
 * Disposal for the system-objects wrapper: Dispose() passes true, which calls MarshalFinalize and
 * then sets m_disposed. Passing false calls only MarshalFinalize and leaves the flag unset.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.ExceptionServices;

namespace MS.Debuggers.DbgEng
{
    public partial class DebugSystemObjects : IDisposable
    {
        private bool m_disposed;

        /// <summary>
        /// Raw interface pointer for this wrapper; disposal here does not set it to null.
        /// </summary>
        private unsafe IDebugSystemObjects4 *m_systemObjects;

        private void DisposeManaged()
        {
            this.MarshalFinalize();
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
