/*
 * Carries one intercepted call through the interceptors. Each Proceed hands the call to the next
 * interceptor; once all have run, it calls the implementation through the target invocation and
 * keeps its result as ReturnValue.
 */
using System.Reflection;
using GALTEZA.Debugger.Probe.StaticProxy.Interceptor.TargetInvocation;

namespace GALTEZA.Debugger.Probe.StaticProxy.Interceptor
{
    internal class Invocation : IInvocation
    {
        private readonly ITargetInvocation _targetInvocation;
        private readonly IDynamicInterceptor[] _interceptors;
        private int _nextInterceptor;

        public Invocation(ITargetInvocation targetInvocation, MethodInfo decoratedMethod, object[] arguments, IDynamicInterceptor[] interceptors)
        {
            _targetInvocation = targetInvocation;
            Method = decoratedMethod;
            Arguments = arguments;
            _interceptors = interceptors ?? new IDynamicInterceptor[0];
        }

        public MethodInfo Method { get; }

        public object[] Arguments { get; }

        public object ReturnValue { get; set; }

        public void Proceed()
        {
            if (_nextInterceptor < _interceptors.Length)
            {
                _interceptors[_nextInterceptor++].Intercept(this);
                return;
            }

            ReturnValue = _targetInvocation.InvokeMethodOnTarget(Arguments);
        }
    }
}
