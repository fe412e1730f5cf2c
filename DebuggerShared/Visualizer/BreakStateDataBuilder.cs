/*
 * Builds a break-state snapshot (`DebuggerBreakStateData`) for the frame where the debugger is
 * stopped, or returns null and logs why it could not. `CreateIfPossible` reads the current DTE
 * frame and process, then runs `CanCreateBreakState`. Only if those checks pass does it fetch the
 * VS SDK frame and call `Create`. `Create` copies the process ID, both frame objects, the thread
 * ID and a timestamp into the snapshot, and adds stack pointers only when the debug controller
 * allows it. `GetCodeFileName` settles the source path, asking the debugger's internal adapter for
 * a file when the DTE path does not exist on disk.
 */
using System;
using System.IO;
using System.Linq;
using EnvDTE90a;
using DebuggerShared;
using DebuggerShared.Helpers;
using System.ComponentModel.Composition;
using SolvaVex.Infrastructure.Common.Services;
using DebuggerShared.Package;
using DebuggerShared.Services;
using DebuggerShared.Services.Debugger;
using DebuggerShared.Extension_Methods;
using SolvaVex.Infrastructure.Common.Extensions;
using SafeDebuggerShared.Visualizer.Controller;
using Dbg = Microsoft.VisualStudio.Debugger.Interop;
using IServiceProvider = System.IServiceProvider;
using SafeDebuggerShared.Helpers.License;



