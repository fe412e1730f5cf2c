/*
 * What a woven assembly calls: its InterceptorManagerProvider.InterceptorManager field holds one.
 */
using System;
using System.Reflection;

namespace GALTEZA.Debugger.Probe.StaticProxy.Interceptor
{
    public interface IDynamicInterceptorManager
    {
        void Initialize(object implementationMethodTarget, bool requireInterceptor);

        object Intercept(MethodBase decoratedMethod, MethodBase implementationMethod, object[] arguments, Type[] methodGenericArgs);
    }
}
