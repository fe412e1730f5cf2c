using System;

namespace Microsoft.VisualStudio.VIL.DebuggerHost
{
    /// <summary>
    /// Holds a debuggee value for a using block: when the block ends, the handle that keeps the
    /// value alive in the debuggee (when it is one) is released.
    /// </summary>
    internal class CHandleDisposer : IDisposable
    {
        public ICorValue Value { get; set; }

        public void Dispose()
        {
            ICorHandleValue handle = Value != null ? Value.CastToHandleValue() : null;
            if (handle != null)
            {
                handle.Dispose();
            }
            Value = null;
        }
    }
}
