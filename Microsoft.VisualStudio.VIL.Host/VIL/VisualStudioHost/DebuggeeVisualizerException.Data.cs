/*
 * Turns an exception the debuggee threw during a real function evaluation into three strings for
 * the caller: the thrown object's full type name, its stack trace and its message.
 */
using System;
using System.Diagnostics;
using Ilrun;
using Microsoft.VisualStudio.VIL.DebuggerHost;
using MethodBase = Microsoft.VisualStudio.Debugger.Metadata.MethodBase;
using PropertyInfo = Microsoft.VisualStudio.Debugger.Metadata.PropertyInfo;
using Type = Microsoft.VisualStudio.Debugger.Metadata.Type;

namespace Microsoft.VisualStudio.VIL.VisualStudioHost
{
    public partial class DebuggeeVisualizerException
    {
        /// <summary>
        /// The type, stack trace and message of the exception the debuggee threw in a real
        /// function evaluation.
        /// </summary>
        internal static void GetDebuggeeExceptionData(RealFuncEvalException exception, Microsoft.VisualStudio.Debugger.Evaluation.DkmEvaluationResult evalResult,
            out string exceptionType, out string exceptionStackTrace, out string exceptionMessage)
        {
            // The type name comes from the debuggee object's metadata type (LmrType), not from the
            // host-side RealFuncEvalException.
            exceptionType = exception.ExceptionObject.LmrType.FullName;
            exceptionStackTrace = exception.ComputeStackTrace();
            exceptionMessage = exception.ComputeMessage();
        }
    }
}
