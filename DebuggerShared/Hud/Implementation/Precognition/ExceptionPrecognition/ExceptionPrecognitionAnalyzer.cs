/*
 * Predicts which exception a statement that is about to run would throw, using the values the
 * precognition evaluator recorded for its subexpressions. The base analyzer calls Analyze with the
 * evaluation result. FindImminentExceptions walks the recorded expression values in order and
 * tries three checks on each, keeping the first hit: a null dereference, an implicitly thrown
 * exception value, then an ArgumentException traced back to one argument. Each detector returns an
 * ExceptionCausingExpression that names the exception type and the syntax node to highlight, and
 * Analyze turns it into an Unknown, Safe or ExceptionImminent analysis. When an evaluation
 * finishes, ExceptionHudUpdated is raised so HUD listeners can refresh.
 */
using ProfilingServerShared;
using System;
using System.ComponentModel.Composition;
using System.Linq;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Extension_Methods.DotNet_Extensions;
using DebuggerShared.Helpers;
using DebuggerShared.Hud.Implementation.Identifier;
using DebuggerShared.Hud.Implementation.Simplify;
using DebuggerShared.Roslyn;
using DebuggerShared.Services;
using DebuggerShared.Services.Exceptions;
using DebuggerShared.Visualizer;
using DebuggerShared.Visualizer.Exceptions;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis.Shared.Extensions;
using SafeDebuggerShared.Helpers;

namespace DebuggerShared.Hud.Implementation.Precognition.ExceptionPrecognition
{
    /// <summary>
    /// The Shared creation policy makes the container hand every importer the same instance, so the
    /// view models that subscribe to its events and the adornment factory all observe one analyzer.
    /// </summary>
    [Export( typeof( IExceptionHudAware ) )]
    [Export]
    [PartCreationPolicy( CreationPolicy.Shared )]
    internal class ExceptionPrecognitionAnalyzer : PrecognitionAnalyzer<ExceptionPrecognitionAnalysis>, IExceptionHudAware
    {
        /// <summary>
        /// Raised with empty args after each finished expression evaluation; subscribers have to
        /// query the current analysis themselves.
        /// </summary>
        public event EventHandler ExceptionHudUpdated;

        [ImportingConstructor]
        public ExceptionPrecognitionAnalyzer( PrecognitionExpressionEvaluator precognitionExpressionEvaluator )
            : base( precognitionExpressionEvaluator )
        {
        }

        /// <summary>
        /// Predicts a NullReferenceException only when the value is null and the expression sits
        /// where dereferencing it throws. For `a.b.c` with `a.b` null, ev.Expression is `a.b`, its
        /// parent is a member access with `a.b` as receiver, and the result is returned with
        /// OffendingExpression = `b`.
        /// </summary>
        internal static ExceptionCausingExpression DetectNullReferenceException( SemanticModel semanticModel, ExpressionWithValue ev )
        {
            if( !ev.Value.IsNull )
                return null;


            // The record is built before the position checks and is discarded if none of them
            // match.
            var offendingExpression = GetOffendingExpression( ev.Expression );

            var exceptionCausingExpression = new ExceptionCausingExpression( ev )
           {
               ExceptionType = typeof( NullReferenceException ).Name,
               OffendingExpression = offendingExpression
           };

            // Each check tests a different parent syntax kind, so at most one of them can match a
            // given expression.
            if( IsNullReferenceOnMemberAccess( semanticModel, ev ) ||
               IsNullReferenceOnElementAccess( ev ) ||
               IsNullReferenceOnCastExpression( semanticModel, ev ) ||
               IsNullReferenceOnInvocation( semanticModel, ev ) )
            {
                return exceptionCausingExpression;
            }

            return null;
        }

        /// <summary>
        /// Accessing members such as HasValue on a null nullable value does not throw, so receivers
        /// of a nullable type are excluded by the callers.
        /// </summary>
        private static bool IsNullable( SemanticModel semanticModel, SyntaxNode node )
        {
            var typeInfo = semanticModel.GetTypeInfo( node );
            return typeInfo.Type.IsNullableType();
        }

