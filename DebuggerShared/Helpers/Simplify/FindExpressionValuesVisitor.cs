/*
 * Walks the syntax of a C# statement and, for each sub-expression it can reason about, works out a
 * value from debugger data and records it in the binder, so the statement can be shown with every
 * part's result. FindValues is the entry point: it builds the operators handler for the node's
 * position, hands the node to the subclass's FindValuesImpl, which drives the Visit overrides,
 * then strips rewrite-generated nodes and returns the binder's result. Evaluate is the recursion
 * step every handler uses: it visits a child and reads back whatever was bound to it, so a null
 * return means the child could not be valued, and parents then usually bind nothing or null
 * themselves. Variables come from pre-execution values keyed by the expression's text, while
 * calls, property getters, user-defined operators and conversions go to the invocation result
 * obtainer instead of being run. Branches not taken by conditionals, ?. and short-circuit
 * operators are marked unevaluated instead of visited.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using DataValueSharedInterfaces;
using DebuggerShared.Hud.Implementation.Precognition.ExceptionPrecognition;
using DebuggerShared.ContextActions;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Extension_Methods.DotNet_Extensions;
using DebuggerShared.Extension_Methods.Helpers;
using DebuggerShared.Helpers;
using DebuggerShared.Helpers.Exceptions;
using DebuggerShared.Helpers.Simplify;
using DebuggerShared.Roslyn;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;
using EnvDTE90a;
using JetBrains.Annotations;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis.Shared.Extensions;
using Microsoft.CSharp.RuntimeBinder;
using Microsoft.VisualStudio.Debugger.Interop;
using ProfilingServerShared;
using SafeDebuggerShared.Helpers;

namespace DebuggerShared.Helpers.Simplify
{
    internal abstract partial class FindExpressionValuesVisitor : CSharpSyntaxWalker
    {
        /// <summary>
        /// Holds every computed value per syntax node and supplies pre- and post-execution debugger
        /// values; handlers write their results here and Evaluate reads them back.
        /// </summary>
        protected readonly ExpressionValueBinder _binder;
        /// <summary>
        /// Used to resolve symbols and types for every node; it is also the model handed to the
        /// string concat analyzer and the operators handler.
        /// </summary>
        protected SemanticModel _semanticModel;
        private readonly IInvocationResultObtainer _invocationResultObtainer;
        private readonly DataValueToCodeLiteralConverter _dataValueToCodeConverter;
        private readonly Debugger4 _debugger;
        private readonly StringConcatAnalyzer _stringConcatAnalyzer;
        private readonly SideEffectAnalyzer _sideEffectAnalyzer;
        /// <summary>
        /// Created anew on each FindValues call, so it is null until FindValues runs, and every
        /// handler that uses it must be reached through FindValues.
        /// </summary>
        protected OperatorsHandler _operatorsHandler;
        protected abstract string FeatureName { get; }

        /// <summary>
        /// The string concat analyzer is built over the semantic model passed here, so later
        /// assigning _semanticModel does not change the model that analyzer uses.
        /// </summary>
        protected FindExpressionValuesVisitor(SemanticModel semanticModel, Debugger4 debugger,
            ExpressionValueBinder binder, IInvocationResultObtainer invocationResultObtainer,
            [NotNull] SideEffectAnalyzer sideEffectAnalyzer)
        {
            // The null check runs only in debug builds; release builds accept null without
            // complaint.
            Debug.Assert(sideEffectAnalyzer != null);
            _sideEffectAnalyzer = sideEffectAnalyzer;
            _semanticModel = semanticModel;
            _debugger = debugger;
            _binder = binder;
            _invocationResultObtainer = invocationResultObtainer;
            _stringConcatAnalyzer = new StringConcatAnalyzer(semanticModel);
            _dataValueToCodeConverter = new DataValueToCodeLiteralConverter();
        }

        /// <summary>
        /// Runs one full pass over syntaxNode and returns the binder's accumulated result, which
        /// may be partial when evaluation stopped with a failure.
        /// </summary>
        public StatementVisualizationResult FindValues(SyntaxNode syntaxNode)
        {
            try
            {
                // The handler's semantic position is anchored at the start of the node being
                // evaluated, so operator resolution uses the scope at that point.
                _operatorsHandler = new OperatorsHandler(new DebuggerShared.Visualizer.SemanticPosition(_semanticModel, syntaxNode.SpanStart));
                FindValuesImpl(syntaxNode);
            }
            catch (SolvaVexException e)
            {
                // Only SolvaVexException is caught here; any other exception escapes and skips the
                // cleanup and the return below.
                HandleExceptionGracefully(e);
            }
            // Runs after both success and the caught failure, so the returned result never keeps
            // nodes that syntax rewriting added.
            _binder.RemoveSyntaxRewritingGeneratedNodes();
            return _binder.Result;
        }

        protected abstract void FindValuesImpl(SyntaxNode node);

        /// <summary>
        /// Only the governing expression is visited; case labels and section bodies are never
        /// walked, so nothing inside them gets a value.
        /// </summary>
        public override void VisitSwitchStatement(SwitchStatementSyntax node)
        {
            Visit(node.Expression);
        }

        /// <summary>
        /// Visiting the from clause gives its source expression a value, while the query itself is
        /// bound to PurposelyMissingDataValue, a deliberate marker that differs from leaving it
        /// unbound.
        /// </summary>
        public override void VisitQueryExpression(QueryExpressionSyntax node)
        {
            Visit(node.FromClause);
            _binder.Bind(node, new PurposelyMissingDataValue());
        }

        public override void VisitAnonymousMethodExpression(AnonymousMethodExpressionSyntax node)
        {
            //We do not interpret anonymous method invocations.
        }

        /// <summary>
        /// Arguments and initializer are evaluated so their values show, but no value is bound to
        /// the creation node itself, so a parent's Evaluate of it returns whatever the binder holds
        /// for an unbound node.
        /// </summary>
        public override void VisitObjectCreationExpression(ObjectCreationExpressionSyntax node)
        {
            Evaluate(node.ArgumentList);
            Evaluate(node.Initializer);
        }

        /// <summary>
        /// A ref argument is bound to both its value before the call (looked up by the expression's
        /// text) and its value after; an out argument has only an after value; any other argument
        /// just evaluates its expression.
        /// </summary>
        public override void VisitArgument(ArgumentSyntax node)
        {
            if (node.RefOrOutKeyword.IsKind(SyntaxKind.RefKeyword))
            {
                _binder.Bind(node, _binder.GetPreExecutionValue(node.Expression.ToString()), _binder.GetPostExecutionValue(node));
            }
            else if (node.RefOrOutKeyword.IsKind(SyntaxKind.OutKeyword))
            {
                _binder.Bind(node, _binder.GetPostExecutionValue(node));
            } else {
                Evaluate(node.Expression);
            }
        }

        /// <summary>
        /// User-defined operators are tried first; then a plain "=" evaluates its operands and gets
        /// the assignment's own value from the invocation result obtainer with no symbol; compound
        /// assignments go to string concatenation handling and, failing that, to operator
        /// arithmetic.
        /// </summary>
        public override void VisitAssignmentExpression(AssignmentExpressionSyntax node)
        {
            if(TryHandleOverloadedOperator(node))
            {
                return;
            }
            if (node.IsKind(SyntaxKind.SimpleAssignmentExpression))
            {
                HandleSimpleAssignment(node);
                var value = _invocationResultObtainer.GetInvocationReturnValue(_semanticModel, null, node);
                _binder.Bind(node, value);
            }
            else if (TryHandleWithStringConcat(node))
            {
                //No need to do anything else here.
            }
            else
            {
                HandleOperationAssignment(node);
            }
        }

        /// <summary>
        /// Returns true only when the node resolves to a method symbol that is not a built-in
        /// operator, such as op_Addition for TimeSpan t1 + t2; both operands are evaluated for
        /// display and the result comes from the invocation result obtainer instead of being
        /// computed here. Built-in operators or unresolved nodes return false and leave the node
        /// untouched.
        /// </summary>
        private bool TryHandleOverloadedOperator(SyntaxNode node)
        {
            // Operands are extracted only for binary and assignment nodes; any other node kind
            // yields null for both.
            var left = new SwitchOnType<SyntaxNode, SyntaxNode>(node).Case((BinaryExpressionSyntax n) => n.Left)
                    .Case((AssignmentExpressionSyntax n) => n.Left)
                    .Default(_ => null);
            var right = new SwitchOnType<SyntaxNode, SyntaxNode>(node).Case((BinaryExpressionSyntax n) => n.Right)
                    .Case((AssignmentExpressionSyntax n) => n.Right)
                    .Default(_ => null);
            var calledMethod = _semanticModel.GetSymbolInfo(node).Symbol as IMethodSymbol;
            if (calledMethod != null && calledMethod.MethodKind != MethodKind.BuiltinOperator)
            {
                Evaluate(left);
                Evaluate(right);
                _binder.Bind(node, GetInvocationReturnValue(calledMethod, node));
                return true;
            }
            return false;
        }

        /// <summary>
        /// The receiver is always evaluated first so its value shows; the member itself is then
        /// either an array Length computed locally or an identifier lookup.
        /// </summary>
        public override void VisitMemberAccessExpression(MemberAccessExpressionSyntax node)
        {
            var value = Evaluate(node.Expression);
            var symbol = _semanticModel.GetSymbolInfo(node).Symbol;
            // The shortcut applies only to a known, valid receiver whose member is array Length
            // and whose declared array type has rank 1; multi-dimensional arrays fall through to
            // the identifier lookup.
            if((value != null) && (!(value is InvalidDataValue)) && symbol.IsArrayLength() && (((IArrayTypeSymbol)value.GetDeclaredType()).Rank == 1))
            {
                // The length is read from the value's display text between the first '[' and ']':
                // text such as int[3] splits into "int", "3" and "" so element 1 gives 3.
                var count = int.Parse(value.ToString().Split('[', ']')[1]);
                _binder.Bind(node, DebugValue.CreateValue(count));
            }
            else
            {
                HandleIdentifier(node);
            }
        }

        /// <summary>
        /// Handles the member after a "?." operator; a property's value comes from the invocation
        /// result obtainer, and anything else is looked up as an identifier.
        /// </summary>
        public override void VisitMemberBindingExpression(MemberBindingExpressionSyntax node)
        {
            var symbol = _semanticModel.GetSymbolInfo(node);
            var property = symbol.Symbol as IPropertySymbol;
            if(property != null)
            {
                var value = _invocationResultObtainer.GetInvocationReturnValue(_semanticModel, property, node);
                _binder.Bind(node, value);
            }
            else
            {
                HandleIdentifier(node);
            }
        }

        /// <summary>
        /// Handles an index after "?." such as a?[i]; the receiver comes from the conditional
        /// returned by AugmentConditional and its value is read from the binder instead of visited
        /// again, which relies on VisitConditionalAccessExpression having already evaluated that
        /// receiver.
        /// </summary>
        public override void VisitElementBindingExpression(ElementBindingExpressionSyntax node)
        {
            var conditional = node.AugmentConditional();
            var expressionNode = conditional.Expression;
            var expressionValue = _binder.GetBoundValue(expressionNode);
            HandleIndexerExpression(node, node.ArgumentList, expressionNode, expressionValue);
        }

        public override void VisitConditionalAccessExpression(ConditionalAccessExpressionSyntax node)
        {
            var conditionValue = Evaluate(node.Expression);
            // An unknown receiver leaves the whole expression unbound and the part after "?." is
            // never visited.
            if(conditionValue == null)
            {
                return;
            }
            // With a null receiver the whole expression takes that null value and the part after
            // "?." is marked unevaluated; for a?.B with a null, the display shows null and B as
            // skipped.
            if(conditionValue.IsNull)
            {
                _binder.Bind(node, conditionValue);
                _binder.MarkUnevaluated(node.WhenNotNull);
            }
            else
            {
                _binder.Bind(node, Evaluate(node.WhenNotNull));
            }
        }
        
        public override void VisitCastExpression(CastExpressionSyntax node)
        {
            // A cast of a null literal such as (string)null is bound to null directly without
            // evaluating the operand.
            if(node.Expression.IsKind(SyntaxKind.NullLiteralExpression))
            {
                _binder.Bind(node, DebugValue.CreateValue(null));
                return;
            }
            var value = Evaluate(node.Expression);
            var typeSymbol = GetRuntimeType(node.Type);
            if((value == null) || (typeSymbol == null))
            {
                return;
            }
            var typeKind = typeSymbol.TypeKind;
            IDataValue castedResult;
            var symbol = _semanticModel.GetSymbolInfo(node).Symbol; //so that an explicit conversion operator is invoked when appropriate
            // Cases are tried in order: a dynamic target keeps the value; a resolved conversion
            // symbol goes to the invocation result obtainer; an enum target wraps the primitive
            // value; any nullable type on either side leaves the cast unbound; an object target
            // and every other non-primitive pair go to CastValueToType unless the types are
            // already identical; primitive, string and decimal pairs are converted locally.
            if(typeKind == TypeKind.Dynamic)
            {
                castedResult = value;
            }
            else if(symbol != null)
            {
                castedResult = GetInvocationReturnValue(symbol, node);
            }
            else if(typeSymbol.IsEnum())
            {
                // The operand's primitive value is wrapped as a value of the target enum type, so
                // (DayOfWeek)1 keeps the underlying 1 under the enum type.
                castedResult = new DebugValue(new EnumDebugProperty((INamedTypeSymbol) typeSymbol, value.PrimitiveValue, ""),false);
            }
            else if ((typeSymbol.IsNullableType()) || (value.GetConcreteType().IsNullableType()))
            {
                return;
            }
            else if(typeSymbol.SpecialType == SpecialType.System_Object)
            {
                castedResult = CastValueToType(value, typeSymbol);
            }
            else if(value.GetConcreteType().IsStringOrPrimitiveOrDecimal() && typeSymbol.IsStringOrPrimitiveOrDecimal())
            {
                object castedObject;
                // A conversion the runtime binder rejects becomes an InvalidCastException marker,
                // so the display shows the cast would throw; casting a string holding "5" to int
                // fails this way because C# has no explicit string-to-int conversion.
                castedResult = CastToType(value.PrimitiveValue, typeSymbol.SpecialType, out castedObject) ? DebugValue.CreateValue(castedObject) : new ImplicitlyThrownExceptionDataValue(typeof(System.InvalidCastException).Name);
            }
            else
            {
                if (SymbolEqualityComparer.Comparer.Equals(value.GetConcreteType(), typeSymbol))
                {
                    castedResult = value;
                }
                else
                {
                    castedResult = CastValueToType(value, typeSymbol);
                }
            }
            _binder.Bind(node, castedResult);
        }

        /// <summary>
        /// Uses dynamic so the runtime binder applies C# explicit conversion rules to the boxed
        /// value's actual type; a boxed int 65 cast to char yields 'A'. A target outside the listed
        /// special types returns false, and only RuntimeBinderException is turned into false, so
        /// other exceptions escape to the caller.
        /// </summary>
        private bool CastToType(object primitiveValue, SpecialType castToType, out object castedObject)
        {
            try
            {
                switch (castToType)
                {
                        case Microsoft.CodeAnalysis.SpecialType.System_Boolean:
                        castedObject = (bool) (dynamic) primitiveValue;
                        return true;
                        case Microsoft.CodeAnalysis.SpecialType.System_Char:
                        castedObject = (char) (dynamic) primitiveValue;
                        return true;
                        case Microsoft.CodeAnalysis.SpecialType.System_SByte:
                        castedObject = (sbyte) (dynamic) primitiveValue;
                        return true;
                        case Microsoft.CodeAnalysis.SpecialType.System_Byte:
                        castedObject = (byte) (dynamic) primitiveValue;
                        return true;
                        case Microsoft.CodeAnalysis.SpecialType.System_Int16:
                        castedObject = (short) (dynamic) primitiveValue;
                        return true;
                        case Microsoft.CodeAnalysis.SpecialType.System_UInt16:
                        castedObject = (ushort) (dynamic) primitiveValue;
                        return true;
                        case Microsoft.CodeAnalysis.SpecialType.System_Int32:
                        castedObject = (int) (dynamic) primitiveValue;
                        return true;
                        case Microsoft.CodeAnalysis.SpecialType.System_UInt32:
                        castedObject = (uint) (dynamic) primitiveValue;
                        return true;
                        case Microsoft.CodeAnalysis.SpecialType.System_Int64:
                        castedObject = (long) (dynamic) primitiveValue;
                        return true;
                        case Microsoft.CodeAnalysis.SpecialType.System_UInt64:
                        castedObject = (ulong) (dynamic) primitiveValue;
                        return true;
                        case Microsoft.CodeAnalysis.SpecialType.System_Decimal:
                        castedObject = (decimal) (dynamic) primitiveValue;
                        return true;
                        case Microsoft.CodeAnalysis.SpecialType.System_Single:
                        castedObject = (float) (dynamic) primitiveValue;
                        return true;
                        case Microsoft.CodeAnalysis.SpecialType.System_Double:
                        castedObject = (double) (dynamic) primitiveValue;
                        return true;
                        case Microsoft.CodeAnalysis.SpecialType.System_DateTime:
                        castedObject = (DateTime) (dynamic) primitiveValue;
                        return true;
                        case Microsoft.CodeAnalysis.SpecialType.System_String:
                        castedObject = (string) (dynamic) primitiveValue;
                        return true;
                        default:
                        castedObject = null;
                        return false;
                }
            }
            catch (RuntimeBinderException)
            {
                castedObject = null;
                return false;
            }
        }

        /// <summary>
        /// Subclasses may override how a call, getter, operator or conversion is valued; the base
        /// version passes the semantic model, symbol and node straight to the invocation result
        /// obtainer.
        /// </summary>
        protected virtual IDataValue GetInvocationReturnValue([NotNull]ISymbol symbol, [NotNull]SyntaxNode node)
        {
            return _invocationResultObtainer.GetInvocationReturnValue(_semanticModel, symbol, node);
        }

        private IDataValue CastValueToType([NotNull] IDataValue value, [NotNull]ITypeSymbol targetType)
        {
            var concreteValueType = value.GetConcreteType();
            if((concreteValueType != null) && SymbolEqualityComparer.Comparer.Equals(concreteValueType, targetType) && concreteValueType.IsStringOrPrimitiveOrEnumOrDecimal())
            {
                //Some code paths for some reason, bypass PerformImplicitConversion which checks if the value being cast is primitive and the target type is nullable (so we get another chance here
                return DebugValue.CreateValue(concreteValueType);
            }
            // A value whose concrete type already implements the target interface, or whose
            // concrete type is a COM type, is returned unchanged without asking the debugger.
            if((concreteValueType != null) && concreteValueType.AllInterfaces.Contains(targetType, SymbolEqualityComparer.Comparer)
                                               || concreteValueType.IsComType())
            {
                return value;
            }
            // A value whose concrete type derives from the target is returned unchanged, except
            // that before VS14 a non-null value goes on to the debugger cast instead.
            if((concreteValueType != null) && concreteValueType.GetInheritanceHierarchy().Contains(targetType, SymbolEqualityComparer.Comparer) && !(VisualStudioServices.PreVS14 && !value.IsNull))
            {
                return value;
            }
            // An enum cast to a numeric type keeps the enum value as is when both the target and
            // the enum's underlying type are in RoslynConsts.NumericTypes.
            if (concreteValueType != null && concreteValueType.IsEnum())
            {
                var enumType = ((INamedTypeSymbol)concreteValueType).EnumUnderlyingType;
                if (RoslynConsts.NumericTypes.Contains(targetType.SpecialType) && RoslynConsts.NumericTypes.Contains(enumType.SpecialType))
                {
                    return value;
                }
            }
            // Otherwise the debugger performs the cast by the target's fully qualified metadata
            // name, and a null result becomes an InvalidCastException marker.
            return value.CastTo(targetType.GetFullyQualifiedMetadataName())
                // we have a sensible cast exception here
                ?? new ImplicitlyThrownExceptionDataValue(typeof (InvalidCastException).Name);
        }

        /// <summary>
        /// The condition is evaluated first; for x &gt; 0 ? a : b with a true condition, only a is
        /// evaluated and bound to the whole expression and b is marked unevaluated. An unknown
        /// condition leaves both branches unvisited and the expression unbound.
        /// </summary>
        public override void VisitConditionalExpression(ConditionalExpressionSyntax node)
        {
            var conditionValue = Evaluate(node.Condition);
            if(conditionValue == null)
            {
                return;
            }
            // The condition's primitive value must be a boxed bool; any other boxed type makes
            // this cast throw.
            var isTrue = (bool)conditionValue.PrimitiveValue;
            var unevaluatedNode = isTrue ? node.WhenFalse : node.WhenTrue;
            var evaluatedNode = isTrue ? node.WhenTrue : node.WhenFalse;
            _binder.MarkUnevaluated(unevaluatedNode);
            _binder.Bind(node, Evaluate(evaluatedNode));
        }

        public override void VisitElementAccessExpression(ElementAccessExpressionSyntax node)
        {
            
            var expressionNode = node.Expression;
            HandleIndexerExpression(node, node.ArgumentList, expressionNode, Evaluate(expressionNode));
        }

        /// <summary>
        /// All index arguments are evaluated first so they show even when the element itself cannot
        /// be valued. For arrays, a known receiver and every index are required, a pre-execution
        /// value looked up by the full text such as arr[i] wins, and otherwise the element is read
        /// through the debugger unless IsTargetOfAssignment reports the node. Any other type's
        /// indexer is valued as a call through GetInvocationReturnValue.
        /// </summary>
        private void HandleIndexerExpression(ExpressionSyntax node, BaseArgumentListSyntax argsList, ExpressionSyntax expression, IDataValue expressionValue)
        {
            var arguments = argsList.Arguments.Select(a => Evaluate(a.Expression)).ToArray();
            var type = _semanticModel.GetTypeInfo(expression).Type;
            if((type != null) && (type.TypeKind == TypeKind.Array))
            {
                if((expressionValue == null) || (arguments.Any(i => (i == null))))
                {
                    return;
                }
                var preExecutionValue = _binder.GetPreExecutionValue(node.ToString());
                if(preExecutionValue != null)
                {
                    _binder.Bind(node, preExecutionValue);
                    return;
                }
                if(!IsTargetOfAssignment(node))
                {
                    _binder.Bind(node, expressionValue.GetArrayElement(arguments));
                }
            } else {
                _binder.Bind(node, GetInvocationReturnValue(_semanticModel.GetSymbolInfo(node).Symbol, node));
            }
        }

        /// <summary>
        /// Only the incrementors are evaluated; initializers, the condition and the body are not
        /// visited.
        /// </summary>
        public override void VisitForStatement(ForStatementSyntax node)
        {
            node.Incrementors.ForEach(i => Evaluate(i));
        }

        public override void VisitIdentifierName(IdentifierNameSyntax node)
        {
            HandleIdentifier(node);
        }

        public override void VisitInvocationExpression(InvocationExpressionSyntax node)
        {
            // Children such as the receiver and arguments are visited first so their values are
            // bound before the call's own value is requested.
            DefaultVisit(node);
            var symbol = _semanticModel.GetSymbolInfo(node).Symbol as IMethodSymbol;
            // LINQ methods that IsLinqMethodsThatReturnIEnumerable recognizes are left unbound
            // after their children are shown.
            if(symbol != null && symbol.IsLinqMethodsThatReturnIEnumerable())
            {
                return;
            }
            _binder.Bind(node, GetInvocationReturnValue(_semanticModel.GetSymbolInfo(node).Symbol, node));
        }

        public override void VisitLiteralExpression(LiteralExpressionSyntax node)
        {
            var valueText = node.Token.ValueText;
            // A literal whose text is null or Nothing binds a null value; any other literal binds
            // the token's parsed value, so 0x10 binds 16.
            _binder.Bind(node, valueText == "null" || valueText == "Nothing" ? DebugValue.CreateValue(null) : DebugValue.CreateValue(node.Token.Value));
        }

        /// <summary>
        /// The value passes straight through, so (x) shows the same value as x.
        /// </summary>
        public override void VisitParenthesizedExpression(ParenthesizedExpressionSyntax node)
        {
            _binder.Bind(node, Evaluate(node.Expression));
        }

        public override void VisitParenthesizedLambdaExpression(ParenthesizedLambdaExpressionSyntax node)
        {
            //We do not interpret anonymous method invocations
        }

        /// <summary>
        /// The operand is evaluated first; a user-defined operator is valued as a call, while a
        /// built-in one is computed by the operators handler only when the operand is known, so -x
        /// with x equal to 5 gives -5.
        /// </summary>
        public override void VisitPrefixUnaryExpression(PrefixUnaryExpressionSyntax node)
        {
            var operand = Evaluate(node.Operand);
            var symbol = _semanticModel.GetSymbolInfo(node).Symbol as IMethodSymbol;
            if(symbol != null && symbol.MethodKind != MethodKind.BuiltinOperator)
            {
                var invocationReturnValue = GetInvocationReturnValue(symbol, node);
                _binder.Bind(node, invocationReturnValue);
            } else if(operand != null)
            {
                _binder.Bind(node, _operatorsHandler.PerformUnaryOperation(operand, node.Kind()));
            }
        }

        public override void VisitSimpleLambdaExpression(SimpleLambdaExpressionSyntax node)
        {
            //We do not interpret anonymous method invocations
        }

        public override void VisitThisExpression(ThisExpressionSyntax node)
        {
            // In this.Name only the whole member access is bound; a bare this, as in an argument,
            // takes the post-execution value.
            if(node.Parent is MemberAccessExpressionSyntax)
            {
                //No need to bind to 'this' as we bind to the containing node.
                return;
            }
            _binder.Bind(node, _binder.GetPostExecutionValue(node));
        }

        public override void VisitTypeOfExpression(TypeOfExpressionSyntax node)
        {
            // typeof(T) is valued as a call to Type.GetTypeFromHandle with the type syntax as the
            // node; Single() requires exactly one member of that name.
            var getTypeFromHandle = _semanticModel.Compilation.GetTypeSymbol<Type>().GetMembers("GetTypeFromHandle").Single();
            _binder.Bind(node, GetInvocationReturnValue(getTypeFromHandle, node.Type));
        }

        public override void VisitInterpolatedStringExpression(InterpolatedStringExpressionSyntax node)
        {
            // Consume forces the lazy Select to run, so every interpolation hole is evaluated and
            // shown before the whole string is valued through the first string.Format member.
            node.ChildNodes().OfType<InterpolationSyntax>().Select(Evaluate).Consume();
            _binder.Bind(node, GetInvocationReturnValue(_semanticModel.Compilation.GetTypeSymbol<string>().GetMembers("Format").First(), node));
        }

        /// <summary>
        /// Visits the node and then reads back what was bound to it; a null result means no handler
        /// could value the node.
        /// </summary>
        protected IDataValue Evaluate(SyntaxNode node)
        {
            Visit(node);
            return _binder.GetBoundValue(node);
        }

        /// <summary>
        /// Returns Roslyn's static type, except for a type parameter, whose concrete type comes
        /// from the pre-execution value looked up by the parameter's text, such as T. Returns null
        /// when Roslyn has no type.
        /// </summary>
        protected ITypeSymbol GetRuntimeType(ExpressionSyntax node)
        {
            var typeSymbol = _semanticModel.GetTypeInfo(node).Type;
            if(typeSymbol == null)
            {
                return null;
            }
            if(typeSymbol.TypeKind != TypeKind.TypeParameter)
            {
                return typeSymbol;
            }
            return _binder.GetPreExecutionValue(typeSymbol.ToString()).GetConcreteType();
        }

        /// <summary>
        /// The left side is evaluated and the right side's type is resolved through GetRuntimeType,
        /// so a type parameter such as T uses its concrete type.
        /// </summary>
        private void HandleAsExpression(BinaryExpressionSyntax node)
        {
            var value = Evaluate(node.Left);
            var runtimeTypeSymbol = GetRuntimeType(node.Right);
            _binder.Bind(node, DetermineAsExpressionResult(value, runtimeTypeSymbol));
        }

        /// <summary>
        /// A null result means the outcome is unknown: no value, no concrete type, or a COM or
        /// error type. A base type in the hierarchy goes through the debugger cast by display name,
        /// falling back to the value itself; an implemented interface keeps the value; otherwise
        /// the result is a null value, so an object holding a string with "as Stream" yields null.
        /// </summary>
        private static IDataValue DetermineAsExpressionResult(IDataValue value, ITypeSymbol asTargetType)
        {
            if (value == null)
            {
                return null;
            }
            var concreteValueType = value.GetConcreteType();
            if (concreteValueType == null || concreteValueType.IsComType() || concreteValueType.IsErrorType())
            {
                return null;
            }
            if (concreteValueType.GetInheritanceHierarchy().Contains(asTargetType))
            {
                return value.CastTo(asTargetType.ToString()) ?? value;
            }
            if (concreteValueType.AllInterfaces.Contains(asTargetType))
            {
                return value;
            }
            return DebugValue.CreateValue(null);
        }

        /// <summary>
        /// Computes the operator only when both operands are known strings, primitives, decimals or
        /// enums; any other combination binds null.
        /// </summary>
        private void HandleBinaryExpression(BinaryExpressionSyntax node, IDataValue leftValue, IDataValue rightValue)
        {
            IDataValue evaluatedValue = null;
            if((leftValue != null) && (rightValue != null) && leftValue.IsStringOrPrimitiveOrDecimalOrEnum()
                && rightValue.IsStringOrPrimitiveOrDecimalOrEnum())
            {
                evaluatedValue = _operatorsHandler.PerformBinaryOperation(node.Kind(), new List<IDataValue>() { leftValue, rightValue });
            }
            _binder.Bind(node, evaluatedValue);
        }

        /// <summary>
        /// The failure message is taken from the exception's inner exception and the whole
        /// exception is logged.
        /// </summary>
        private void HandleExceptionGracefully(Exception e)
        {
            _binder.MarkFailure(e.InnerException.Message);
            ErrorNotificationLogger.LogException(e);
        }

        /// <summary>
        /// Both operands are always evaluated; if either is unknown the result is null. With a null
        /// operand, == is true only when both are null and != is its negation. Primitive-like
        /// operands use the operators handler; other values compare memory addresses, and the
        /// result stays null when any address is unavailable.
        /// </summary>
        private void HandleEqualsOrNotEquals(BinaryExpressionSyntax node)
        {
            IDataValue evaluated = null;
            var operands = new[] { node.Left, node.Right }.Select(Evaluate).ToList();
            if(operands.Any(op => op == null))
            {
                _binder.Bind(node, null);
                return;
            }
            else if(operands.Any(v => v.IsNull) && node.IsKind(SyntaxKind.EqualsExpression))
            {
                evaluated = DebugValue.CreateValue(operands.All(v => v.IsNull));
            }
            else if(operands.Any(v => v.IsNull) && node.IsKind(SyntaxKind.NotEqualsExpression))
            {
                evaluated = DebugValue.CreateValue(!operands.All(v => v.IsNull));
            } else if(operands.All(op => op.IsStringOrPrimitiveOrDecimalOrEnum()))
            {
                evaluated = _operatorsHandler.PerformBinaryOperation(node.Kind(), operands);
            } else
            {
                var referenceEquals = AreReferenceEqual(operands);
                if(referenceEquals != null && node.IsKind(SyntaxKind.EqualsExpression))
                {
                    evaluated = DebugValue.CreateValue(AreReferenceEqual(operands) == true);
                } else if(referenceEquals != null && node.IsKind(SyntaxKind.NotEqualsExpression))
                {
                    evaluated = DebugValue.CreateValue(AreReferenceEqual(operands) == false);
                }
            }
            _binder.Bind(node, evaluated);
        }


        /// <summary>
        /// Returns null when any operand has no address, and otherwise true only when every address
        /// is identical; addresses is a lazy query, so GetMemoryAddress runs again for the Distinct
        /// count.
        /// </summary>
        private bool? AreReferenceEqual([NotNull] List<IDataValue> operands)
        {
            var addresses = operands.Select(GetMemoryAddress);
            if(addresses.Any(a => a == null))
            {
                return null;
            }
            return addresses.Distinct().Count() == 1;
        }

        [CanBeNull]
        private string GetMemoryAddress(IDataValue value)
        {
            // Only a DebugValue can supply a memory address; any other implementation counts as
            // unknown.
            var debugValue = value as DebugValue;
            if(debugValue != null)
            {
                return debugValue.GetMemoryAddress();
            }
            return null;
        }

        /// <summary>
        /// Each read builds a new position anchored at the start of the expression being visualized
        /// in the binder's result.
        /// </summary>
        public DebuggerShared.Visualizer.SemanticPosition SemanticPosition => new DebuggerShared.Visualizer.SemanticPosition(_semanticModel, _binder.Result.ExpressionBeingVisualized.SpanStart);

        /// <summary>
        /// A value bound for an out variable at the symbol's first location wins. Events, fields,
        /// locals and parameters are then looked up by the node's text; a property uses that lookup
        /// and otherwise values its getter over the complete expression. Methods, types and
        /// unresolved names get no value and nothing is bound.
        /// </summary>
        private void HandleIdentifier(SyntaxNode node)
        {
            var symbol = _semanticModel.GetSymbolInfo(node).Symbol;
            IDataValue value;
            if(symbol != null && _binder.TryGetOutVarValue(symbol.Locations.First(), out value))
            {
                _binder.Bind(node, value);
                return;
            }
            value =
                    new SwitchOnType<ISymbol, IDataValue>(symbol)
                        .Case((IEventSymbol s) => _binder.GetPreExecutionValue(node.ToString()))
                        .Case((IFieldSymbol s) => _binder.GetPreExecutionValue(node.ToString()))
                        .Case((ILocalSymbol s) => _binder.GetPreExecutionValue(node.ToString()))
                        .Case((IParameterSymbol s) => _binder.GetPreExecutionValue(node.ToString()))
                        .Case((IPropertySymbol s) => _binder.GetPreExecutionValue(node.ToString()) ?? GetInvocationReturnValue(s, node.GetCompleteExpression()))
                        .Default(s => null);
            if(value != null)
            {
                // When the identifier is an argument by itself, the value is bound to the argument
                // node instead of the identifier.
                if(node.Parent is ArgumentSyntax)
                {
                    _binder.Bind(node.Parent, value);
                }
                else
                {
                    _binder.Bind(node, value);
                }
            }
        }

        /// <summary>
        /// Only the member's value expression is evaluated; the anonymous object itself is never
        /// bound.
        /// </summary>
        public override void VisitAnonymousObjectMemberDeclarator(AnonymousObjectMemberDeclaratorSyntax node)
        {
            Evaluate(node.Expression);
        }

        private void HandleIsExpression(BinaryExpressionSyntax node)
        {
            if(node.ToString() == "nameof")
            {
                return;
            }
            var value = Evaluate(node.Left);
            if(value == null)
            {
                _binder.Bind(node, null);
                return;
            }
            // A null value is never an instance of any type, so null is x binds false without
            // looking at the target type.
            if(value.IsNull)
            {
                _binder.Bind(node, DebugValue.CreateValue(false));
                return;
            }
            var concreteValueType = value.GetConcreteType();
            if((concreteValueType == null) || concreteValueType.IsComType() || concreteValueType.IsErrorType())
            {
                _binder.Bind(node, null);
                return;
            }
            var targetTypeSymbol = GetRuntimeType(node.Right);
            // True when the target type appears among the value's interfaces or its inheritance
            // chain, so a string value is IComparable binds true.
            _binder.Bind(node, DebugValue.CreateValue(concreteValueType.AllInterfaces.Concat(concreteValueType.GetInheritanceHierarchy()).Any(t => SymbolEqualityComparer.Comparer.Equals(t, targetTypeSymbol))));
        }

        private void HandleRegularBinaryExpression(BinaryExpressionSyntax node)
        {
            // Both operands are always evaluated, left before right, before the operator is
            // applied.
            HandleBinaryExpression(node, Evaluate(node.Left), Evaluate(node.Right));
        }

        /// <summary>
        /// For a ?? b with a non-null, x &amp;&amp; y with x false, or x || y with x true, the left
        /// value is the result and the right side is marked unevaluated; otherwise the right side
        /// is evaluated and the operator computed. An unknown left side binds null and never visits
        /// the right.
        /// </summary>
        private void HandleShortCircuitingBinaryExpression(BinaryExpressionSyntax node)
        {
            var leftValue = Evaluate(node.Left);
            if(leftValue == null)
            {
                _binder.Bind(node, null);
            }
            else if((node.IsKind(SyntaxKind.CoalesceExpression) && !leftValue.IsNull)
                    || (node.IsKind(SyntaxKind.LogicalAndExpression) && (leftValue.GetBooleanValue() == false))
                    || (node.IsKind(SyntaxKind.LogicalOrExpression) && (leftValue.GetBooleanValue() == true)))
            {
                _binder.Bind(node, leftValue);
                _binder.MarkUnevaluated(node.Right);
            }
            else
            {
                HandleBinaryExpression(node, leftValue, Evaluate(node.Right));
            }
        }

        /// <summary>
        /// For targets such as obj.Field or arr[i], only the receiver and the indices are
        /// evaluated, never the target itself; the right side is always evaluated last.
        /// </summary>
        protected virtual void HandleSimpleAssignment(AssignmentExpressionSyntax node)
        {
            var memberAccess = node.Left as MemberAccessExpressionSyntax;
            if(memberAccess != null)
            {
                Evaluate(memberAccess.Expression);
            }
            var elementAccess = node.Left as ElementAccessExpressionSyntax;
            if(elementAccess != null)
            {
                Evaluate(elementAccess.Expression);
                Evaluate(elementAccess.ArgumentList);
            }
            Evaluate(node.Right);
        }

        /// <summary>
        /// Reads the left side's value before the assignment and combines it with the right side
        /// using the matching binary operator, so x += 3 with x equal to 4 computes AddExpression
        /// on 4 and 3, giving 7. The result stays null when either side is unknown or invalid.
        /// </summary>
        private void HandleOperationAssignment(AssignmentExpressionSyntax node)
        {
            //Assuming no overloading
            IDataValue value = null;
            var left = Evaluate(node.Left);
            var right = Evaluate(node.Right);
            if(left != null && !(left is InvalidDataValue) && right != null & !(right is InvalidDataValue))
            {
                value = _operatorsHandler.PerformBinaryOperation(TranslateAssignmentOperationToOperationText(node.Kind()), new List<IDataValue>() { left, right });
            }
            _binder.Bind(node, value);
        }

        /// <summary>
        /// True only when the parent is a BinaryExpressionSyntax whose kind is in
        /// RoslynConsts.Assignments and this exact node instance is its left operand.
        /// </summary>
        private static bool IsTargetOfAssignment(SyntaxNode node)
        {
            var parent = node.Parent as BinaryExpressionSyntax;
            return ((parent != null) && parent.IsKindOf(RoslynConsts.Assignments) && ReferenceEquals(node, parent.Left));
        }

        /// <summary>
        /// Maps each compound assignment kind to the binary kind the operators handler accepts; any
        /// kind not listed throws ArgumentException.
        /// </summary>
        private static SyntaxKind TranslateAssignmentOperationToOperationText(SyntaxKind kind)
        {
            switch(kind)
            {
                case SyntaxKind.AddAssignmentExpression:
                    return SyntaxKind.AddExpression;
                case SyntaxKind.AndAssignmentExpression:
                    return SyntaxKind.BitwiseAndExpression;
                case SyntaxKind.DivideAssignmentExpression:
                    return SyntaxKind.DivideExpression;
                case SyntaxKind.ExclusiveOrAssignmentExpression:
                    return SyntaxKind.ExclusiveOrExpression;
                case SyntaxKind.LeftShiftAssignmentExpression:
                    return SyntaxKind.LeftShiftExpression;
                case SyntaxKind.ModuloAssignmentExpression:
                    return SyntaxKind.ModuloExpression;
                case SyntaxKind.MultiplyAssignmentExpression:
                    return SyntaxKind.MultiplyExpression;
                case SyntaxKind.OrAssignmentExpression:
                    return SyntaxKind.BitwiseOrExpression;
                case SyntaxKind.RightShiftAssignmentExpression:
                    return SyntaxKind.RightShiftExpression;
                case SyntaxKind.SubtractAssignmentExpression:
                    return SyntaxKind.SubtractExpression;
                default:
                    throw new ArgumentException();
            }
        }

        /// <summary>
        /// An explicit string.Concat call evaluates every operand for display and values the call
        /// through the first Concat member. Otherwise the operands are folded left to right with
        /// AddExpression, so "a" + x + "b" computes ("a" + x) + "b". Aggregate throws when there
        /// are no operands.
        /// </summary>
        private void HandleStringConcat(ExpressionSyntax node, bool isCallToStringConcat, IEnumerable<ExpressionSyntax> operands)
        {
            if(isCallToStringConcat)
            {
                operands.ForEach(op => Evaluate(op));
                _binder.Bind(node, GetInvocationReturnValue(_semanticModel.Compilation.GetTypeSymbol<string>().GetMembers("Concat").First(), node));
            }
            else
            {
                var concatResult = operands.Select(Evaluate).Aggregate((a, b) => _operatorsHandler.PerformBinaryOperation(SyntaxKind.AddExpression, new List<IDataValue>() { a, b }));
                _binder.Bind(node, concatResult);
            }
        }
    }
}
