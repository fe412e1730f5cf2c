/*
 * Counts, per thread, how many holders are alive; while that count is above zero,
 * IsRealFuncEvalDisabled is true on that thread.
 */
using System;

namespace Microsoft.VisualStudio.VIL.DebuggerHost
{
    /// <summary>
    /// A IDispose class which increments the DisableRealFuncEval count until the class is disposed.
    /// 
    /// using (new DisableRealFuncEvalHolder())
    /// {
    ///     // Do the required work
    /// }
    /// </summary>
    public sealed class DisableRealFuncEvalHolder: IDisposable
    {
        /// <summary>
        /// Keeps the creating thread's counter, so Dispose, even when the finalizer runs it on
        /// another thread, decrements the count the constructor raised.
        /// </summary>
        private DisableCountContainer m_container;
        private bool m_disposed = false;

        [ThreadStatic]
        private static DisableCountContainer s_perThreadDisableCount = null;

        public DisableRealFuncEvalHolder()
        {
            if (s_perThreadDisableCount == null)
                s_perThreadDisableCount = new DisableCountContainer();

            m_container = s_perThreadDisableCount;
            // Holders nest: two live holders give a count of 2, and disposing one leaves 1, so
            // evaluation stays disabled.
            m_container.Count++;
        }

        private class DisableCountContainer
        {
            public int Count;            
        }

        public static bool IsRealFuncEvalDisabled
        {
            get
            {
                // False on a thread that never created a holder, since its container is still
                // null.
                return s_perThreadDisableCount != null && s_perThreadDisableCount.Count > 0;
            }
        }

        ~DisableRealFuncEvalHolder()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {            
            // The flag makes repeated Dispose calls decrement the count only once.
            if (!m_disposed)
            {
                m_container.Count--;
                m_disposed = true;
            }            
        }
        
    }
}
