/*
 * Turns a debugger data value into a C# expression syntax node that reproduces it as source text.
 * TryConvertToExpression handles null, enums, strings, decimals and primitives, plain or nullable,
 * and passes literal formatting to GetPrimitiveExpression. The throwing and text-returning methods
 * all build on it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Roslyn;
using DebuggerShared;
using JetBrains.Annotations;
using Microsoft.CodeAnalysis.CSharp;
using ProfilingServerShared;

namespace SafeDebuggerShared.Helpers
{
    public class DataValueToCodeLiteralConverter
    {
        /// <summary>
        /// Infinity and NaN have no C# literal, so their invariant-culture text is mapped to the
        /// named double constants that produce them.
        /// </summary>
        static readonly Dictionary<string, string> _doubleTranslations = new Dictionary<string, string>()
        {
            { double.NegativeInfinity.ToString(CultureInfo.InvariantCulture), "double.NegativeInfinity" },
            { double.PositiveInfinity.ToString(CultureInfo.InvariantCulture), "double.PositiveInfinity" },
            { double.NaN.ToString(CultureInfo.InvariantCulture), "double.NaN" }
        };

        public ExpressionSyntax ConvertToExpression([NotNull] IDataValue value)
        {
            ExpressionSyntax retVal;

            // Values outside the kinds TryConvertToExpression accepts throw ArgumentException
            // here, and through this method in ToText as well.
            if (!TryConvertToExpression(value, out retVal))
            {
                throw new ArgumentException(
                    "Only primitive and Enum values can be converted back to expressions. Type was " +
                    value.ConcreteTypeReference, "value");
            }

            return retVal;
        }

        public static bool TryConvertToExpression(IDataValue value, out ExpressionSyntax expression)
        {
            if (value.IsNull)
            {
                expression = SyntaxFactory.ParseExpression("null");
                return true;
            }

            if (value.IsEnum() || value.IsNullableEnum())
            {
                // An enum is written as its own text wrapped in parentheses, which keeps the
                // result one grouped expression when it is placed inside a larger one.
                expression = SyntaxFactory.ParseExpression(string.Format("({0})", value));
                return true;
            }

            if (value.GetDeclaredType().Is(typeof(string)) ||
                value.GetDeclaredType().Is(typeof(decimal)) ||
                value.IsPrimitive ||
                value.IsNullablePrimitive())
            {
                expression = SyntaxFactory.ParseExpression(string.Format("({0})", GetPrimitiveExpression(value)));
                return true;
            }

            expression = null;
            return false;
        }

        private static ExpressionSyntax GetPrimitiveExpression(IDataValue value)
        {
            // Booleans become the keywords true or false.
            if (value.PrimitiveValue is bool)
            {
                return SyntaxFactory.ParseExpression((bool)value.PrimitiveValue ? "true" : "false");
            }

            // The lookup applies only to values declared as double. A value whose text matches the
            // NaN entry becomes double.NaN; other doubles fall through to ToCSharpLiteral.
            if (value.GetDeclaredType().Is(typeof(double)) && _doubleTranslations.ContainsKey(value.ToString()))
            {
                return SyntaxFactory.ParseExpression(_doubleTranslations[value.ToString()]);
            }

            return SyntaxFactory.ParseExpression(PrimitiveDebugProperty.ToCSharpLiteral(value.PrimitiveValue));
        }

        public string ToText(IDataValue value)
        {
            return ConvertToExpression(value).ToString();
        }

        public static bool TryConvertToText(IDataValue value, out string text)
        {
            ExpressionSyntax expression;
            var succeeded = TryConvertToExpression(value, out expression);
            // On failure text is set to null and false is returned, so unsupported values don't
            // throw here.
            text = (succeeded ? expression.ToString() : null);
            return succeeded;
        }
    }
}
