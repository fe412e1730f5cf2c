/*
 * One intercepted call as the interceptors see it.
 */
using System.Reflection;

namespace GALTEZA.Debugger.Probe.StaticProxy.Interceptor
{
    public interface IInvocation
    {
        MethodInfo Method { get; }

        object[] Arguments { get; }

        object ReturnValue { get; set; }

        void Proceed();
    }
}
