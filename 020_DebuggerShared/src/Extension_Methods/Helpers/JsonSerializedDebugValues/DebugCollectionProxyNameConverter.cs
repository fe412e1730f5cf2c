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
            if (expression == null)
            {
                return null;
            }

            int start;
            while ((start = FindProxyCreation(expression, 0)) >= 0)
            {
                var shortened = RemoveProxy(expression, start);
                if (shortened == null)
                {
                    break;
                }

                expression = shortened;
            }

            return expression;
        }

        private static int FindProxyCreation(string expression, int from)
        {
            var index = expression.IndexOf("new ", from, System.StringComparison.Ordinal);
            while (index >= 0)
            {
                var open = expression.IndexOf('(', index);
                if (open > 0 && expression.Substring(index, open - index).Contains("DebugView"))
                {
                    return index;
                }

                index = expression.IndexOf("new ", index + 4, System.StringComparison.Ordinal);
            }

            return -1;
        }

        /// <summary>
        /// Replaces "[(]new XDebugView&lt;T&gt;(inner)[)].Items" at start with "inner"; null when it doesn't have that form.
        /// </summary>
        private static string RemoveProxy(string expression, int start)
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

            return expression.Substring(0, from) + inner + expression.Substring(end);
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
