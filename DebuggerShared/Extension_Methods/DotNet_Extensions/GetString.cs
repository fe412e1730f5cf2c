/*
 * Turns a lambda's body into the name of the member it reads or the method it calls. Of keeps the
 * dotted member path, OfMember keeps only the last name, and Of<T>() gives a type's name.
 */
using System;
using System.Linq.Expressions;

namespace DebuggerShared.Extension_Methods.DotNet_Extensions
{
    public static class GetString
    {
        private static string GetMemberName(Expression expression, bool fullPath = true)
        {
            switch (expression.NodeType)
            {
                case ExpressionType.MemberAccess:
                    {
                        var memberExpression = (MemberExpression)expression;
                        if (fullPath)
                        {
                            // For () => a.B.C with a captured local, a is a closure field read off
                            // a Constant, which yields "". The result then builds up as "a", then
                            // "a.B", then "a.B.C". A static member has no target, so the path
                            // starts at it.
                            var prefix = memberExpression.Expression == null ? String.Empty : GetMemberName(memberExpression.Expression);
                            if (String.IsNullOrEmpty(prefix))
                                return memberExpression.Member.Name;

                            return prefix + '.' + memberExpression.Member.Name;
                        }

                        return memberExpression.Member.Name;
                    }
                // A call yields only the method's name and drops whatever it was called on.
                case ExpressionType.Call:
                        return ((MethodCallExpression)expression).Method.Name;
                // Convert nodes, such as boxing a value-type member for Func<object>, are looked
                // through.
                case ExpressionType.Convert:
                        return GetMemberName(((UnaryExpression)expression).Operand, fullPath);
                // Constants and parameters end a path with no name, so the prefix stops there.
                case ExpressionType.Constant:
                case ExpressionType.Parameter:
                        return String.Empty;
                // Any other node, such as an arithmetic expression, is rejected.
                default:
		            throw new ArgumentException("The expression is not a member access or method call expression");
		        }
		}

        public static string Of<T>(Expression<Func<T>> expression)
        {
            return GetMemberName(expression.Body);
        }
        /// <summary>
        /// Like Of, but gives only the last member's name: () =&gt; a.B.C gives "C".
        /// </summary>
        public static string OfMember<T>(Expression<Func<T>> expression)
        {
            return GetMemberName(expression.Body, false);
        }

        public static string Of(Expression<Action> expression)
        {
            return GetMemberName(expression.Body);
        }

        /// <summary>
        /// A generic type keeps its arity suffix, e.g. List&lt;int&gt; gives "List`1", and the
        /// namespace is left out.
        /// </summary>
        public static string Of<T>()
        {
            return typeof (T).Name;
        }
    }
}
