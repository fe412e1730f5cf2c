/*
 * Builds the IInvocation that carries one intercepted call. It pairs the ITargetInvocation that
 * reaches the real method with the decorated method, the call's arguments and the interceptors to
 * run, and wraps them in an Invocation.
 */
namespace GALTEZA.Debugger.Probe.StaticProxy.Interceptor
{
    using GALTEZA.Debugger.Probe.StaticProxy.Interceptor.TargetInvocation;
    using System.Reflection;

    /// <summary>
    /// Factory for <see cref="IInvocation" />
    /// </summary>
    internal class InvocationFactory : IInvocationFactory
    {
        /// <summary>
        /// Creates an <see cref="IInvocation"/>
        /// </summary>
        /// <param name="targetInvocation">The <see cref="ITargetInvocation"/> containing information about the method invocation on the target</param>
        /// <param name="decoratedMethod">The decorated <see cref="MethodInfo"/></param>
        /// <param name="arguments">The arguments</param>
        /// <param name="interceptors">The set of interceptors</param>
        /// <returns>
        /// The created <see cref="IInvocation" />
        /// </returns>
        public IInvocation Create(ITargetInvocation targetInvocation, MethodInfo decoratedMethod, object[] arguments, IDynamicInterceptor[] interceptors)
        {
            // Every call yields a fresh Invocation; the factory keeps no state and checks none of
            // its inputs.
            return new Invocation(targetInvocation, decoratedMethod, arguments, interceptors);
        }
    }
}
