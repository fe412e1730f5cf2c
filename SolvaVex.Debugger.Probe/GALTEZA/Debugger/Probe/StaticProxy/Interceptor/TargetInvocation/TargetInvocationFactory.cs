/*
 * Chooses how an intercepted call reaches its real implementation. A null target selects an
 * invocation that calls the method with no instance, as for static methods; any other target
 * selects one bound to that object.
 */
namespace GALTEZA.Debugger.Probe.StaticProxy.Interceptor.TargetInvocation
{
    using System.Reflection;

    /// <summary>
    /// Factory that creates the right <see cref="ITargetInvocation" />
    /// </summary>
    internal class TargetInvocationFactory : ITargetInvocationFactory
    {
        /// <summary>
        /// Creates a <see cref="ITargetInvocation"/>
        /// </summary>
        /// <param name="target">The target</param>
        /// <param name="implementationMethod">The <see cref="MethodBase" /> that should be called on the target</param>
        /// <returns>The created <see cref="ITargetInvocation" /></returns>
        public ITargetInvocation Create(object target, MethodBase implementationMethod)
        {
            // Only the target decides the choice; the method itself is not inspected.
            if (target == null)
            {
                return new WithoutTargetInvocation(implementationMethod);
            }

            return new WithTargetInvocation(target, implementationMethod);
        }
    }
}
