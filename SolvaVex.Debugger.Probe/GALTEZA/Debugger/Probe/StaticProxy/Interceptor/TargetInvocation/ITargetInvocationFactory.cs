/*
 * Declares a factory that builds an ITargetInvocation from a target object and an implementation
 * method.
 */
using System.Reflection;

namespace GALTEZA.Debugger.Probe.StaticProxy.Interceptor.TargetInvocation
{
    internal interface ITargetInvocationFactory
    {
        ITargetInvocation Create(object target, MethodBase implementationMethod);
    }
}