        /// <summary>
        /// Matches only when the null value is the invoked expression itself, as with a null
        /// delegate `handler` in `handler(x)`. A null argument does not match, because its parent
        /// is an argument node.
        /// </summary>
        private static bool IsNullReferenceOnInvocation( SemanticModel semanticModel, ExpressionWithValue ev )
        {
            var invocation = ev.Expression.Parent as InvocationExpressionSyntax;
            return invocation != null &&
                   ReferenceEquals( ev.Expression, invocation.Expression ) &&
                   !IsNullable( semanticModel, ev.Expression );
        }

        /// <summary>
        /// A null operand throws only when it is unboxed to a non-nullable value type, as in
        /// `(int)obj` with obj null. A cast that resolves to a conversion method is skipped,
        /// because the operator decides what happens to null.
        /// </summary>
        private static bool IsNullReferenceOnCastExpression( SemanticModel semanticModel, ExpressionWithValue ev )
        {
            var castExpression = ev.Expression.Parent as CastExpressionSyntax;
            if( castExpression != null )
            {
                var symbolInfo = semanticModel.GetSymbolInfo( castExpression );
                if( symbolInfo.Symbol != null && symbolInfo.Symbol.IsConversion() )
                {
                    return false;
                }

                // Reference-type targets such as `(string)obj` give false, since casting null to a
                // reference type succeeds.
                var typeInfo = semanticModel.GetTypeInfo( castExpression.Type );
                if( ReferenceEquals( ev.Expression, castExpression.Expression ) &&
                   typeInfo.Type != null &&
                   typeInfo.Type.IsValueType &&
                   !typeInfo.Type.IsNullableType() )
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// True when the null value is the indexed collection, as in `arr[i]` with arr null. A null
        /// index does not match, because its parent is the argument list.
        /// </summary>
        private static bool IsNullReferenceOnElementAccess( ExpressionWithValue ev )
        {
            var elementAccess = ev.Expression.Parent as ElementAccessExpressionSyntax;
            if( elementAccess != null &&
               ReferenceEquals( ev.Expression, elementAccess.Expression ) )
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Requires a resolved symbol, so unbound names are not flagged. Extension methods are
        /// skipped because `x.Ext()` passes a null x as an argument instead of dereferencing it.
        /// </summary>
        private static bool IsNullReferenceOnMemberAccess( SemanticModel semanticModel, ExpressionWithValue ev )
        {
            var memberAccess = ev.Expression.Parent as MemberAccessExpressionSyntax;

            if( memberAccess != null )
            {
                var symbolInfo = semanticModel.GetSymbolInfo( memberAccess ).Symbol;
                if( symbolInfo != null &&
                   !symbolInfo.IsExtensionMethod() &&
                   ReferenceEquals( ev.Expression, memberAccess.Expression ) &&
                   !IsNullable( semanticModel, ev.Expression ) )
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// A failed evaluation gives Unknown. No detection, or a type that VilUtils says cannot be
        /// reliably predicted, gives Safe. Otherwise the result is ExceptionImminent, carrying the
        /// type, the offending node and the evaluated value.
        /// </summary>
        protected override ExceptionPrecognitionAnalysis Analyze( bool succeeded, SemanticModel semanticModel, StatementVisualizationResult result )
        {
            if( !succeeded )
            {
                return new ExceptionPrecognitionAnalysis( ImminentExceptionState.Unknown, semanticModel );
            }

            var exceptionCausingExpression = FindImminentExceptions( result, semanticModel );

            if( exceptionCausingExpression == null ||
               !VilUtils.ExceptionCanBeReliablyPredicted( exceptionCausingExpression.ExceptionType ) )
            {
                return new ExceptionPrecognitionAnalysis( ImminentExceptionState.Safe, semanticModel );
            }

            return new ExceptionPrecognitionAnalysis( result, ImminentExceptionState.ExceptionImminent, semanticModel, exceptionCausingExpression.ExceptionType, exceptionCausingExpression.OffendingExpression, exceptionCausingExpression.ExpressionWithValue );
        }

        /// <summary>
        /// Select is lazy and FirstOrDefault stops at the first non-null result, so values after
        /// the first hit are never examined. The ?? chain gives a null dereference priority over an
        /// implicit throw, and an implicit throw priority over an argument exception for the same
        /// value. An empty list yields null.
        /// </summary>
        private ExceptionCausingExpression FindImminentExceptions( StatementVisualizationResult result, SemanticModel semanticModel )
        {
            return result.ExpressionValues.Select( ev => DetectNullReferenceException( semanticModel, ev ) ??
                                                        DetectImplicitlyThrownException( ev ) ??
                                                        DetectArgumentExceptionForPredict( semanticModel, ev ) ).FirstOrDefault( ev => ev != null );
        }

        /// <summary>
        /// Proceeds only for a value whose concrete type derives from Exception, that represents a
        /// thrown exception, and for which an exception model with exactly two call-stack frames
        /// can be built. DetectArgumentException then attributes the exception to an argument.
        /// </summary>
        public ExceptionCausingExpression DetectArgumentExceptionForPredict( SemanticModel model, ExpressionWithValue ev )
        {

            var dataValue = ev.Value as DebugValue;
            if( dataValue == null || !dataValue.GetConcreteType().IsOrDerivesFrom( typeof( Exception ) ) )
                return null;

            ExceptionModel ex;
            string msg;
            var canDeterminArg = ExceptionModel.TryCreateExceptionModel( dataValue, out ex, out msg ) && ex.CallStack.Count() == 2;
            if( dataValue.RepresentsThrownException & canDeterminArg )
            {
                ExceptionModel exceptionModel;
                string ns;
                ExceptionModel.TryCreateExceptionModel( dataValue, out exceptionModel, out ns );

                return DetectArgumentException(model, ev.Expression, exceptionModel);
            }

            return null;
        }

        /// <summary>
        /// Maps an ArgumentException, or a subclass, thrown by an invocation to the argument named
        /// by its ParamName. For `Foo(a, b)` with parameters (x, y) and ParamName "y", the index is
        /// 1 and `b` becomes the OffendingExpression. Returns null when any step fails to resolve.
        /// </summary>
        public ExceptionCausingExpression DetectArgumentException(SemanticModel model, SyntaxNode expression, ISolvaVexExceptionDetails exception)
        {
            var argumentException = Package.VisualizerShared.TypeFinder.GetTypeInfo(exception.ExceptionFullName);
            if (argumentException.Symbol.IsOrDerivesFrom(typeof(ArgumentException)))
            {
                var invocation = expression as InvocationExpressionSyntax;
                if (invocation != null)
                {
                    var methodInfo = model.GetSymbolInfo(invocation).Symbol as IMethodSymbol;

                    if (methodInfo != null)
                    {
                        var paramName = exception.ExceptionValue.GetMemberForComparison("ParamName");
                        if(paramName != null)
                        {
                            // Parameter names are compared with the primitive value of ParamName,
                            // and the argument at the same position as the matching parameter is
                            // taken.
                            int paramIndex = methodInfo.Parameters.FirstIndexWhere((p, i) => p.Name.Equals(paramName.PrimitiveValue));
                            if(paramIndex == -1)
                                return null;

                            var argument = invocation.ArgumentList.Arguments[paramIndex];
                            return new ExceptionCausingExpression(new ExpressionWithValue(invocation, exception.ExceptionValue))
                            {
                                ExceptionType = argumentException.Symbol.Name, 
                                OffendingExpression = argument
                            };
                        }
                    }
                }               
            }

            return null;
        }

        /// <summary>
        /// Restricts DetectException to values that the debugger flags as thrown exceptions.
        /// </summary>
        public ExceptionCausingExpression DetectExceptionForPredict(ExpressionWithValue ev)
        {
            
            var dataValue = ev.Value as DebugValue;
            if (dataValue != null && dataValue.RepresentsThrownException)
            {
                return DetectException(ev);
            }

            return null;
        }

        /// <summary>
        /// Reports any value whose concrete runtime type derives from Exception, using that type's
        /// simple name.
        /// </summary>
        public ExceptionCausingExpression DetectException(ExpressionWithValue ev)
        {

            if (ev.Value.GetConcreteType().IsOrDerivesFrom(typeof(Exception)))
            {
                return new ExceptionCausingExpression(ev)
                {
                    ExceptionType = ev.Value.GetConcreteType().Name,
                    OffendingExpression = GetOffendingExpression(ev)
                };
            }

            return null;
        }

        /// <summary>
        /// For invocations, narrows the highlight further to the callee. For `Foo(x)`, the static
        /// overload returns the whole invocation, which then becomes `Foo`; for `a.Foo(x)`, the
        /// overload already returns `Foo`.
        /// </summary>
        private static SyntaxNode GetOffendingExpression(ExpressionWithValue ev)
        {
            SyntaxNode offendingExpression = GetOffendingExpression(ev.Expression);
            var invocation = offendingExpression as InvocationExpressionSyntax;
            if (invocation != null)
            {
                offendingExpression = invocation.Expression;
            }

            return offendingExpression;
        }

        /// <summary>
        /// Chooses the sub-node to highlight. A member access gives its name. An invocation through
        /// a member access gives the member name, and any other invocation gives itself. An element
        /// access gives its bracketed arguments, a conditional access gives the part after `?`, and
        /// anything else gives itself.
        /// </summary>
        public static SyntaxNode GetOffendingExpression( SyntaxNode expression )
        {
            return new SwitchOnType<SyntaxNode, SyntaxNode>( expression )
                .Case<MemberAccessExpressionSyntax>( memberAccess => memberAccess.Name )
                .Case<InvocationExpressionSyntax>( i =>
                {
                    var m = i.Expression as MemberAccessExpressionSyntax;
                    if( m == null )
                        return expression;
                    return m.Name;
                } )
                .Case<AssignmentExpressionSyntax>( assignment =>
                {
                    // Takes the smallest node ending where the left side ends; for `x.y = v` the
                    // candidates are `x.y` and `y`, so `y` wins. First() always finds a node,
                    // because Left itself qualifies.
                    return assignment.Left.DescendantNodesAndSelf().Where( n => n.Span.End == assignment.Left.Span.End )
                    .OrderBy( n => n.FullSpan.Length ).First();
                } )
                .Case<ElementAccessExpressionSyntax>( elementAccess => elementAccess.ArgumentList )
                .Case<ConditionalAccessExpressionSyntax>( conditionalAccess => conditionalAccess.WhenNotNull )
                .Default( n => expression );
        }

        /// <summary>
        /// Values the evaluator recorded as ImplicitlyThrownExceptionDataValue carry their own
        /// exception type, and the whole expression is highlighted.
        /// </summary>
        private static ExceptionCausingExpression DetectImplicitlyThrownException( ExpressionWithValue ev )
        {
            var valuePrecogExpressionValue = ev.Value as ImplicitlyThrownExceptionDataValue;
            if( valuePrecogExpressionValue == null )
            {
                return null;
            }

            return new ExceptionCausingExpression( ev )
            {
                ExceptionType = valuePrecogExpressionValue.ExceptionType,
                OffendingExpression = ev.Expression
            };
        }

        /// <summary>
        /// Answers from the current analysis alone: true only when an analysis is available and its
        /// state is ExceptionImminent.
        /// </summary>
        public bool IsShowingExceptionOverNode( SyntaxNode syntaxNode )
        {
            var analysisResult = GetCurrentAnalysisOrRequestIfUnavailable();
            return analysisResult != null && analysisResult.Analysis.State == ImminentExceptionState.ExceptionImminent;
        }

        protected override void OnExpressionEvaluationDoneInternalImplementation()
        {
            // Runs through the base class once an evaluation is done, notifying IExceptionHudAware
            // listeners.
            ExceptionHudUpdated?.Invoke( this, EventArgs.Empty );
        }

        /// <summary>
        /// Detector result: the evaluated expression, the simple name of the predicted exception
        /// type, and the node to highlight.
        /// </summary>
        internal class ExceptionCausingExpression
        {
            public ExceptionCausingExpression( ExpressionWithValue expressionWithValue )
            {
                ExpressionWithValue = expressionWithValue;
            }

            public ExpressionWithValue ExpressionWithValue { get; set; }
            public string ExceptionType { get; set; }
            public SyntaxNode OffendingExpression { get; set; }
        }
    }
}
