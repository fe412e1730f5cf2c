/*
 * Holds one shared, MEF-exported cache of debugger expression evaluations, keyed by the exact
 * expression text. Callers either queue an evaluation to run at idle priority on the current
 * dispatcher or evaluate right away. Both paths store a task per expression, so repeated requests
 * reuse the earlier result. When the debugger reports that values must be re-evaluated, or that an
 * object ID was created, every pending evaluation is cancelled and the cache is emptied. Listeners
 * are then told through ExpressionValuesInvalidated. Entering design mode empties the cache
 * without raising that event.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using DebuggerShared.Services;
using DebuggerShared.Services.EventArgs;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Visualizer;
using DebuggerShared.Visualizer.ExpressionEvaluation;
using DebuggerShared.Visualizer.Factory;
using ProfilingServerShared;
using SafeDebuggerShared.Visualizer.Controller;
using DebuggerShared.Visualizer.Foresee;

namespace DebuggerShared.Visualizer.StatementsVisualization.Model.ExpressionModel
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class ExpressionEvaluationCache
    {
        /// <summary>
        /// This is the default evaluation timeout. It applies whenever a caller passes null for
        /// timeoutMilliseconds.
        /// </summary>
        public const uint TimeoutMilliseconds = 1000u;

        private readonly IExpressionEvaluator _expressionEvaluator;
        /// <summary>
        /// Keys are expression strings compared exactly, so texts that differ only in spacing are
        /// cached separately.
        /// </summary>
        private readonly Dictionary<string, EvaluationEntry> _taskEntries;

        [ImportingConstructor]
        public ExpressionEvaluationCache(DebugController debugController, IExpressionEvaluator expressionEvaluator)
        {
            // Any failure while wiring up is logged without showing UI, so MEF composition of this
            // shared part does not throw.
            try
            {
                _expressionEvaluator = expressionEvaluator;
                _taskEntries = new Dictionary<string, EvaluationEntry>();
                debugController.ExpressionReevaluationRequired += OnExpressionReevaluationRequired;
                ObjectIDManufacturer.ObjectIDCreated += OnExpressionReevaluationRequired;
                debugController.EnterDesignMode += OnEnteredDesignMode;
            }
            catch (Exception e)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", e);
            }
        }

        private void OnEnteredDesignMode(object sender, DebugModeChangedEventArgs e)
        {
            Clear();
        }        

        /// <summary>
        /// Returns the cached task unless it was cancelled. Otherwise it queues EvaluateImpl at
        /// SystemIdle priority on the calling thread's dispatcher, so evaluation waits until that
        /// thread has no other work. A cancelled entry is replaced with a fresh evaluation. Note
        /// that evalFromInnerMostFrame and the timeout are not part of the key, so a cached task
        /// may have been created with other options.
        /// </summary>
        public Task<IDataValue> EvaluateOnIdle(string expression, bool evalFromInnerMostFrame = false, uint? timeoutMilliseconds = null)
        {
            if (_taskEntries.ContainsKey(expression) && !_taskEntries[expression].Task.IsCanceled)
            {
                return _taskEntries[expression].Task;
            }

            // Each entry owns its own source, so Clear can cancel every queued operation that has
            // not yet run.
            var cancellationTokenSource = new CancellationTokenSource();
            var cancellationToken = cancellationTokenSource.Token;

            var evaluationTask = Dispatcher.CurrentDispatcher
                .InvokeAsync(() => EvaluateImpl(expression, evalFromInnerMostFrame, timeoutMilliseconds), DispatcherPriority.SystemIdle, cancellationToken).Task;
            _taskEntries[expression] = new EvaluationEntry(evaluationTask, cancellationTokenSource, cancellationToken);

            return evaluationTask;
        }

        /// <summary>
        /// Reuses only an entry that has run to completion. A pending or failed entry is evaluated
        /// again synchronously, and the result is stored as an already-completed task so
        /// EvaluateOnIdle will reuse it.
        /// </summary>
        public IDataValue EvaluateNow(string expression, bool evalFromInnerMostFrame = false, uint? timeoutMilliseconds = null)
        {            
            if (_taskEntries.ContainsKey(expression) && _taskEntries[expression].Task.Status == TaskStatus.RanToCompletion)
            {
                return _taskEntries[expression].Task.Result;
            }
            var readNow = EvaluateImpl(expression, evalFromInnerMostFrame, timeoutMilliseconds);
            _taskEntries[expression] = new EvaluationEntry(Task.FromResult(readNow), new CancellationTokenSource(), CancellationToken.None);
            return readNow;
        }

        /// <summary>
        /// This starts with an empty handler, so raising it never needs a null check.
        /// </summary>
        public event EventHandler ExpressionValuesInvalidated = (a, b) =>{ };

        private IDataValue EvaluateImpl(string expression, bool evalFromInnerMostFrame, uint? timeoutMilliseconds = null)
        {
            return _expressionEvaluator.EvaluateExpression(expression, true, timeoutMilliseconds ?? TimeoutMilliseconds, false, evalFromInnerMostFrame);
        }

        /// <summary>
        /// Clearing comes before notifying so that listeners asking for values from inside the
        /// handler get fresh evaluations, not stale cached ones.
        /// </summary>
        private void OnExpressionReevaluationRequired(object sender, EventArgs e)
        {
            Clear();
            ExpressionValuesInvalidated(this, EventArgs.Empty);
        }

        /// <summary>
        /// Cancels every entry's source before emptying the dictionary. A queued dispatcher
        /// operation that has not started is then cancelled, and its task ends as cancelled.
        /// </summary>
        private void Clear()
        {
            var allCancellationTokens = _taskEntries.Values;
            foreach (var cancellationToken in allCancellationTokens)
            {
                cancellationToken.CancellationTokenSource.Cancel();
            }
            _taskEntries.Clear();
        }

        class EvaluationEntry
        {
            public EvaluationEntry(Task<IDataValue> task, CancellationTokenSource cancellationTokenSource,
                CancellationToken cancellationToken)
            {
                Task = task;
                CancellationTokenSource = cancellationTokenSource;
                CancellationToken = cancellationToken;
            }

            public Task<IDataValue> Task { get; private set; }
            public CancellationToken CancellationToken { get; private set; }
            public CancellationTokenSource CancellationTokenSource { get; private set; }
        }        
    }
}
