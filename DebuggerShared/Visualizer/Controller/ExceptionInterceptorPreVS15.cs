/*
 * Tracks the exception the debugger is stopped on and hands it to callers as an exception model.
 * Start subscribes to debugger events: an exception event stores the raw EXCEPTION_INFO and pulls
 * the exception value, plus an interception cookie, from a designer debugger monitor service
 * through dynamic member access. Statement changes, run mode and design mode clear that state, and
 * so does an interception whose cookie differs from the cached one. When nothing was captured but
 * the current location lies inside a catch clause, GetCurrentException evaluates the exception
 * expression instead. Start must run before any exception event, since it creates the extractor.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using DebuggerShared.Misc;
using DebuggerShared.Services;
using DebuggerShared.Services.Debugger;
using DebuggerShared.Services.EventArgs;
using DebuggerShared.Services.Exceptions;
using DebuggerShared.Visualizer.Exceptions;
using DebuggerShared.Visualizer.StatementsVisualization.Model.ExpressionModel;
using Microsoft.VisualStudio.Debugger.Interop;
using Microsoft.VisualStudio.Shell;
using ProfilingServerShared;
using ReflectionMagic;

namespace DebuggerShared.Visualizer.Controller
{
    public class ExceptionInterceptorPreVS15 : IExceptionInterceptor
    {
        /// <summary>
        /// Evaluated as a fallback and also used as the expression name of snapshot-backed values.
        /// </summary>
        private const string currExceptionExpression = "$exception,raw";
        private readonly ExpressionEvaluationCache _expressionEvaluationCache;
        private readonly SafeDebuggerShared.Visualizer.Controller.DebugController _debugController;
        private readonly DebugSessionEventSink _debugSessionEventSink;
        private ExceptionInfoExtractor _exceptionInfoExtractor;
        private IDataValue _currentException;
        /// <summary>
        /// Zero when the last exception event produced no snapshot.
        /// </summary>
        private ulong _cachedInterceptionCookie;
        public EXCEPTION_INFO? CurrentExceptionInfo { get; private set; }

        public ExceptionInterceptorPreVS15(ExpressionEvaluationCache expressionEvaluationCache
            , DebugSessionEventSink debugSessionEventSink
            , SafeDebuggerShared.Visualizer.Controller.DebugController debugController)
        {
            _expressionEvaluationCache = expressionEvaluationCache;
            _debugController = debugController;
            _debugSessionEventSink = debugSessionEventSink;
        }

        public ISolvaVexExceptionDetails GetCurrentException()
        {
            // Example: after stepping inside a catch block, the statement change has cleared the
            // captured state, so only the catch-clause check keeps this from returning null.
            if (!CurrentExceptionInfo.HasValue && !IsInsideCatchClause())
            {
                return null;
            }
            ExceptionModel result;
            string error;
            // The error text is discarded, so a failed model creation surfaces as a null result.
            ExceptionModel.TryCreateExceptionModel(_currentException ?? _expressionEvaluationCache.EvaluateNow(currExceptionExpression), out result, out error);
            return result;
        }

        private bool IsInsideCatchClause()
        {
            var data = _debugController.GetUpdatedParseData();
            // Missing parse data counts as not being in a catch clause.
            return data != null && data.GetDebuggerLocationContainedNodes<Microsoft.CodeAnalysis.CSharp.Syntax.CatchClauseSyntax>().Any();
        }

        public bool IsThereExceptionInScope()
        {
            // The static flag short-circuits the check without evaluating anything.
            return IsExecutingShowAllInstancesStatement || this.GetCurrentException() != null;
        }

        public void Start()
        {
            _exceptionInfoExtractor = new ExceptionInfoExtractor();
            // One handler for all three events: any step or mode change makes the captured
            // exception stale.
            _debugSessionEventSink.CurrentStatementChanged += OnDebugModeChanged;
            VisualStudioEvents.DebuggerEnterRunMode += OnDebugModeChanged;
            VisualStudioEvents.DebuggerContextChanged += OnDebuggerContextChanged;
            VisualStudioEvents.DebuggerEnterDesignMode += OnDebugModeChanged;
            VisualStudioEvents.DebugExceptionOccured += OnDebugExceptionOccured;
            VisualStudioEvents.DebugExceptionIntercepted += OnDebugExceptionIntercepted;
        }

        private void OnDebuggerContextChanged(object sender, EventArgs e)
        {
            var idbugger = VisualStudioServices.DteDebugger.CurrentMode;
        }

        private void OnDebugModeChanged(object sender, EventArgs e)
        {
            ClearCurrentException();
        }

        private void ClearCurrentException()
        {
            CurrentExceptionInfo = null;
            _currentException = null;
        }

        private void OnDebugExceptionOccured(object sender, DebugExceptionEventArgs e)
        {
            CurrentExceptionInfo = GetExceptionInfo(e);
            // The cookie written here is what OnDebugExceptionIntercepted compares against.
            _currentException = _exceptionInfoExtractor.ExtractExceptionValue(e.DebugProcess, e.DebugThread, out _cachedInterceptionCookie);

        }

        private static EXCEPTION_INFO GetExceptionInfo(DebugExceptionEventArgs e)
        {
            // The interop call fills a caller-supplied array, so a single-element array receives
            // the one result.
            var exceptionInfo = new EXCEPTION_INFO[1];
            e.DebugExceptionEvent.GetException(exceptionInfo);
            return exceptionInfo[0];
        }

        private void OnDebugExceptionIntercepted(object sender, ExceptionInterceptedEventArgs e)
        {
            ulong interceptionCookie;
            // A failing HRESULT becomes an exception before any comparison.
            Marshal.ThrowExceptionForHR(e.DebugInterceptExceptionComplete.GetInterceptCookie(out interceptionCookie));
            // An interception carrying the cached cookie leaves the captured exception in place.
            if (interceptionCookie != _cachedInterceptionCookie)
            {
                ClearCurrentException();
            }
        }

        private class ExceptionInfoExtractor
        {
            private readonly dynamic _vsDesignerDebuggerMonitorDynamic;

            public ExceptionInfoExtractor()
            {
                var vsDesignerDebuggerMonitorGuid = new Guid("AFF5D36A-CA5A-4ab5-90AF-AEF23C6E3FFB");
                // The service is fetched from the global provider and must exist with a type name
                // containing "DebuggerMonitor", which the asserts check.
                var vsDesignerDebuggerMonitor = ServiceProvider.GlobalProvider.GetService(vsDesignerDebuggerMonitorGuid);
                Guard.Assert(vsDesignerDebuggerMonitor != null);
                Guard.Assert(vsDesignerDebuggerMonitor.GetType().Name.Contains("DebuggerMonitor"));

                _vsDesignerDebuggerMonitorDynamic = vsDesignerDebuggerMonitor.AsDynamic();
            }

            public IDataValue ExtractExceptionValue(IDebugProcess2 pProcess, IDebugThread2 pThread, out ulong pqwCookie)
            {
                pqwCookie = 0L;
                // Members on the dynamic object bind at runtime, so a missing member fails only
                // when this line runs.
                var threadManager = _vsDesignerDebuggerMonitorDynamic.GetThreadSignature(pProcess, pThread);
                var exceptionInfo = _vsDesignerDebuggerMonitorDynamic.exceptionInfoManager.GetException(threadManager, false);

                PropertyDescriptor exceptionSnapshotPropertyDescriptor = GetSnapshotProperty(exceptionInfo);

                if (exceptionSnapshotPropertyDescriptor == null)
                {
                    return null;
                }

                // Set only once a snapshot exists, so the cookie stays zero whenever null is
                // returned.
                pqwCookie = exceptionInfo.InterceptCookie;

                return new DebugValue(new ExceptionSnapshotProxy(exceptionSnapshotPropertyDescriptor, currExceptionExpression));
            }

            private static PropertyDescriptor GetSnapshotProperty(dynamic info)
            {
                if (info == null || info.Snapshot == null)
                {
                    return null;
                }

                // Only the first descriptor is used as the exception value; the collection is
                // assumed non-empty.
                return ((PropertyDescriptorCollection)info.Snapshot.PropertyDescriptorCollection)[0];
            }
        }

        /// <summary>
        /// Static and mutable, so its value is shared by every interceptor instance.
        /// </summary>
        public static bool IsExecutingShowAllInstancesStatement = false;
    }
}
