/*
 * Runs one serialization in the debuggee by evaluating a call to the shim's serializer through the
 * debugger's expression evaluator, then sorts the outcome into a SerializationResult. The names of
 * the cancellation event, the property-name pipe and the skip signal are built from this process's
 * id and a per-process counter, and are written into the evaluated call so the debuggee can open
 * them. While the evaluation runs, a process-exit monitor watches the debuggee; when property
 * collection is on, a name collector and a skip sender run too. Incoming progress updates
 * CurrentMessage and LastSeenProperty, and outgoing requests go into MessagesToSend.
 */
using DebuggerShared.Helpers;
using DebuggerShared.Helpers.Exceptions;
using DebuggerShared.Helpers.JsonSerializedDebugValues;
using static DebuggerShared.Services.VisualStudioServices;
using DebuggerShared.Visualizer;
using DebuggerShared.Visualizer.ExpressionEvaluation;
using DebuggerShared.Visualizer.WatchTree.Model;
using SolvaVex.Infrastructure.Common;
using SolvaVex.Infrastructure.Common.Extensions;
using SolvaVex.Infrastructure.Common.Services;
using ProfilingServerShared;
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading;

namespace DebuggerShared.Helpers.JsonSerializedDebugValues
{
    /// <summary>
    /// Executes a Debugger Evaluation of the expression to serialize the Object Structure in the debuggee to a Json file.
    /// </summary>
    public class SerializeObjectGraphOperation : IDisposable
    {
        /// <summary>
        /// Starts with an empty handler, so ProcessIncomingMessage can raise the event without a
        /// null check.
        /// </summary>
        public event EventHandler CurrentMessageChanged = (_1, _2) => { };
        /// <summary>
        /// Used as the debugger's function-evaluation timeout. The _timeout field is a separate
        /// value that goes into the shim call.
        /// </summary>
        public const int DEFAULT_SERIALIZATION_TIMEOUT = 60000;
        private readonly string _expression;
        private readonly string _filePath;
        private readonly int _objectGraphDepth;
        private readonly bool _allowAllThreadsToRun;
        /// <summary>
        /// Taken and incremented in each constructor. Together with the process id, it keeps the
        /// names of one operation apart from the next.
        /// </summary>
        private static int _operationCounter = 0;
        /// <summary>
        /// A named, auto-reset event: the debuggee opens it by name, and a successful wait consumes
        /// a signal.
        /// </summary>
        internal readonly EventWaitHandle CancellationRequested;
        private readonly object _syncRoot = new object();
        private readonly string _cancellationSignalName;
        private readonly string _pipeName;
        private readonly string _skipSignalName;
        /// <summary>
        /// Guarded by _syncRoot. It is set once the evaluation returns, so a Cancel after that does
        /// not signal the event.
        /// </summary>
        private bool _finished;
        private readonly bool _serializeOnlyFieldsAndProps;
        private readonly int _timeout;
        private readonly bool _isForLameIndexing;
        /// <summary>
        /// Equal to _isForLameIndexing, so property-name collection and the progress bar run only
        /// for lame indexing.
        /// </summary>
        private readonly bool _collectPropertyNamesAndShowProgressBar;

        internal string PropertyTailName { get { return _pipeName + "_PropertyTail"; } }


        public bool Cancelled { get; private set; }

        private TimeSpan _funcEvalTimeout = TimeSpan.FromMilliseconds(DEFAULT_SERIALIZATION_TIMEOUT);

        public SerializeObjectGraphOperation(string expression, string filePath, int objectGraphDepth, bool allowAllThreadsToRun, int timeout, bool serializeOnlyFieldsAndProps, bool isForLameIndexing)
        {
            var pid = Process.GetCurrentProcess().Id;
            var operationCounter = _operationCounter++;
            // For example, process 4120 with counter 0 gives names ending in "4120_0".
            _cancellationSignalName = $"SolvaVex.SerializationCancellation.PID{pid}_{operationCounter}";
            _pipeName = $"SolvaVex.PropertyNameCollector{pid}_{operationCounter}";
            _skipSignalName = $"SolvaVex.SkipSignalListener{pid}_{operationCounter}";
            _serializeOnlyFieldsAndProps = serializeOnlyFieldsAndProps;
            _timeout = timeout;
            _isForLameIndexing = isForLameIndexing;
            _collectPropertyNamesAndShowProgressBar = _isForLameIndexing;
            CancellationRequested = new EventWaitHandle(false, EventResetMode.AutoReset, _cancellationSignalName);
            _expression = expression;
            _filePath = filePath;
            _objectGraphDepth = objectGraphDepth;
            _allowAllThreadsToRun = allowAllThreadsToRun;
            MessagesToSend = new BlockingCollection<string>();
        }

