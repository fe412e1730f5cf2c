/*
 * Captures exception information from Visual Studio 15+ debug events so other code can ask whether
 * an exception is in scope and read its details. Start registers the instance as a debugger event
 * callback and subscribes to debugger mode changes; Event then stores the latest exception event,
 * its wrapped details and its EXCEPTION_INFO. Switching to design or run mode clears all three, so
 * the state only reflects the current break. VSExceptionDetails reads type names, message, parsed
 * stack trace and the whole inner-exception chain up front, and evaluates the live exception
 * object lazily through the debugger.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Runtime.InteropServices;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Services.ExceptionInterceptor;
using DebuggerShared.Services.Exceptions;
using DebuggerShared.Visualizer.Controller;
using DebuggerShared.Visualizer.Exceptions;
using EnvDTE;
using Microsoft.VisualStudio.Debugger.Interop;
using ProfilingServerShared;
using SolvaVex.Infrastructure.Common;

namespace SolvaVex.VisualStudio15
{
    /// <summary>
    /// Exported as a shared MEF part, so one factory serves every caller, but each Create call
    /// builds a fresh interceptor.
    /// </summary>
    [Export(typeof(IExceptionInterceptorFactory))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class ExceptionInterceptorPostVS15Factory : IExceptionInterceptorFactory
    {
        public bool SupportsVersion(Version visualStudioVersion)
        {
            // Any major version of 15 or higher qualifies, e.g. 15.9 and 16.0 pass while 14.0 does
            // not.
            return visualStudioVersion.Major >= 15;
        }

        public IExceptionInterceptor Create()
        {
            return new ExceptionInterceptorPostVS15();
        }
    }

    class ExceptionInterceptorPostVS15 : IExceptionInterceptor, IDebugEventCallback2
    {
        /// <summary>
        /// Set whenever an IDebugExceptionEvent150 arrives, and cleared on a switch to design or
        /// run mode.
        /// </summary>
        private IDebugExceptionEvent150 _lastException;
        private VSExceptionDetails _lastExceptionDetails;

        /// <summary>
        /// Null until an IDebugExceptionEvent2 arrives and again after a switch to design or run
        /// mode.
        /// </summary>
        public EXCEPTION_INFO? CurrentExceptionInfo { get; private set; }

        /// <summary>
        /// Events are only received after this runs.
        /// </summary>
        public void Start()
        {
            VisualStudioServices.VsDebugger.AdviseDebugEventCallback(this);
            VisualStudioEvents.DebuggerModeChanged += VisualStudioEventsOnDebuggerModeChanged;
        }

        private void VisualStudioEventsOnDebuggerModeChanged(object sender, global::DebuggerShared.Services.EventArgs.DebugModeChangedEventArgs debugModeChangedEventArgs)
        {
            // Break mode keeps the stored exception, while design mode (session over) and run mode
            // (execution resumed) drop it, so nothing stale is reported.
            if (debugModeChangedEventArgs.NewMode == dbgDebugMode.dbgDesignMode || debugModeChangedEventArgs.NewMode == dbgDebugMode.dbgRunMode)
            {
                CurrentExceptionInfo = null;
                _lastException = null;
                _lastExceptionDetails = null;
            }
        }

        /// <summary>
        /// One event object can implement both exception interfaces, so the two checks run
        /// independently and may both update state.
        /// </summary>
        public int Event(IDebugEngine2 pEngine, IDebugProcess2 pProcess, IDebugProgram2 pProgram, IDebugThread2 pThread,
            IDebugEvent2 pEvent, ref Guid riidEvent, uint dwAttrib)
        {
            try
            {
                if (pEvent is IDebugExceptionEvent150)
                {
                    _lastException = pEvent as IDebugExceptionEvent150;
                    IDebugExceptionDetails debugExceptionDetails;
                    // A failing HRESULT becomes an exception here and lands in the catch below,
                    // leaving _lastExceptionDetails at its previous value even though
                    // _lastException was already replaced.
                    Marshal.ThrowExceptionForHR(_lastException.GetExceptionDetails(out debugExceptionDetails));

                    _lastExceptionDetails = new VSExceptionDetails(debugExceptionDetails);
                }

                if (pEvent is IDebugExceptionEvent2)
                {
                    var exceptionEvent = pEvent as IDebugExceptionEvent2;
                    // GetException fills a caller-supplied array, so a one-element array receives
                    // the single EXCEPTION_INFO.
                    var exceptions = new EXCEPTION_INFO[1];
                    exceptionEvent.GetException(exceptions);
                    CurrentExceptionInfo = exceptions[0];
                }
            }
            catch (Exception ex)
            {
                // Errors are only logged, so a bad event never shows UI or escapes into the
                // debugger.
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Handling VS15 event", ex);
            }

            // Always returns 0 (S_OK), even after a logged failure.
            return 0;
        }

        public ISolvaVexExceptionDetails GetCurrentException()
        {
            return _lastExceptionDetails;
        }

        public bool IsThereExceptionInScope()
        {
            // Only the details wrapper counts, so an IDebugExceptionEvent2 alone does not put an
            // exception in scope.
            return _lastExceptionDetails != null;
        }


        public class VSExceptionDetails : ISolvaVexExceptionDetails
        {
            private readonly IDebugExceptionDetails _exceptionDetails;
            private readonly int _depth;
            private IDataValue _exceptionValue;

            public IEnumerable<StackTraceElement> CallStack { get; }
            public ISolvaVexExceptionDetails InnerException { get; }
            public string ExceptionShortName
            {
                get { return _exceptionShortName; }
            }

            public string ExceptionFullName
            {
                get { return _exceptionFullName; }
            }

            public string ExceptionMessage
            {
                get { return _exceptionMessage; }
            }

            /// <summary>
            /// Depth is 0 for the outermost exception and grows by one per inner exception;
            /// ExceptionValue uses it to build its evaluation path.
            /// </summary>
            public VSExceptionDetails(IDebugExceptionDetails exceptionDetails, int depth = 0)
            {
                _exceptionDetails = exceptionDetails;
                _depth = depth;
                CallStack = GetStackTrace();
                IDebugExceptionDetails innerException;
                _exceptionDetails.GetInnerExceptionDetails(out innerException);
                // Recursion stops at depth 100, so at most 101 levels are wrapped, all read
                // eagerly during construction.
                if (innerException != null && depth < 100)
                {
                    InnerException = new VSExceptionDetails(innerException, depth + 1);
                }

                // The type name argument 0 fills the short name and 1 the full name.
                _exceptionDetails.GetTypeName(0, out _exceptionShortName);
                _exceptionDetails.GetTypeName(1, out _exceptionFullName);
                _exceptionDetails.GetExceptionMessage(out _exceptionMessage);
            }

            private readonly string _exceptionShortName;
            private readonly string _exceptionFullName;
            private readonly string _exceptionMessage;

            private List<StackTraceElement> GetStackTrace()
            {
                string stackTrace;
                _exceptionDetails.GetStackTrace(out stackTrace);
                // Materialized to a list so the parsed stack trace is not re-parsed on each
                // enumeration.
                return StackTraceParser.Parse(stackTrace).ToList();
            }

            /// <summary>
            /// Evaluated on first access and cached; depth 2 evaluates
            /// "$exception.InnerException.InnerException". A null result is not cached, so it is
            /// evaluated again next time.
            /// </summary>
            public IDataValue ExceptionValue => _exceptionValue ??
                                                (_exceptionValue =
                                                    VisualStudioServices.DteDebugger.EvaluateWithSideEffects("$exception" + string.Concat(Enumerable.Repeat(".InnerException", _depth)), Consts.DEBUGGER_TIMEOUT_MILISEC));

            public override string ToString()
            {
                // Recurses through InnerException, so the text covers the whole chain.
                return $"ExceptionShortName: {ExceptionShortName}, ExceptionMessage: {ExceptionMessage}," + Environment.NewLine +
                       $" StackTrace: {string.Join(Environment.NewLine, CallStack)}, " + Environment.NewLine +
                       $"InnerException: {InnerException}";
            }
        }
    }
}
