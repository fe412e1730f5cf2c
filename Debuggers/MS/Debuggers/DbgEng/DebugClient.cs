using System;

namespace MS.Debuggers.DbgEng
{
    public partial class DebugClient : IDisposable
    {
        #region helper methods to invoke method with default parameters

        public void CreateProcessW(
            string commandLine, // [in,optional]
            string initialDirectory // [in,optional]
            )
        {
            DebugCreateProcessOptions options = new DebugCreateProcessOptions();
            CreateProcessW(
                0,
                commandLine, // commandLine
                options,
                initialDirectory,
                null
                );
        }

        public void CreateProcessAndAttach(
            string commandLine, // [in,optional]
            string initialDirectory // [in,optional]
            )
        {
            DebugCreateProcessOptions options = new DebugCreateProcessOptions();
            options.CreateFlags = CreateFlags.DebugProcess;
            CreateProcessAndAttach(
                0,
                commandLine, // commandLine
                options,
                initialDirectory,
                null,
                0, // processId
                AttachFlags.InvasiveNoInitialBreak // attachFlags
                );
        }

        #endregion

        private void disposeImpl()
        {
            try
            {
                // nothing to do except Release()
                Release();
            }
            finally
            {
                m_disposed = true;
            }
        }

        /// <summary>
        /// The unmanaged pointer(s) that this wrapper refers to
        /// </summary>
        unsafe private IDebugClient5* m_client;

        /// <summary>
        /// Has this object already been disposed?
        /// </summary>
        private bool m_disposed;
            [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                // There are two use cases for calling Dispose.
                // 1) From the Finalizer. In this case managed objects should not be accessed as their reclaimation, order, or timing of their Finalizer call is indeterminate.
                // 2) If the Client calls Dispose explicitly. In this case it is safe to access managed objects.
                disposeImpl();

            }
            else
            { // Not Disposing
                // in our case, only unmanaged resources are cleaned up, which needs to happen at all times.
                Release();
            }
        }


        public void Dispose()
        {
            // Internal Dispose method, which allows both Finalization and Client explicit Dispose calls.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
