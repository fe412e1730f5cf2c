/*
 * Reports how many consecutive frames at the top of the stopped thread run the same method,
 * raising RecursionDepthChanged each time the debugger breaks. On a break, Roslyn first checks
 * whether the debugged method contains a recursive call; if not, 0 is reported. Only then is a
 * stack walk queued at idle priority. The walk asks StackTraceAnalyzer for the ClrMD frames of the
 * break's process and thread. It counts the leading frames that share the top frame's metadata
 * token. A newer break cancels a walk that is still pending.
 */
using DebuggerShared.Helpers.Exceptions;
using DebuggerShared.Roslyn;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Services.EventArgs;
using DebuggerShared.Visualizer;
using Microsoft.Diagnostics.Runtime;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using SafeDebuggerShared.Visualizer.Controller;
using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows.Threading;
using DebuggerShared.Extension_Methods;
using SolvaVex.Infrastructure.Common.Services;

namespace DebuggerShared.Services
{
    [Export, PartCreationPolicy(CreationPolicy.Shared)]
    public class RecursionDepthAnalyzer : IStartable
    {
        private readonly DebugController _debugController;
        private readonly StackTraceAnalyzer _stackTraceAnalyzer;
        private DispatcherOperation _recursionDepthCalculation;

        /// <summary>
        /// The break-mode subscription is made here, not in Start, so reporting begins as soon as
        /// MEF builds the part. Any failure is logged without UI, and construction still completes.
        /// </summary>
        [ImportingConstructor]
        public RecursionDepthAnalyzer(DebugController debugController, StackTraceAnalyzer stackTraceAnalyzer)
        {
            try
            {
                _debugController = debugController;
                _stackTraceAnalyzer = stackTraceAnalyzer;
                VisualStudioEvents.DebuggerEnterBreakMode += OnEnterBreakMode;
            }
            catch (Exception ex)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", ex);
            }
        }

        public void Start()
        {
        }

        public bool CanWaitForIdle => false;

        /// <summary>
        /// Starting with an empty delegate lets the event be raised with no subscribers and without
        /// a null check.
        /// </summary>
        public event EventHandler<RecursionDepthChangedEventArgs> RecursionDepthChanged = delegate { };

        private void OnEnterBreakMode(object sender, DebuggerEnterBreakModeArgs e)
        {
            var breakStateData = _debugController.BreakStateData;
            var parseData = _debugController.GetUpdatedParseData();
            // A walk queued for an earlier break that has not run yet is cancelled, so it cannot
            // report a stale depth after this newer break.
            _recursionDepthCalculation?.Abort();
            // With no break data or semantic model, no analysis is possible, so listeners are
            // reset to depth 0.
            if (breakStateData == null || parseData == null || parseData.SemanticModel == null)
            {
                RaiseRecursionDepthChanged(0);
                return;
            }

            var hasRecursiveInvocations = parseData.SemanticModel.GetRecursiveCallInvocations(parseData.DebuggedCodeContext as MethodDeclarationSyntax).Any();
            if (!hasRecursiveInvocations)
            {
                RaiseRecursionDepthChanged(0);
                return;
            }

            // The ids are copied now, so the queued work uses this break's process and thread even
            // if BreakStateData changes before it runs.
            var pid = breakStateData.ProcessID;
            var tid = breakStateData.Win32ThreadId;

            // ApplicationIdle priority defers the stack walk until the UI has nothing else to do.
            _recursionDepthCalculation =
                Dispatcher.CurrentDispatcher.InvokeAsync(() => RaiseRecursionDepthChanged(CalculateRecursionDepth(pid, tid)), DispatcherPriority.ApplicationIdle);
        }

        private int CalculateRecursionDepth(uint processId, ulong win32ThreadId)
        {
            // By the time the idle work runs the user may have resumed; the frames would then no
            // longer match the break, so 0 is reported.
            if (VisualStudioServices.DteDebugger.CurrentMode != EnvDTE.dbgDebugMode.dbgBreakMode)
                return 0;

            var stackFrames = _stackTraceAnalyzer.GetStackFrames((int) processId, (int) win32ThreadId);
            // A first frame with no managed method gives nothing to match against, so the depth is
            // 0.
            if (!stackFrames.Any() || stackFrames.First().Method == null)
                return 0;

            var currentMethodToken = stackFrames.First().Method.MetadataToken;

            // TakeWhile stops at the first frame with another method. For frames Fib, Fib, Fib,
            // Main the depth is 3, and a method that has not yet recursed gives 1.
            return stackFrames.TakeWhile(f => HasMetadataToken(f, currentMethodToken)).Count();
        }

        private void RaiseRecursionDepthChanged(int depth)
        {
            RecursionDepthChanged(this, new RecursionDepthChangedEventArgs(depth));
        }

        #region Raw stack analysis

        private bool HasMetadataToken(ClrStackFrame frame, uint metadataToken)
        {
            // Frames without a method never match, which ends the count.
            return frame.Method != null && frame.Method.MetadataToken == metadataToken;
        }

        #endregion
    }


    public class RecursionDepthChangedEventArgs
    {
        public RecursionDepthChangedEventArgs(int depth)
        {
            Depth = depth;
        }

        public int Depth { get; private set; }
    }
}
