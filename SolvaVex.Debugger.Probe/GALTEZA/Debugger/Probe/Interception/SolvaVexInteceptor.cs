/*
 * The probe's interceptor for the woven query assembly: it lets every call through to its
 * implementation. BuildGraph and Misc.ClearProbeCache call ClearDynamicMethodsCache before a new
 * run; this interceptor builds no dynamic methods, so there is nothing for it to drop.
 */
using GALTEZA.Debugger.Probe.StaticProxy.Interceptor;

namespace GALTEZA.Debugger.Probe.Interception
{
    public class SolvaVexInteceptor : IDynamicInterceptor
    {
        public void Intercept(IInvocation invocation)
        {
            invocation.Proceed();
        }

        public static void ClearDynamicMethodsCache()
        {
        }
    }
}
