using System;
using System.Collections;
using System.Security;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;

namespace MS.Debuggers.Infrastructure
{
    /// <summary>
    ///  Singleton class.
    ///  Acts as a stack that holds event handlers for clean-ups. Only
    ///  one instance of this class must ever exist in each app domaim.
    /// </summary>
    class ModuleUninitializer : Stack
    {
        #region Private Methods

        [SecuritySafeCritical]
        internal void AddHandler(EventHandler handler)
        {
            bool lockHeld = false;
            RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
                RuntimeHelpers.PrepareConstrainedRegions();
                System.Threading.Monitor.Enter(@lock, ref lockHeld);
                RuntimeHelpers.PrepareDelegate(handler);
                this.Push(handler);
            }
            finally
            {
                if (lockHeld)
                    System.Threading.Monitor.Exit(@lock);
            }

        }

        [SecurityCritical()]
        static ModuleUninitializer()
        {
            @lock = new object();
            _ModuleUninitializer = new ModuleUninitializer();
        }

        [SecuritySafeCritical]
        private ModuleUninitializer()
        {
            EventHandler handler = new EventHandler(SingletonDomainUnload);

            // When domain's unloaded, invoke the clean-up methods
            AppDomain.CurrentDomain.DomainUnload += handler;
            AppDomain.CurrentDomain.ProcessExit += handler;
        }

        // This method is a constrained execution region (CER) with the PrePrepareMethod attribute. 
        // CERs guarantee that the system can prepare the method's call graph for execution before the method is invoked. 
        // PrePrepareMethod guarantees that this method's call graph 
        // is prepared when it is run during AppDomain unload (DomainUnloadException!) which effectively disallows any further modifications 
        // to it thus ensuring error-free execution
        [PrePrepareMethod, SecurityCritical()]
        private void SingletonDomainUnload(object source, EventArgs arguments)
        {
            bool lockHeld = false;
            RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
                RuntimeHelpers.PrepareConstrainedRegions();
                System.Threading.Monitor.Enter(@lock, ref lockHeld);
                IEnumerator e = this.GetEnumerator();
                while (e.MoveNext())
                {
                    ((EventHandler)e.Current)(source, arguments);
                }
            }
            finally
            {
                if (lockHeld)
                    System.Threading.Monitor.Exit(@lock);
            }

        }
        #endregion

        // -------------------------------------------------------
        #region Private Data

        private static object @lock;
        internal static ModuleUninitializer _ModuleUninitializer;

        #endregion
    }

}
