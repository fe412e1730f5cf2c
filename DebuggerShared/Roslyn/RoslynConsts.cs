/*
 * Holds shared tables of special types and syntax kinds, plus the set of reserved keyword texts,
 * that syntax checks match nodes against; SyntaxNodeHasSideEffect, for instance, joins Assignments
 * and MutatingUnaryOperators to spot writes. All fields are read-only references set once when the
 * class is initialized.
 */
using System.Collections.Generic;
using System.Linq;
using DebuggerShared.Extension_Methods;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;

namespace DebuggerShared.Roslyn
{
    public static class RoslynConsts
    {
        private static readonly Compilation CorLibCompilation;
        public static readonly SpecialType[] BaseClrTypes = { SpecialType.System_String, SpecialType.System_Object, SpecialType.System_ValueType };
        public static readonly IEnumerable<SpecialType> NumericTypes = SpecialType.System_SByte.ToListTo(SpecialType.System_Decimal);
        public static readonly SpecialType[] PrimitiveTypes = SpecialType.System_Boolean.ToListTo(SpecialType.System_Double);

        public static readonly SyntaxKind[] Literals =
        {
            SyntaxKind.NumericLiteralExpression,
            SyntaxKind.StringLiteralExpression,
            SyntaxKind.NullLiteralExpression,
            SyntaxKind.TrueLiteralExpression,
            SyntaxKind.FalseLiteralExpression,
        };

        /// <summary>
        /// Covers the simple assignment and the compound forms, each of which writes to its left
        /// operand, so any of them marks a node as having a side effect.
        /// </summary>
        public static readonly SyntaxKind[] Assignments =
        {
            SyntaxKind.AddAssignmentExpression,
            SyntaxKind.AndAssignmentExpression,
            SyntaxKind.ExclusiveOrAssignmentExpression,
            SyntaxKind.DivideAssignmentExpression,
            SyntaxKind.SimpleAssignmentExpression,
            SyntaxKind.LeftShiftAssignmentExpression,
            SyntaxKind.ModuloAssignmentExpression,
            SyntaxKind.MultiplyAssignmentExpression,
            SyntaxKind.OrAssignmentExpression,
            SyntaxKind.RightShiftAssignmentExpression,
            SyntaxKind.SubtractAssignmentExpression
        };

        /// <summary>
        /// As and is are included even though they test types rather than compute values.
        /// </summary>
        public static readonly SyntaxKind[] BinaryOperators =
        {
            SyntaxKind.AddExpression,
            SyntaxKind.SubtractExpression,
            SyntaxKind.MultiplyExpression,
            SyntaxKind.DivideExpression,
            SyntaxKind.ModuloExpression,
            SyntaxKind.LeftShiftExpression,
            SyntaxKind.RightShiftExpression,
            SyntaxKind.CoalesceExpression,
            SyntaxKind.EqualsExpression,
            SyntaxKind.NotEqualsExpression,
            SyntaxKind.GreaterThanExpression,
            SyntaxKind.LessThanExpression,
            SyntaxKind.GreaterThanOrEqualExpression,
            SyntaxKind.LessThanOrEqualExpression,
            SyntaxKind.LogicalAndExpression,
            SyntaxKind.LogicalOrExpression,
            SyntaxKind.ExclusiveOrExpression,
            SyntaxKind.BitwiseAndExpression,
            SyntaxKind.BitwiseOrExpression,
            SyntaxKind.AsExpression,
            SyntaxKind.IsExpression
        };

        /// <summary>
        /// Pre and post forms both write to their operand, so all four count as side effects
        /// whether or not the result is used.
        /// </summary>
        public static readonly SyntaxKind[] MutatingUnaryOperators =
        {
            SyntaxKind.PreIncrementExpression,
            SyntaxKind.PreDecrementExpression,
            SyntaxKind.PostIncrementExpression,
            SyntaxKind.PostDecrementExpression
        };

        /// <summary>
        /// These two also appear in BinaryOperators; they are kept apart because their right
        /// operand runs only when the left one doesn't decide the result.
        /// </summary>
        public static readonly SyntaxKind[] ShortCircuitingBinaryOperators =
        {
            SyntaxKind.LogicalAndExpression,
            SyntaxKind.LogicalOrExpression
        };

        public static INamedTypeSymbol ObjectSymbol { get { return CorLibCompilation.GetSpecialType(SpecialType.System_Object); } }

        /// <summary>
        /// Built once from the text of each reserved keyword token, such as class or int;
        /// contextual keywords like var are not reserved kinds and so are absent.
        /// </summary>
        public static readonly HashSet<string> ReservedKeywords = new HashSet<string>(SyntaxFacts.GetReservedKeywordKinds().Select(keyword => SyntaxFactory.Token(keyword).ToString()));
    }
}
