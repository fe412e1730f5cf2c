using System;
using System.Collections.Generic;
using System.Linq;

namespace DebuggerShared.Extension_Methods.Helpers.JsonSerializedDebugValues
{
    /// <summary>
    /// The debugger names the items of a collection through its debugger type proxy, e.g.
    /// "(new System.Collections.Generic.Mscorlib_CollectionDebugView&lt;int&gt;(list)).Items[0]";
    /// the user writes "list[0]".
    /// </summary>
    public static class DebugCollectionProxyNameConverter
    {
        private const string ItemsAccess = ".Items";

        public static string ShortenStringByRemovingDebuggerTypeProxy(this string expression)
        {
            return expression == null ? null : RemoveProxies(expression, inner => inner);
        }

        /// <summary>
        /// The value and its parents, root first: each one's expression and the type the debugger
        /// shows for it (the concrete one where it names two).
        /// </summary>
        public static List<KeyValuePair<string, string>> GetHirarchyOfNameAndTypeInValue(DebugValue value)
        {
            var hirarchy = new List<KeyValuePair<string, string>>();
            for (var current = value; current != null; current = current.Parent)
            {
                DebugValue.ParseDebuggerTypeString(current.DebuggerTypeString ?? string.Empty, out var concreteType, out _);
                hirarchy.Insert(0, new KeyValuePair<string, string>(current.InternalName, concreteType));
            }

            return hirarchy;
        }

        /// <summary>
        /// The expression of the last value in the hierarchy, each debugger type proxy replaced by
        /// the collection it shows, cast to that collection's type as the hierarchy names it:
        /// "(new X.Mscorlib_CollectionDebugView&lt;int&gt;(list)).Items[0]" becomes
        /// "((System.Collections.Generic.List&lt;int&gt;)list)[0]", which the debuggee can evaluate.
        /// </summary>
        public static string GetProxtWithCastedCollection(List<KeyValuePair<string, string>> hirarchyOfNameAndTypes)
        {
            if (hirarchyOfNameAndTypes.Count == 0)
            {
                return null;
            }

            return RemoveProxies(hirarchyOfNameAndTypes.Last().Key, inner =>
            {
                var type = hirarchyOfNameAndTypes.FirstOrDefault(nameAndType => nameAndType.Key == inner).Value;
                return string.IsNullOrEmpty(type) || type.StartsWith("<") ? inner : $"(({type}){inner})";
            });
        }

        /// <summary>
        /// Replaces each debugger type proxy in the expression, from the first on, by what replaceCollection makes of the collection it shows.
        /// </summary>
        private static string RemoveProxies(string expression, Func<string, string> replaceCollection)
        {
            int start;
            while ((start = FindProxyCreation(expression)) >= 0)
            {
                var replaced = RemoveProxy(expression, start, replaceCollection);
                if (replaced == null)
                {
                    break;
                }

                expression = replaced;
            }

            return expression;
        }

        private static int FindProxyCreation(string expression)
        {
            var index = expression.IndexOf("new ", StringComparison.Ordinal);
            while (index >= 0)
            {
                var open = expression.IndexOf('(', index);
                if (open > 0 && expression.Substring(index, open - index).Contains("DebugView"))
                {
                    return index;
                }

                index = expression.IndexOf("new ", index + 4, StringComparison.Ordinal);
            }

            return -1;
        }

        /// <summary>
        /// Replaces "[(]new XDebugView&lt;T&gt;(inner)[)].Items" at start with "inner"; null when it doesn't have that form.
        /// </summary>
        private static string RemoveProxy(string expression, int start, Func<string, string> replaceCollection)
        {
            var open = expression.IndexOf('(', start);
            var close = FindClosingParenthesis(expression, open);
            if (close < 0)
            {
                return null;
            }

            var inner = expression.Substring(open + 1, close - open - 1);
            var from = start;
            var end = close + 1;
            if (from > 0 && expression[from - 1] == '(' && end < expression.Length && expression[end] == ')')
            {
                from--;
                end++;
            }

            if (string.CompareOrdinal(expression, end, ItemsAccess, 0, ItemsAccess.Length) == 0)
            {
                end += ItemsAccess.Length;
            }

            return expression.Substring(0, from) + replaceCollection(inner) + expression.Substring(end);
        }

        private static int FindClosingParenthesis(string expression, int open)
        {
            var depth = 0;
            for (var i = open; i < expression.Length; i++)
            {
                if (expression[i] == '(')
                {
                    depth++;
                }
                else if (expression[i] == ')' && --depth == 0)
                {
                    return i;
                }
            }

            return -1;
        }
    }
}
