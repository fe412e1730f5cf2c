/*
 * A cancellable form of the expression-value search. It checks the cancellation token before each
 * syntax node is visited and turns failures during the visit into cancellation, silence or a
 * wrapped SolvaVexException.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using DebuggerShared.Helpers.Exceptions;
using DebuggerShared.Roslyn;
using EnvDTE90a;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace DebuggerShared.Helpers.Simplify
{
    internal abstract class AsyncFindExpressionValuesVisitor : FindExpressionValuesVisitor
    {
        protected AsyncFindExpressionValuesVisitor(CancellationToken cancellationToken, SemanticModel semanticModel, Debugger4 debugger, ExpressionValueBinder binder, IInvocationResultObtainer invocationResultObtainer, SideEffectAnalyzer sideEffectAnalyzer)
            : base(semanticModel, debugger, binder, invocationResultObtainer, sideEffectAnalyzer)
        {
            _cancellationToken = cancellationToken;
        }

        /// <summary>
        /// Checking at every node lets a long walk stop soon after cancellation is requested, by
        /// throwing OperationCanceledException.
        /// </summary>
        public override void DefaultVisit(SyntaxNode node)
        {
            _cancellationToken.ThrowIfCancellationRequested();
            base.DefaultVisit(node);
        }

        private readonly CancellationToken _cancellationToken;

        /// <summary>
        /// Exceptions are handled by type. A TaskCanceledException becomes an
        /// OperationCanceledException only if this token was cancelled, and is otherwise ignored.
        /// Other cancellations pass through. Evaluation interrupted by a new debugging session ends
        /// quietly with whatever was found. Anything else is wrapped with the feature name and
        /// marked not to be shown to the user.
        /// </summary>
        protected override void FindValuesImpl(SyntaxNode node)
        {
            try
            {
                Visit(node);
            }
            catch (TaskCanceledException)//this might happen continuing while debugger is returning result in another thread
            {
                _cancellationToken.ThrowIfCancellationRequested(); 
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (ExceptionDuringStatementEvaluationException)//this might happen if user starts debugging while evaluating is still not finished
            { }
            catch (Exception ex)
            {
                throw new SolvaVexException(string.Format("Failed to retrieve '{0}' expression values", FeatureName), ex,SolvaVexException.ReportingSettingEnum.DontShowUser);
            }
        }
    }
}
