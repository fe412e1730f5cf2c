/*
 * Recognises expressions whose addition produces a string and flattens them into a left-to-right
 * list of operands. IsStringConcatenation first checks the root. ExpandOperands then recursively
 * splits every nested string-typed binary or assignment addition, looking through parentheses. Any
 * other operand, including an addition whose type is not string, stays whole. The caller also
 * learns whether any operand is something other than a string literal or a const string local or
 * field.
 */
using System.Collections.Generic;
using System.Linq;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Extension_Methods.DotNet_Extensions;
using JetBrains.Annotations;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace DebuggerShared.Helpers.Simplify
{
    internal sealed partial class StringConcatAnalyzer
    {
        private readonly SemanticModel _semanticModel;

        public StringConcatAnalyzer(SemanticModel semanticModel)
        {
            _semanticModel = semanticModel;
        }

        public bool IsStringConcatenation(ExpressionSyntax root, out bool isCallToStringConcat, out IEnumerable<ExpressionSyntax> operands)
        {
            // The root must pass IsAdd, and once parentheses are unwrapped it must also be a
            // binary or assignment expression typed as string.
            var isStringConcatenation = IsAdd(root) && CastToStringConcatExpression(root) != null;
            if (isStringConcatenation)
            {
                // ToList evaluates the lazy recursion once, so the Any check and the caller do not
                // repeat the semantic model queries.
                operands = ExpandOperands(root).ToList();
                // For example, "x" + name gives operands "x" and name; name is not a literal or
                // const, so the flag is true. "a" + "b" gives false.
                isCallToStringConcat = operands.Any(op => !IsStringLiteralOrConst(op));
            }
            else
            {
                operands = Enumerable.Empty<ExpressionSyntax>();
                isCallToStringConcat = false;
            }

            return isStringConcatenation;
        }

        /// <summary>
        /// Example: for 1 + 2 + "x", the root (1 + 2) + "x" is a string, but its left side 1 + 2
        /// has type int. That side stays one operand, giving [1 + 2, "x"]. For a + (b + c) with all
        /// strings, the result is [a, b, c].
        /// </summary>
        private IEnumerable<ExpressionSyntax> ExpandOperands(ExpressionSyntax e)
        {
            var sce = CastToStringConcatExpression(e);
            if (sce == null)
            {
                yield return e;
            }
            else
            {
                // The left side is expanded before the right side, so the operands keep their
                // source order.
                foreach (var x in ExpandOperands(GetLeftOperand(sce)).Concat(ExpandOperands(GetRightOperand(sce))))
                {
                    yield return x;
                }
            }
        }

        /// <summary>
        /// Returns null for any other node kind. It is only given results of
        /// CastToStringConcatExpression, which are always binary or assignment expressions.
        /// </summary>
        private static ExpressionSyntax GetLeftOperand(ExpressionSyntax e) =>
            new SwitchOnType<ExpressionSyntax, ExpressionSyntax>(e)
                .Case<BinaryExpressionSyntax>(b => b.Left)
                .Case<AssignmentExpressionSyntax>(b => b.Left)
                .Default(_ => null);

        private static ExpressionSyntax GetRightOperand(ExpressionSyntax e) =>
            new SwitchOnType<ExpressionSyntax, ExpressionSyntax>(e)
                .Case<BinaryExpressionSyntax>(b => b.Right)
                .Case<AssignmentExpressionSyntax>(b => b.Right)
                .Default(_ => null);

        [CanBeNull]
        private ExpressionSyntax CastToStringConcatExpression(ExpressionSyntax e)
        {
            var parenthesized = e as ParenthesizedExpressionSyntax;

            // Parentheses are unwrapped recursively, so ((a + b)) resolves to the inner binary
            // expression.
            if (parenthesized != null)
            {
                return CastToStringConcatExpression(parenthesized.Expression);
            }

            // Including assignment expressions lets a compound form such as s += x count as a
            // concatenation.
            var binaryOrAssignment = (ExpressionSyntax)(e as BinaryExpressionSyntax) ?? e as AssignmentExpressionSyntax;

            if (binaryOrAssignment == null || !IsAdd(binaryOrAssignment))
            {
                return null;
            }

            // The type of the whole expression decides, so an int addition such as 1 + 2 is
            // rejected even though it is an add.
            var typeInfo = _semanticModel.GetTypeInfo(binaryOrAssignment).Type;

            if (typeInfo == null || // Something that we don't know what it is
                typeInfo.SpecialType != SpecialType.System_String) // Not a string concatenation
            {
                return null;
            }

            return binaryOrAssignment;
        }

        /// <summary>
        /// A string literal is accepted from syntax alone. Other expressions need a string type
        /// plus a const local or const field symbol, so readonly fields, non-const locals and calls
        /// all return false.
        /// </summary>
        private bool IsStringLiteralOrConst(ExpressionSyntax e)
        {
            var literal = e as LiteralExpressionSyntax;
            if (literal != null && literal.IsKind(SyntaxKind.StringLiteralExpression))
            {
                return true;
            }

            var s = _semanticModel.GetSymbolInfo(e).Symbol;
            var typeInfo = _semanticModel.GetTypeInfo(e).Type;

            if (typeInfo == null || // This is something that we don't know what it is
                typeInfo.SpecialType != SpecialType.System_String) // Not a string constant
            {
                return false;
            }

            var local = s as ILocalSymbol;
            if (local?.IsConst == true)
            {
                return true;
            }

            var field = s as IFieldSymbol;
            if (field?.IsConst == true)
            {
                return true;
            }

            return false;
        }
    }
}