        ~SerializeObjectGraphOperation()
        {
            Dispose();
        }

        public BlockingCollection<string> MessagesToSend { get; }

        public string FailedProperty { get; internal set; }
        public uint ExitCode { get; internal set; }
        public string LastSeenProperty { get; private set; }

        public MessageInfo CurrentMessage { get; private set; }

        public bool IsTimeoutDuringVsSDKEvaluation { get; private set; }

        /// <summary>
        /// Queues Finish and marks the operation cancelled. The event is signaled only while the
        /// evaluation is still running. The lock keeps this consistent with the finally block that
        /// sets _finished.
        /// </summary>
        public void Cancel()
        {
            lock (_syncRoot)
            {
                MessagesToSend.Add(MessageInfo.Finish);
                Cancelled = true;
                if (!_finished)
                    CancellationRequested.Set();
            }
        }

        /// <summary>
        /// Resets the timeout flag for this run. The collector and skip sender are disposed as soon
        /// as the evaluation returns.
        /// </summary>
        public SerializationResult Perform()
        {
            IsTimeoutDuringVsSDKEvaluation = false;
            using (var watch = new TraceStopWatch("Fetching object data - " + _objectGraphDepth + " levels deep"))
            {
                if (_collectPropertyNamesAndShowProgressBar)
                {
                    using (new PropertyNameCollector(_pipeName, this))
                    using (new SkipPropertyRequestSender(_skipSignalName, this))
                    {
                        return EvaluateExpressionWtihProcessExitMonitor();
                    }
                }
                return EvaluateExpressionWtihProcessExitMonitor();
            }
        }

        internal void CompleteAddingMessages()
        {
            MessagesToSend?.CompleteAdding();
        }

        private SerializationResult EvaluateExpressionWtihProcessExitMonitor()
        {
            using (var processExitMonitor = new DebuggeeProcessExitMonitor(DteDebugger.CurrentProcess.ProcessID, this))
            {
                string expressionWithoutMultiCasts;
                string outerExpression;

                try
                {
                    expressionWithoutMultiCasts = RemoveMultipleCastsToDynamic(_expression);
                    // The cast makes the argument object-typed whatever the expression's type is.
                    expressionWithoutMultiCasts = $"(object)({expressionWithoutMultiCasts})";

                    // The file path sits in a verbatim string literal, so its backslashes need no
                    // escaping. The booleans are lowercased because bool.ToString gives
                    // "True"/"False", which are not C# literals.
                    outerExpression = $@"global::DebuggerShim.SerializeIntoJson.Serializer.SerializeToJsonFile(@""{_filePath}"",{expressionWithoutMultiCasts},{_objectGraphDepth},""{_cancellationSignalName}"",""{_pipeName}"",""{_skipSignalName}"",{_timeout},{_serializeOnlyFieldsAndProps.ToString().ToLower()},{_collectPropertyNamesAndShowProgressBar.ToString().ToLower()},{_isForLameIndexing.ToString().ToLower()});";
                    return EvaluateExpression(outerExpression, processExitMonitor);
                }
                finally
                {
                    // Set under the lock so Cancel cannot signal after the evaluation has
                    // returned.
                    lock (_syncRoot)
                    {
                        _finished = true;
                    }
                }
            }
        }

        /// <summary>
        /// With no AsDynamic wrapper the expression is returned unchanged. Otherwise ".RealObject"
        /// is appended once, and then the first amount-1 occurrences of the wrapper name are cut,
        /// leaving their parentheses. For example,
        /// "DebuggerShim.DynamicUtil.AsDynamic(DebuggerShim.DynamicUtil.AsDynamic(x))" becomes
        /// "(DebuggerShim.DynamicUtil.AsDynamic(x)).RealObject".
        /// </summary>
        private string RemoveMultipleCastsToDynamic(string expression)
        {
            int amount = Regex.Matches(expression, "DebuggerShim.DynamicUtil.AsDynamic").Count;
            if(amount == 0)
            {
                return expression;
            }

            expression = expression + ".RealObject";

            if(amount < 2)
            {
                return expression;
            }

            for(int i = 0; i < amount - 1; i++)
            {
                int index = expression.IndexOf("DebuggerShim.DynamicUtil.AsDynamic");
                expression = expression.Remove(index, "DebuggerShim.DynamicUtil.AsDynamic".Length);
            }

            return expression;
        }

