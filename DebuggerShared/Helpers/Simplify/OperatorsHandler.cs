/*
 * Evaluates C# unary and binary operators on debugger values by looking up each operator kind in
 * static tables of dynamic lambdas. Enum operands are first turned into a number. Their text is
 * split on '|', each part is resolved to a constant, and the parts are OR-ed together. The result
 * is wrapped as a new primitive value, or as a value of the operand's enum type when an enum took
 * part and the result is not a bool. The semantic position from the constructor is the only
 * instance state, and it is used only to bind enum member names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Extension_Methods.Helpers;
using DebuggerShared.Roslyn;
using DebuggerShared.Visualizer;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using ProfilingServerShared;

namespace DebuggerShared.Helpers.Simplify {
    internal class OperatorsHandler {
        /// <summary>
        /// Supplies the semantic model and the debugger position at which enum member names are
        /// bound speculatively.
        /// </summary>
        private SemanticPosition _semanticPosition;
        public OperatorsHandler(SemanticPosition semanticPosition) {
            _semanticPosition = semanticPosition;
        }

        /// <summary>
        /// The operator kind must be a key of _unaryOps, otherwise the dictionary indexer throws.
        /// An enum operand keeps its enum type, so the bitwise complement of an enum flag is still
        /// that enum.
        /// </summary>
        public IDataValue PerformUnaryOperation(IDataValue operand, Microsoft.CodeAnalysis.CSharp.SyntaxKind unaryOperation) {
            var primitiveOperand = ConvertEnumToPrimitiveRepresentation(operand);
            object result = _unaryOps[unaryOperation](primitiveOperand.PrimitiveValue);

            if (!operand.IsEnum())
                return new DebugValue(new PrimitiveDebugProperty(result), false);
            else
                return new DebugValue(new EnumDebugProperty((INamedTypeSymbol)operand.GetConcreteType(), result), false);
        }


        /// <summary>
        /// Applies the operator to both operands' primitive values (enums by their numbers). A
        /// comparison gives a bool; any other result on an enum operand stays of that enum type.
        /// </summary>
        public IDataValue PerformBinaryOperation(Microsoft.CodeAnalysis.CSharp.SyntaxKind binaryOperation, List<IDataValue> operands) {
            // Only the first enum operand decides the result type. For example, an enum OR enum
            // stays an enum, while an enum == enum gives a bool because of the check below.
            var enumOperand = operands.FirstOrDefault(o => o.IsEnum());
            var values = operands.Select(ConvertEnumToPrimitiveRepresentation).Select(o => o.PrimitiveValue).ToList();
            // Only the first two values are used, so a list with fewer than two throws.
            object result = _binaryOps[binaryOperation](values[0], values[1]);

            if (enumOperand == null || result is bool)
                return new DebugValue(new PrimitiveDebugProperty(result), false);
            else
                return new DebugValue(new EnumDebugProperty((INamedTypeSymbol)enumOperand.GetConcreteType(), result), false);
        }
    
        private IDataValue ConvertEnumToPrimitiveRepresentation(IDataValue dataValue) {
            var enumType = dataValue.GetConcreteType() as INamedTypeSymbol;
            if (enumType != null && enumType.IsEnum()) {
                // Each '|' segment becomes a constant of the underlying type. For example,
                // segments resolving to 1 and 4 aggregate with the OR lambda to 5. A single
                // segment is returned as it is, because Aggregate without a seed does not call the
                // lambda for one element.
                dynamic primitiveValue = dataValue.ToString().Split('|')
                                                .Select(o => GetEnumConstantValue(o, enumType.EnumUnderlyingType.SpecialType))
                                                .Aggregate(_binaryOps[SyntaxKind.BitwiseOrExpression]);
                return DebugValue.CreateValue(primitiveValue);
            }

            return dataValue;
        }

        private object GetEnumConstantValue(string enumAsString, SpecialType underlyingType) {
            // Text containing ')' is read as the number after the last ')'. For example, "(E)3"
            // gives "3", which is parsed as 3 according to the underlying type.
            var parts = enumAsString.Split(')');
            if (parts.Length > 1) {
                return ParseEnum(parts.Last(), underlyingType);
            }
            // Any other text is parsed as an expression and bound at the debugger position. The
            // bound symbol must be a field, whose ConstantValue is returned.
            var expression = SyntaxFactory.ParseExpression(enumAsString);
            return ((IFieldSymbol)_semanticPosition.SemanticModel.GetSpeculativeSymbolInfo(_semanticPosition.DebuggerPosition, expression, SpeculativeBindingOption.BindAsExpression).Symbol).ConstantValue;
        }

        private object ParseEnum(string numericValue, SpecialType underlyingType) {
            // Each underlying type is parsed with its own Parse, so the boxed number matches the
            // enum's storage. Unlisted kinds fall back to UInt64.
            switch (underlyingType) {
                case SpecialType.System_Int64:
                    return Int64.Parse(numericValue);
                case SpecialType.System_Int32:
                    return Int32.Parse(numericValue);
                case SpecialType.System_Int16:
                    return Int16.Parse(numericValue);  
                case SpecialType.System_SByte:
                    return SByte.Parse(numericValue);
                case SpecialType.System_UInt64:
                    return UInt64.Parse(numericValue);
                case SpecialType.System_UInt32:
                    return UInt32.Parse(numericValue);
                case SpecialType.System_UInt16:
                    return UInt16.Parse(numericValue);
                case SpecialType.System_Byte:
                    return Byte.Parse(numericValue);
                default:
                    return UInt64.Parse(numericValue);
            }
        }


        /// <summary>
        /// Being dynamic, these follow C# operator rules on the runtime types. The increment and
        /// decrement entries return the changed value without writing back to the operand.
        /// </summary>
        static Dictionary<SyntaxKind, Func<dynamic, dynamic>> _unaryOps = new Dictionary<SyntaxKind, Func<dynamic, dynamic>> {
            {SyntaxKind.PreDecrementExpression,     a => --a},
            {SyntaxKind.PreIncrementExpression,     a => ++ a},
            {SyntaxKind.UnaryMinusExpression,       a => -a},
            {SyntaxKind.UnaryPlusExpression,        a => +a},
            {SyntaxKind.LogicalNotExpression,       a => !a},
            {SyntaxKind.BitwiseNotExpression,       a => ~a}
        };

        /// <summary>
        /// Dispatch happens at runtime on the boxed types, so 7 / 2 on two ints gives 3. For the
        /// logical entries both arguments are already evaluated, so nothing short-circuits.
        /// </summary>
        static Dictionary<SyntaxKind, Func<dynamic, dynamic, dynamic>> _binaryOps = new Dictionary<SyntaxKind, Func<dynamic, dynamic, dynamic>> {
            {SyntaxKind.AddExpression,                          (a,b) => a+b},
            {SyntaxKind.BitwiseAndExpression,                   (a,b) => a & b},
            {SyntaxKind.BitwiseOrExpression,                    (a,b) => a | b},
            {SyntaxKind.CoalesceExpression,                     (a,b) => a ?? b},
            {SyntaxKind.DivideExpression,                       (a,b) => a / b},
            {SyntaxKind.EqualsExpression,                       (a,b) => a == b},
            {SyntaxKind.EqualsEqualsToken,                      (a,b) => a == b},
            {SyntaxKind.ExclusiveOrExpression,                  (a,b) => a ^ b},
            {SyntaxKind.GreaterThanExpression,                  (a,b) => a > b},
            {SyntaxKind.GreaterThanOrEqualExpression,           (a,b) => a >= b},
            {SyntaxKind.LeftShiftExpression,                    (a,b) => a << b},
            {SyntaxKind.LessThanExpression,                     (a,b) => a < b},
            {SyntaxKind.LessThanOrEqualExpression,              (a,b) => a <= b},
            {SyntaxKind.LogicalAndExpression,                   (a,b) => (bool)(a && b)},
            {SyntaxKind.LogicalOrExpression,                    (a,b) => (bool)(a || b)},
            {SyntaxKind.ModuloExpression,                       (a,b) => a % b},
            {SyntaxKind.MultiplyExpression,                     (a,b) => a * b},
            {SyntaxKind.NotEqualsExpression,                    (a,b) => a != b},
            {SyntaxKind.RightShiftExpression,                   (a,b) => a >> b},
            {SyntaxKind.SubtractExpression,                     (a,b) => a - b}
        };

    }
}
