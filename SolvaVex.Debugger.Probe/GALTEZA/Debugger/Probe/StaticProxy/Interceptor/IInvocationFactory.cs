/*
 * Builds the IInvocation that carries one intercepted call, its arguments and its interceptor
 * chain to the target.
 */
using System.Reflection;
using GALTEZA.Debugger.Probe.StaticProxy.Interceptor.TargetInvocation;

namespace GALTEZA.Debugger.Probe.StaticProxy.Interceptor
{
    internal interface IInvocationFactory
    {
        IInvocation Create(ITargetInvocation targetInvocation, MethodInfo decoratedMethod, object[] arguments, IDynamicInterceptor[] interceptors);
    }
}