        private SerializationResult EvaluateExpression(string statement, DebuggeeProcessExitMonitor debuggeeProcessExitMonitor)
        {
            Logger.SolvaVex.Info("Json Serialization process started.");
            var expressionEvaluator = new VsSDKExpressionEvaluator();
            // Evaluates with the 60 second function-evaluation limit and the allow-all-threads
            // flag given at construction.
            var evalResult = expressionEvaluator.EvaluateExpression(statement, true, (uint)(_funcEvalTimeout.TotalMilliseconds), _allowAllThreadsToRun, false);
            var result = Analyze(evalResult, debuggeeProcessExitMonitor);
            if(result == SerializationResult.TimedOut)
            {
                // Read by JsonSerializationEngine's reading task to log the failure without an
                // error notification.
                IsTimeoutDuringVsSDKEvaluation = true;
            }
            Logger.SolvaVex.InfoFormat("Json Serialization process finished - result was {0}.", result);
            return result;
        }

        /// <summary>
        /// The order of checks decides the result. First comes cancellation, then the shim's
        /// timeout marker in the result text. Next is the debuggee exiting (stack overflow,
        /// abnormal end, otherwise plain termination), then invalid values (timeout, user
        /// exception, else throw). After that comes a request to run all threads. A non-null result
        /// counts as a shim exception, and only a null result is Completed.
        /// </summary>
        private SerializationResult Analyze(IDataValue evalResult, DebuggeeProcessExitMonitor processExitMonitor)
        {
            if (Cancelled || evalResult.ToString().Contains(typeof(OperationCanceledException).Name))
            {
                return SerializationResult.Canceled;
            }

            if (evalResult.ToString().Contains("OZ_SERIALIZATION_REACHED_TIMEOUT"))
            {
                return SerializationResult.TimedOut;
            }

            if (processExitMonitor.HasExited)
            {
                if (processExitMonitor.IsErrorCodeStackOverflow)
                {
                    return SerializationResult.TerminatedDueToStackOverflow;
                }

                if (processExitMonitor.IsTerminatedAbnormally)
                {
                    return SerializationResult.TerminatedWithErrorDuringEvaluation;
                }

                return SerializationResult.TerminatedDuringEvaluation;
            }

            if (evalResult is InvalidDataValue)
            {
                if (((InvalidDataValue)evalResult).HasTimedOut)
                {
                    return SerializationResult.TimedOut;
                }
                if (((InvalidDataValue)evalResult).HasThrownException)
                {
                    return SerializationResult.FailedDueToExceptionInUserCode;
                }

                throw new SolvaVexException($"Failed to serialize value in debugee. Expression was: {evalResult.DisplayName}, Error was: {evalResult}");
            }

            if (evalResult is RequiresAllThreadsToRunValue)
            {
                return SerializationResult.AllowAllThreadToRunRequired;
            }

            if (IsExceptionInSolvaVexInjectedCode(evalResult))
            {
                throw new SolvaVexException($"An exception occured in DebuggerShim. Exception was: {evalResult}");
            }

            return SerializationResult.Completed;
        }

        private static bool IsExceptionInSolvaVexInjectedCode(IDataValue evalResult)
        {
            // A completed shim call yields null, so any non-null value is taken to be an exception
            // report.
            return evalResult.IsNull == false;
        }

        /// <summary>
        /// Asks the debuggee to skip the property it last reported.
        /// </summary>
        public void SkipCurrentProperty()
        {
            MessagesToSend.Add($"OZ_SKIP:{LastSeenProperty}");
        }

        /// <summary>
        /// A repeat report of the same property raises no event. Non-property messages always raise
        /// it.
        /// </summary>
        public void ProcessIncomingMessage(string message)
        {
            var messageInfo = MessageInfo.ParseMessage(message);
            CurrentMessage = messageInfo;
            if (messageInfo.IsProperty)
            {
                if (LastSeenProperty == messageInfo.MessageBody) return;
                LastSeenProperty = messageInfo.MessageBody;
            }

            CurrentMessageChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Also reached from the finalizer. Disposing the handle ends any reader's wait at the end
        /// of the file, because the reader treats a closed handle as cancelled.
        /// </summary>
        public void Dispose()
        {
            CompleteAddingMessages();
            CancellationRequested?.Dispose();
        }
    }

    
}