namespace DebuggerShared.Visualizer
{
    /// <summary>
    /// With the Shared creation policy, one instance serves every importer in the MEF container.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class BreakStateDataBuilder
    {
        private readonly ModuleLoadTracker _moduleLoadTracker;
        private readonly ICurrentStackFrameFinder _currentStackFrameFinder;

        /// <summary>
        /// Any exception during construction is logged without a UI notification and not rethrown,
        /// so MEF composition is not aborted.
        /// </summary>
        [ImportingConstructor]
        public BreakStateDataBuilder(ModuleLoadTracker moduleLoadTracker, ICurrentStackFrameFinder currentStackFrameFinder)
        {
            try
            {
                this._moduleLoadTracker = moduleLoadTracker;
                this._currentStackFrameFinder = currentStackFrameFinder;
            }
            catch (Exception e)
            {
                DebuggerShared.Services.ErrorNotification.ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", e);
            }
        }

        /// <summary>
        /// The DTE frame is used for the checks, and the VS SDK frame is only read once creation is
        /// allowed. Both come from the same finder, so they describe the same break. When a check
        /// fails, the caller gets null and the reason goes to the info log.
        /// </summary>
        public DebuggerBreakStateData CreateIfPossible()
        {
            Debugger4 debugger = VisualStudioServices.DteDebugger;
            var stackFrame = (StackFrame2)_currentStackFrameFinder.CurrentDteFrame;

            string reasonNotToCreate;
            if (this.CanCreateBreakState(stackFrame, debugger.CurrentProcess.ProcessID, out reasonNotToCreate))
            {
                var vsStackFrame =  _currentStackFrameFinder.CurrentVsSdkFrame;
                return Create(debugger, stackFrame, vsStackFrame);
            }
            else
            {
                Logger.SolvaVex.Info("DebuggerBreakStateData was not created because: " + reasonNotToCreate);
            }

            return null;
        }

        /// <summary>
        /// Checks run in a fixed order (expired license, null frame, unsupported remote process),
        /// and the first one that fails sets `reasonNotTo` and returns false. On success
        /// `reasonNotTo` is set to an empty string, so the out value is always assigned.
        /// </summary>
        private bool CanCreateBreakState(StackFrame2 envdteStackFrame, int processId, out string reasonNotTo)
        {
            if (LicenseAndTrialData.Instance.IsExpired)
            {
                reasonNotTo = "SolvaVex license has expired.";
                return false;
            }

            if (envdteStackFrame == null)
            {
                reasonNotTo = "current StackFrame is null";
                return false;
            }

            if (DebuggerShared.Visualizer.Controller.ModuleResolver.NotSupportedProcessResolver.IsUnsupportedRemoteDebuggingScenario(processId))
            {
                reasonNotTo = "process is a remote process.";
                return false;
            }

            reasonNotTo = string.Empty;
            return true;
        }

        /// <summary>
        /// Gives a readable placeholder for a null thread instead of throwing. Otherwise each frame
        /// becomes a `StackFrameDocumentInfo`, and the results are joined with newline separators.
        /// </summary>
        public static string PrintStacktraceInfo(Dbg.IDebugThread2 pThread)
        {
            if (pThread == null)
            {
                return "(Thread is null)";
            }

            return pThread.GetStackFrames(GetStackFramesFilterOptionEnum.None).Select(frame => new global::DebuggerShared.Services.StackFrameDocumentInfo(frame.DebugStackFrame)).ToDelimitedString("\n");
        }

        /// <summary>
        /// The `TraceStopWatch` in the using block times the whole population. The snapshot is
        /// returned from inside the block, so the timing covers every assignment.
        /// </summary>
        private DebuggerBreakStateData Create(Debugger4 debugger, StackFrame2 stackFrame, Dbg.IDebugStackFrame2 vsStackFrame)
        {
            Logger.SolvaVex.Info("DebuggerBreakStateData initialization started.");

            using (new TraceStopWatch("GetBreakStateData"))
            {
                var bsd = new DebuggerBreakStateData();
                bsd.ProcessID = (uint)debugger.CurrentProcess.ProcessID;
                bsd.StackFrame = stackFrame;
                bsd.VsStackFrame = vsStackFrame;
                bsd.CodeFileName = GetCodeFileName(stackFrame, vsStackFrame);

                // Both stack pointers stay at their default values unless `CanSimplifyAndForesee`
                // is true. The second pointer comes from the debugger's top-most frame, not from
                // the current frame.
                if (DebuggerShared.Package.VisualizerShared.DebugController.CanSimplifyAndForesee())
                {
                    bsd.StackPointer = vsStackFrame.GetStackPointer();
                    bsd.MostNestedStackPointer = VisualStudioServices.DebuggerInternal.TopMostStackFrame.GetStackPointer();
                }

                bsd.Win32ThreadId = (uint)stackFrame.Parent.ID;
                bsd.Timestamp = DateTime.Now;
                return bsd;
            }
        }

        /// <summary>
        /// Returns the DTE file name at once if that file exists. Otherwise it asks the VS frame
        /// for document and code contexts, and if either is missing it returns the original name
        /// unchanged. With both present, the adapter resolves a source file and language, and
        /// `GetSourceFileWithChecksum` writes the final path into `codeFileName`.
        /// </summary>
        private static string GetCodeFileName(StackFrame2 stackFrame, Dbg.IDebugStackFrame2 vsStackFrame)
        {
            string codeFileName = stackFrame.FileName;
            if (File.Exists(codeFileName))
            {
                return codeFileName;
            }

            IDebuggerInternalAdapter debuggerInternal = VisualStudioServices.DebuggerInternal;

            Dbg.IDebugDocumentContext2 documentContextObject;
            vsStackFrame.GetDocumentContext(out documentContextObject);
            Dbg.IDebugCodeContext2 codeContext;
            vsStackFrame.GetCodeContext(out codeContext);

            if (documentContextObject == null || codeContext == null)
            {
                return codeFileName;
            }
            string sourceFile;
            Guid language;
            Array source;
            debuggerInternal.GetSourceFileFromDocumentContext(documentContextObject, codeContext, out sourceFile, out language, out source);
            debuggerInternal.GetSourceFileWithChecksum(sourceFile, ref language, source, out codeFileName);
            return codeFileName;
        }
    }
}
