/*
 * Entry points the extension evaluates in the debuggee besides the query itself.
 */
using GALTEZA.Debugger.Probe.Interception;

namespace GALTEZA
{
    public static class Misc
    {
        /// <summary>
        /// Drops every flow graph the probe keeps for later payload reads, and the interceptor's
        /// cached invokers, once the extension has read what it needs.
        /// </summary>
        public static void ClearProbeCache()
        {
            EnumerableWrapperExtensions.ClearGraphCache();
            SolvaVexInteceptor.ClearDynamicMethodsCache();
        }
    }
}
