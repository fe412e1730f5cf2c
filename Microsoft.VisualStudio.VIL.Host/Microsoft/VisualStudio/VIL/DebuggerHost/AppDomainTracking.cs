/*
 * Maps a debugged application domain to an interpreter slot, and a slot back to a numeric domain
 * id. GetSlotForAppDomain asks the debugger extensions for the domain's managed object and wraps
 * it as a slot; when there is none yet, it makes a stand-alone AppDomainSlot that carries the
 * domain's id. GetIdForAppDomainSlot accepts either kind: an AppDomainSlot returns its stored id,
 * and an ICorValue slot is turned into its object and passed to GetAppDomainId.
 */
namespace Microsoft.VisualStudio.VIL.DebuggerHost
{
    internal static class AppDomainTracking
    {
        internal static Ilrun.Slot GetSlotForAppDomain(CorAppDomain appDomain)
        {
            var context = appDomain.Process.GlobalContext;

            ICorValue valueForAppDomain = context.CorDebugExtensions.GetObjectForAppDomain(appDomain);

            if (valueForAppDomain == null)
            {
                return new FakedDebuggerAppDomainSlot(appDomain);
            }
            else
            {
                return context.GetSlotForCorValue(valueForAppDomain);
            }
        }

        internal static int GetIdForAppDomainSlot(Ilrun.Slot sAppDomain)
        {
            // Any AppDomainSlot matches here, not just the placeholder type below.
            Ilrun.AppDomainSlot fakeAppDomain = sAppDomain as Ilrun.AppDomainSlot;

            if (fakeAppDomain != null)
            {
                return fakeAppDomain.Id;
            }
            else
            {
                var cv = sAppDomain as Microsoft.VisualStudio.VIL.DebuggerHost.ICorValueSlot;
                if (cv != null) {
                    // A reference value is dereferenced first, so GetAppDomainId always receives
                    // the object itself.
                    var obj = cv.CorValue.CastToReferenceValue () != null ?
                        cv.CorValue.CastToReferenceValue ().Dereference ().CastToObjectValue () : 
                        cv.CorValue.CastToObjectValue ();
                    return Plumbing.GetGlobalContext(sAppDomain).CorDebugExtensions.GetAppDomainId((CorObjectValue)obj);
                }
                else
                {
                    throw new Ilrun.InterpreterExecutionException("Unable to get id of app domain");
                }
            }
        }

        private class FakedDebuggerAppDomainSlot : Ilrun.AppDomainSlot
        {
            private Microsoft.VisualStudio.VIL.DebuggerHost.CorAppDomain m_appDomain;

            internal FakedDebuggerAppDomainSlot(Microsoft.VisualStudio.VIL.DebuggerHost.CorAppDomain appDomain)
                : base(Plumbing.GetIHost(appDomain), appDomain.Id)
            {
                m_appDomain = appDomain;
            }

            /// <summary>
            /// The address comes from the domain id alone: id 3 gives 3 * 0x8000 = 0x18000, with a
            /// null first argument.
            /// </summary>
            public override Ilrun.VirtualAddress GetVirtualAddress()
            {
                return new Ilrun.VirtualAddress(null, m_appDomain.Id * 0x8000);
            }
        }
    }
}
