/*
 * Reaches the real implementation of an intercepted call.
 */
using System.Reflection;

namespace GALTEZA.Debugger.Probe.StaticProxy.Interceptor.TargetInvocation
{
    internal interface ITargetInvocation
    {
        object Target { get; }

        MethodBase OriginalMethod { get; }

        object InvokeMethodOnTarget(object[] arguments);
    }
}
