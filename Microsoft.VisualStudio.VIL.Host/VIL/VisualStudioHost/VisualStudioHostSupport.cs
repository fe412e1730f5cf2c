using System;
using System.Diagnostics;
using Ilrun;
using Microsoft.VisualStudio.VIL.DebuggerHost;
using MethodBase = Microsoft.VisualStudio.Debugger.Metadata.MethodBase;
using PropertyInfo = Microsoft.VisualStudio.Debugger.Metadata.PropertyInfo;
using Type = Microsoft.VisualStudio.Debugger.Metadata.Type;

namespace Microsoft.VisualStudio.VIL.VisualStudioHost
{
    /// <summary>
    /// Why an inspection query runs: what the user asked for, when the debug engine says.
    /// </summary>
    public enum InspectionQueryUserContext
    {
        Unknown,
        EvaluateBreakpointCondition,
    }

    /// <summary>
    /// How a call to one of the debugger's intrinsic functions ($exception, $returnvalue, object
    /// ids...) went wrong.
    /// </summary>
    internal enum InstrinsicCallErrorType
    {
        NO_EXCEPTION,
        NO_RETURN_VALUE,
        WRONG_ARG_COUNT,
        INVALID_OBJECT_ADDRESS,
        INVALID_ALIAS,
        VARIABLE_ALREADY_EXISTS,
        CANNOT_EDIT_OBJECT_ID,
    }

    [Serializable]
    internal class IntrinsicCallException : InterpreterExecutionException
    {
        internal IntrinsicCallException(string methodName, InstrinsicCallErrorType errorType)
            : base(methodName + ": " + errorType)
        {
            MethodName = methodName;
            ErrorType = errorType;
        }

        internal string MethodName { get; }

        internal InstrinsicCallErrorType ErrorType { get; }
    }

    /// <summary>
    /// A delegate call that needs a real function evaluation, which the interpreter does not do.
    /// </summary>
    [Serializable]
    internal class DelegateFuncEvalException : InterpreterExecutionException
    {
        internal DelegateFuncEvalException()
            : base("Calling a delegate needs a function evaluation")
        {
        }
    }

    /// <summary>
    /// A debuggee-side visualizer failed; it carries the debuggee's exception as text.
    /// </summary>
    [Serializable]
    public partial class DebuggeeVisualizerException : Exception
    {
        public DebuggeeVisualizerException(string exceptionType, string exceptionStackTrace, string exceptionMessage)
            : base(exceptionMessage)
        {
            ExceptionType = exceptionType;
            ExceptionStackTrace = exceptionStackTrace;
            ExceptionMessage = exceptionMessage;
        }

        public string ExceptionType { get; }

        public string ExceptionStackTrace { get; }

        public string ExceptionMessage { get; }
    }

    /// <summary>
    /// Where the function-evaluation helper assembly (FEQA) and its native part are, and which
    /// method of it to call first.
    /// </summary>
    internal class FeqaDllLocationParameters
    {
        internal string AssemblyName { get; set; }
        internal string AssemblyPath { get; set; }
        internal string NativeDllPath { get; set; }
        internal string EntryPointClassName { get; set; }
        internal string AssemblyQualifiedEntryPointClassName { get; set; }
        internal string EntryPointMethodName { get; set; }
    }

    /// <summary>
    /// What the interpreter does while it evaluates, for whoever listens (trace source "VIL").
    /// Events carry the evaluation's sequence number, so nested evaluations can be told apart.
    /// </summary>
    internal sealed class TraceEvents
    {
        internal static readonly TraceEvents Instance = new TraceEvents();

        private readonly TraceSource m_source = new TraceSource("VIL", SourceLevels.Off);

        private TraceEvents()
        {
        }

        private void Trace(TraceEventType type, int sequenceNumber, string format, params object[] args)
        {
            if (m_source.Switch.ShouldTrace(type))
            {
                m_source.TraceEvent(type, sequenceNumber, format, args);
            }
        }

        internal void OnBeginEvaluation(int sequenceNumber, string expression)
        {
            Trace(TraceEventType.Start, sequenceNumber, "Evaluate {0}", expression);
        }

        internal void OnEndEvaluation(int sequenceNumber, bool succeeded)
        {
            Trace(TraceEventType.Stop, sequenceNumber, "Evaluation {0}", succeeded ? "succeeded" : "failed");
        }

        internal void OnBeginExecutePropertyGetter(int sequenceNumber, PropertyInfo property)
        {
            Trace(TraceEventType.Start, sequenceNumber, "Get property {0}", property);
        }

        internal void OnBeginInstantiateTypeProxy(int sequenceNumber, Type proxyType)
        {
            Trace(TraceEventType.Start, sequenceNumber, "Instantiate type proxy {0}", proxyType);
        }

        internal void OnBeginInstantiateResultsViewProxy(int sequenceNumber, Type enumerableType)
        {
            Trace(TraceEventType.Start, sequenceNumber, "Instantiate results view proxy for {0}", enumerableType);
        }

        internal void OnBeginInstantiateDynamicViewProxy(int sequenceNumber)
        {
            Trace(TraceEventType.Start, sequenceNumber, "Instantiate dynamic view proxy");
        }

        internal void OnBeginRealFuncEval(int sequenceNumber, int depth, MethodBase method)
        {
            Trace(TraceEventType.Information, sequenceNumber, "Real function evaluation of {0} (depth {1})", method, depth);
        }

        internal void OnRealFuncEvalException(int sequenceNumber, int hr, string message, bool retry)
        {
            Trace(TraceEventType.Warning, sequenceNumber, "Function evaluation failed 0x{0:X8}: {1}{2}", hr, message, retry ? " (retrying)" : "");
        }

        internal void OnEmulatingCall(int sequenceNumber, int depth, MethodBase method)
        {
            Trace(TraceEventType.Information, sequenceNumber, "Interpreting {0} (depth {1})", method, depth);
        }

        internal void OnEmulatorException(int sequenceNumber, Exception exception)
        {
            Trace(TraceEventType.Warning, sequenceNumber, "Interpreter failed: {0}", exception.Message);
        }

        internal void OnExpressionEvaluatorError(int sequenceNumber, string message)
        {
            Trace(TraceEventType.Error, sequenceNumber, "{0}", message);
        }
    }
}
