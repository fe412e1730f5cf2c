/*
 * Runs an implementation method through reflection with no instance, for calls that have no target
 * such as static methods. The method is fixed at construction and Target always reports null. Each
 * call passes the arguments straight to MethodBase.Invoke and unwraps reflection's wrapper
 * exception, so callers see the method's own exception.
 */
namespace GALTEZA.Debugger.Probe.StaticProxy.Interceptor.TargetInvocation
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Reflection;

    /// <summary>
    /// Handles an invocation on a target without a target (eg a static method invocation)
    /// </summary>
    internal class WithoutTargetInvocation : ITargetInvocation
    {
        /// <summary>
        /// The <see cref="MethodBase" /> that should be invoked on the target
        /// </summary>
        private readonly MethodBase _implementationMethod;

        /// <summary>
        /// Initializes a new instance of the <see cref="WithoutTargetInvocation" /> class.
        /// </summary>
        /// <param name="implementationMethod">The <see cref="MethodBase" /> that should be invoked on the target</param>
        [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
        public WithoutTargetInvocation(MethodBase implementationMethod)
        {
            // Rejecting null here means OriginalMethod and InvokeMethodOnTarget never have to
            // check it.
            if (implementationMethod == null)
            {
                throw new ArgumentNullException("implementationMethod");
            }

            _implementationMethod = implementationMethod;
        }

        /// <summary>
        /// Gets the invocation target.
        /// </summary>
        public object Target
        {
            get { return null; }
        }

        /// <summary>
        /// Gets the <see cref="MethodBase" /> that should be invoked on the target
        /// </summary>
        public MethodBase OriginalMethod
        {
            get { return _implementationMethod; }
        }

        /// <summary>
        /// Invokes the method on the target.
        /// </summary>
        /// <param name="arguments">The arguments.</param>
        /// <returns>For static methods, the result of the method that was invoked with the specified arguments</returns>
        public object InvokeMethodOnTarget(object[] arguments)
        {
            try
            {
                // A null instance suits only static methods, and the arguments must match the
                // method's parameters in count and type.
                return _implementationMethod.Invoke(null, arguments);
            }
            catch (TargetInvocationException e)
            {
                if (e.InnerException != null)
                {
                    // Reflection wraps whatever the invoked method throws in
                    // TargetInvocationException; throwing the inner exception makes the call fail
                    // as a direct call would.
                    throw e.InnerException.PreserveStackTrace();
                }

                // With no inner exception there is nothing to unwrap, so the original exception is
                // rethrown.
                throw;
            }
        }
    }
}
