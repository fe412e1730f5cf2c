/*
 * Lets code call members on an object of an unrelated type as if it were TPrototype. InvokeAs
 * wraps the object, and Through takes a lambda written against TPrototype and replays its body on
 * the wrapped object by name, through reflection. InvokeImplementation handles property or field
 * reads, non-generic calls whose arguments are all constants, and a unary operator around those;
 * anything else throws NotSupportedException.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace DebuggerShared.Extension_Methods.DotNet_Extensions
{
    public static partial class DynamicExtensions
    {
        public static PrototypeInvoker<TPrototype> InvokeAs<TPrototype>(this object @this)
        {
            return new PrototypeInvoker<TPrototype>(@this);
        }

        public partial struct PrototypeInvoker<TPrototype>
        {
            private readonly object _this;

            public TResult Through<TResult>(Expression<Func<TPrototype, TResult>> memberInvocation)
            {
                return InvokeImplementation<TResult>(memberInvocation.Body);
            }

            private TResult InvokeImplementation<TResult>(Expression expression)
            {
                // For a unary node such as a cast, the operand is evaluated recursively and put
                // back as a constant of the operand's static type. The compiled lambda then
                // applies the operator, so (int)p.Count reads Count and then converts it.
                if (expression is UnaryExpression)
                {
                    var unaryExpression = (UnaryExpression) expression;
                    var operandValue = InvokeImplementation<object>(unaryExpression.Operand);
                    return (TResult) Expression.Lambda<Func<object>>(Expression.Convert(unaryExpression.Update(Expression.Constant(operandValue, unaryExpression.Operand.Type)), typeof(object))).Compile()();
                }

                if (expression is MemberExpression)
                {
                    // Only the member name is used and the expression it is read from is ignored,
                    // so the member is always looked up on the wrapped object. A member that is
                    // neither a property nor a field falls through to the exception.
                    String memberName = ((MemberExpression) expression).Member.Name;
                    if (((MemberExpression)expression).Member.MemberType == MemberTypes.Property)
                        return (TResult) _this.GetType().GetProperty(memberName).GetValue(_this);
                    if (((MemberExpression)expression).Member.MemberType == MemberTypes.Field)
                        return (TResult)_this.GetType().GetField(memberName).GetValue(_this);
                }
                
                if (expression is MethodCallExpression)
                {
                    var methodExpression = (MethodCallExpression) expression;
                    var methodName = methodExpression.Method.Name;
                    // A captured local variable becomes a closure field read rather than a
                    // ConstantExpression, so it fails the count check below.
                    var parameters = methodExpression.Arguments.OfType<ConstantExpression>().Select(arg => arg.Value).ToArray();

                    if (parameters.Length == methodExpression.Arguments.Count && !methodExpression.Method.IsGenericMethod)
                        return (TResult) _this.GetType().GetMethod(methodName, methodExpression.Arguments.Select(arg => arg.Type).ToArray()).Invoke(_this, parameters);
                }

                throw new NotSupportedException("The specified invocation is not (yet) supported");
            }
        }
    }
}
