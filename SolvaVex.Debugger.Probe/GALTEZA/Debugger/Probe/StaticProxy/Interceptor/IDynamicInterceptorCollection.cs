/*
 * The interceptors a DynamicInterceptorManager runs, in order.
 */
using System.Collections.Generic;

namespace GALTEZA.Debugger.Probe.StaticProxy.Interceptor
{
    public interface IDynamicInterceptorCollection : IEnumerable<IDynamicInterceptor>
    {
    }
}
