using System;

namespace MS.Debuggers.DbgEng
{
    public partial class DebugSymbols : IDisposable
    {
            private bool m_disposed;
    /// <summary>
    ///     pointer to the unmanaged IDebugSymbols3 that this wraps
    /// </summary>
    unsafe private IDebugSymbols3* m_symbols; 
    #region overloaded methods to get module by module name

    public void GetModuleByModuleName(String name, out UInt32 index, out UInt64 moduleBase)
    {
        GetModuleByModuleName(name, 0, GetMethodFlags.Default, out index, out moduleBase);
    }
    #endregion
        /// <summary>
    ///     Internal routine with actual implementation
    /// </summary>
    private void disposeImpl()
    {
        Release();
        m_disposed = true;
    }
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
