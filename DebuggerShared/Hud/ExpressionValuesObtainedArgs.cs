/*
 * Evaluates a fixed set of expressions in the debugger through a shared ExpressionEvaluationCache
 * and publishes the values as an event. Each ExpressionValuesObtainer is built by the MEF-exported
 * factory and starts a round in its constructor. It starts another round whenever the cache raises
 * ExpressionValuesInvalidated. A round evaluates all expressions together and then raises
 * ExpressionValuesObtained on the synchronization context that was current when the round began.
 * Dispose detaches the obtainer from the cache.
 */
using System;
using System.Collections.Immutable;
using System.ComponentModel.Composition;
using System.Threading;
using System.Threading.Tasks;
using DebuggerShared.Helpers;
using ProfilingServerShared;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Visualizer.StatementsVisualization.Model.ExpressionModel;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using System.Collections.Generic;
using System.Linq;
using Microsoft.CodeAnalysis.CSharp;
using DebuggerShared.Roslyn;

namespace DebuggerShared.Hud
{
    public class ExpressionValuesObtainedArgs : EventArgs
    {
        public ExpressionValuesObtainedArgs(CancellationToken cancellationToken, ImmutableArray<ExpressionWithValue> expressionWithValues)
        {
            CancellationToken = cancellationToken;
            ExpressionWithValues = expressionWithValues;
        }

        public CancellationToken CancellationToken { get; private set; }
        public ImmutableArray<ExpressionWithValue> ExpressionWithValues { get; private set; }
    }

    internal class ExpressionValuesObtainer : IDisposable
    {
        readonly string _fileName;
        readonly DebuggerStateCancellationTokenSource _cancellationTokenSource;
        readonly ExpressionEvaluationCache _expressionEvaluationCache;
        readonly ImmutableArray<SyntaxNode> _expressions;
        readonly bool _shouldEvaluateFromInnerMostStackFrame;
        readonly uint? _timeoutMilliseconds;
        /// <summary>
        /// Read when the continuation runs, so a round that finishes after a newer one has started
        /// reports the newer round's token.
        /// </summary>
        CancellationToken _currentToken;

        public ExpressionValuesObtainer(string fileName, DebuggerStateCancellationTokenSource cancellationTokenSource, ExpressionEvaluationCache expressionEvaluationCache, bool shouldEvaluateFromInnerMostStackFrame, IEnumerable<SyntaxNode> expressions, uint? timeoutMilliseconds = null)
        {
            _fileName = fileName;
            _cancellationTokenSource = cancellationTokenSource;
            _shouldEvaluateFromInnerMostStackFrame = shouldEvaluateFromInnerMostStackFrame;
            _expressionEvaluationCache = expressionEvaluationCache;
            _expressions = expressions.ToImmutableArray();
            _timeoutMilliseconds = timeoutMilliseconds;

            // Stays attached until Dispose. While attached, every invalidation starts a full new
            // round, and the cache's event keeps this obtainer reachable.
            _expressionEvaluationCache.ExpressionValuesInvalidated += OnExpressionValuesInvalidated;

            BeginEvaluation(timeoutMilliseconds);
        }

        public void Dispose()
        {
            _expressionEvaluationCache.ExpressionValuesInvalidated -= OnExpressionValuesInvalidated;
        }

        void BeginEvaluation(uint? timeoutMilliseconds = null)
        {
            // A null or empty file name gives CancellationToken.None, so that round can never be
            // cancelled; otherwise the token comes from the shared source for that file.
            _currentToken = string.IsNullOrEmpty(_fileName)
                ? CancellationToken.None
                : _cancellationTokenSource.GetToken(_fileName);

            // An empty expression list completes at once and raises the event with an empty array.
            // The event is skipped if the token is cancelled before evaluation ends or if any
            // evaluation was cancelled. FromCurrentSynchronizationContext throws when the thread
            // has no synchronization context, so a round must begin on a thread that has one.
            Task.WhenAll(_expressions.Select(e => Evaluate(e, timeoutMilliseconds)))
                .ContinueWith(t => ExpressionValuesObtained.RaiseEventSafely(new ExpressionValuesObtainedArgs(_currentToken, t.Result.ToImmutableArray()), this),
                    _currentToken,
                    TaskContinuationOptions.NotOnCanceled,
                    TaskScheduler.FromCurrentSynchronizationContext());
        }

        Task<ExpressionWithValue> Evaluate(SyntaxNode node, uint? timeoutMilliseconds = null)
        {
            // The node's text from AugmentToString is what gets evaluated. A cancelled evaluation
            // also cancels this continuation, which in turn cancels the WhenAll in
            // BeginEvaluation.
            return _expressionEvaluationCache.EvaluateOnIdle(node.AugmentToString(), _shouldEvaluateFromInnerMostStackFrame, timeoutMilliseconds)
                .ContinueWith(t => new ExpressionWithValue(node, t.Result), TaskContinuationOptions.NotOnCanceled);
        }

        /// <summary>
        /// Reuses the timeout given at construction; a round that is still running is not cancelled
        /// here.
        /// </summary>
        void OnExpressionValuesInvalidated(object sender, EventArgs e) => BeginEvaluation(_timeoutMilliseconds);

        public event EventHandler<ExpressionValuesObtainedArgs> ExpressionValuesObtained;
    }

    [Export]
    public class ExpressionValuesObtainerFactory
    {
        readonly ExpressionEvaluationCache _expressionEvaluationCache;
        private readonly DebuggerStateCancellationTokenSource _cancellationTokenSource;

        [ImportingConstructor]
        public ExpressionValuesObtainerFactory(ExpressionEvaluationCache expressionEvaluationCache, DebuggerStateCancellationTokenSource cancellationTokenSource)
        {
            try
            {
                _expressionEvaluationCache = expressionEvaluationCache;
                _cancellationTokenSource = cancellationTokenSource;
            }
            catch (Exception e)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", e);
            }
        }

        /// <summary>
        /// The returned obtainer is already evaluating. The caller owns it and must Dispose it to
        /// detach it from the shared cache.
        /// </summary>
        internal ExpressionValuesObtainer Create(string fileName, IEnumerable<SyntaxNode> expressions, bool shouldEvaluateFromInnerMostStackFrame = false, uint? timeoutMilliseconds = null)
        {
            return new ExpressionValuesObtainer(fileName, _cancellationTokenSource, _expressionEvaluationCache, shouldEvaluateFromInnerMostStackFrame, expressions, timeoutMilliseconds);
        }

        internal ExpressionValuesObtainer Create(string fileName, IEnumerable<string> expressions, bool shouldEvaluateFromInnerMostStackFrame = false, uint? timeoutMilliseconds = null)
        {
            // Each string is wrapped in an IdentifierName node so it follows the same path as
            // syntax taken from a document.
            return Create(fileName, expressions.Select(SyntaxFactory.IdentifierName), shouldEvaluateFromInnerMostStackFrame, timeoutMilliseconds);
        }
    }
}
