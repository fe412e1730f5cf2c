/*
 * Orders C# operator precedence from lowest to highest, so Multiplicative (13) compares greater
 * than Additive (12) and binds tighter.
 */
namespace Microsoft.CodeAnalysis.CSharp.Extensions
{
    internal enum OperatorPrecedence
    {
        None,
        AssignmentAndLambdaExpression,
        Conditional,
        NullCoalescing,
        ConditionalOr,
        ConditionalAnd,
        LogicalOr,
        LogicalXor,
        LogicalAnd,
        Equality,
        RelationalAndTypeTesting,
        Shift,
        Additive,
        Multiplicative,
        Unary,
        Primary
    }
}
