/*
 * Routes a call on a generated proxy through the interceptor list to an implementation method on a
 * stored target. Initialize stores the target and must run before Intercept. Intercept builds a
 * target invocation for the implementation method and wraps it in an invocation that also carries
 * the decorated method, the arguments and a fresh array of the interceptors. It then runs that
 * invocation through Proceed. The result is checked against the decorated method's return type
 * before it is handed back.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using GALTEZA.Debugger.Probe.StaticProxy.Interceptor.TargetInvocation;

namespace GALTEZA.Debugger.Probe.StaticProxy.Interceptor
{
    public class DynamicInterceptorManager : IDynamicInterceptorManager
    {
        private readonly IDynamicInterceptorCollection _interceptors;
        private readonly ITargetInvocationFactory _targetInvocationFactory;
        private readonly IInvocationFactory _invocationFactory;
        private object _implementationMethodTarget;

        public DynamicInterceptorManager(IDynamicInterceptorCollection interceptors) : this(interceptors, new TargetInvocationFactory(), new InvocationFactory())
        {
        }

        internal DynamicInterceptorManager(IDynamicInterceptorCollection interceptors, ITargetInvocationFactory targetInvocationFactory, IInvocationFactory invocationFactory)
        {
            _targetInvocationFactory = targetInvocationFactory;
            _invocationFactory = invocationFactory;
            _interceptors = interceptors;
            _implementationMethodTarget = null;
        }

        public void Initialize(object implementationMethodTarget, bool requireInterceptor)
        {
            _implementationMethodTarget = implementationMethodTarget;
            // An empty collection is an error only when the proxy asks for an interceptor;
            // otherwise calls proceed with none.
            if (requireInterceptor && !_interceptors.Any())
            {
                throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "There is no interceptor for '{0}', but the proxy requires one to work.", implementationMethodTarget.GetType().FullName));
            }
        }

        public object Intercept(MethodBase decoratedMethod, MethodBase implementationMethod, object[] arguments, Type[] methodGenericArgs)
        {
            // These casts throw for constructors, so both methods must be ordinary methods.
            var method = (MethodInfo)decoratedMethod;
            var implMethodInfo = (MethodInfo)implementationMethod;
            MethodInfo genericImplMethodInfo = null;
            if (implementationMethod.IsGenericMethodDefinition)
            {
                // A generic definition must be closed with one type per parameter. For example,
                // Foo<T,U> needs exactly two types, and a null or one-element array throws.
                if (methodGenericArgs == null || methodGenericArgs.Length != implementationMethod.GetGenericArguments().Length)
                {
                    throw new ArgumentException("methodGenericArgs");
                }
                genericImplMethodInfo = implMethodInfo.MakeGenericMethod(methodGenericArgs);
            }
            var targetInvocation = _targetInvocationFactory.Create(_implementationMethodTarget, genericImplMethodInfo ?? implMethodInfo);
            var invocation = _invocationFactory.Create(targetInvocation, method, arguments, _interceptors.ToArray());
            invocation.Proceed();
            // A null result is refused only for non-nullable value types such as int. Reference
            // types, Nullable types and void may return null.
            if (invocation.ReturnValue == null && !IsNullable(method.ReturnType))
            {
                throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "Method {0}.{1} has return type {2} which is a value type hence Invocation.ReturnValue can not be null.", _implementationMethodTarget.GetType().FullName, method, method.ReturnType.FullName));
            }
            return invocation.ReturnValue;
        }

        private bool IsNullable(Type t)
        {
            if (t.IsValueType)
            {
                // Ugly fix for prettier proxy methods.
                if (t == typeof(void)) return true;
                // GetUnderlyingType gives null for int, so the result is false, and gives int for
                // int?, so the result is true.
                return Nullable.GetUnderlyingType(t) != null;
            }
            return true;
        }
    }
}
