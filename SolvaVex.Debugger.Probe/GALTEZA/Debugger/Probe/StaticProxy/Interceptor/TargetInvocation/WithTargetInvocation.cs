/*
 * Runs an implementation method through reflection on the object it belongs to, unwrapping
 * reflection's wrapper exception as WithoutTargetInvocation does.
 */
namespace GALTEZA.Debugger.Probe.StaticProxy.Interceptor.TargetInvocation
{
    using System;
    using System.Reflection;

    internal class WithTargetInvocation : ITargetInvocation
    {
        private readonly object _target;
        private readonly MethodBase _implementationMethod;

        /// <summary>
        /// Both arguments are required, so Target is never null and a static method cannot be run
        /// through this class; each null throws ArgumentNullException naming the parameter.
        /// </summary>
        public WithTargetInvocation(object target, MethodBase implementationMethod)
        {
            if (target == null)
            {
                throw new ArgumentNullException("target");
            }
            if (implementationMethod == null)
            {
                throw new ArgumentNullException("implementationMethod");
            }

            _target = target;
            _implementationMethod = implementationMethod;
        }

        public object Target
        {
            get { return _target; }
        }

        public MethodBase OriginalMethod
        {
            get { return _implementationMethod; }
        }

        public object InvokeMethodOnTarget(object[] arguments)
        {
            try
            {
                // Arguments go straight to MethodBase.Invoke, so their count and types must match
                // the implementation method's parameters; a mismatch throws from Invoke itself and
                // is not caught here.
                return _implementationMethod.Invoke(_target, arguments);
            }
            catch (TargetInvocationException e)
            {
                if (e.InnerException != null)
                {
                    throw e.InnerException.PreserveStackTrace();
                }

                // With no inner exception there is nothing to unwrap, so the
                // TargetInvocationException itself is rethrown with its stack intact.
                throw;
            }
        }
    }
}
