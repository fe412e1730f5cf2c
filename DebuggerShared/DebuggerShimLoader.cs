/*
 * Loads a helper assembly into the process being debugged by having the Visual Studio debugger
 * evaluate an Assembly.LoadFrom expression inside that process, and reports whether such a load is
 * possible. CanLoadShim is the gate to check first: it refuses dump sessions, immersive (Metro)
 * processes, Windows Phone and Silverlight engines, and any debugger mode other than break mode.
 * LoadShim builds the expression from the install directory, runs it with a timeout through the
 * DTE debugger, and turns a timed-out or failed evaluation into an exception.
 */
namespace DebuggerShared
{
    using System;
    using System.IO;
    using System.Text;
    using Extension_Methods;
    using Helpers;
    using Helpers.Exceptions;
    using SolvaVex.Infrastructure.Common;
    using SolvaVex.Infrastructure.Common.Interop;
    using SolvaVex.Infrastructure.Common.Services;
    using static Package.VisualizerShared;
    using ProfilingServerShared;
    using Roslyn;
    using Services;
    using Services.ErrorNotification;

    public static class DebuggerShimLoader
    {
        /// <summary>
        /// Template for the expression run in the debuggee: {0} is the install directory inside a
        /// verbatim string literal and {1} is the debuggerShimFormat expression, so the debuggee
        /// picks the file name itself: runtime major version 4 gives DebuggerShim.CLR4.dll, any
        /// other gives DebuggerShim.dll because String.Format renders null as empty.
        /// </summary>
        private const string loadFromFormat =
@"global::System.Reflection.Assembly.LoadFrom(global::System.IO.Path.Combine(@""{0}"", {1}));";

        // Either "DebuggerShim" or "DebuggerShim.CLR4"
        private const string debuggerShimFormat =
@"global::System.String.Format(""DebuggerShim{0}.dll"", global::System.Environment.Version.Major == 4 ? "".CLR4"" : null)";

        public static void LoadShim(string rootDirectory)
        {
            try
            {
                // Both variants must exist because which one gets loaded is only decided inside
                // the debuggee at evaluation time.
                if (!File.Exists(Path.Combine(rootDirectory, "DebuggerShim.dll"))
                    || !File.Exists(Path.Combine(rootDirectory, "DebuggerShim.CLR4.dll")))
                {
                    // FileNotFoundException is not a SolvaVexException, so it bypasses the logging
                    // catch below and reaches the caller unlogged.
                    throw new FileNotFoundException("Unable to find one of the required files. Please check your installation.");
                }

                var stringBuilder = new StringBuilder();

                var loadFromExpression = string.Format(loadFromFormat, rootDirectory, debuggerShimFormat);
                stringBuilder.Append(loadFromExpression);

                // The returned value is the loaded assembly on success, or an exception object or
                // invalid value on failure, which the next call examines.
                var result = VisualStudioServices.DteDebugger.EvaluateWithSideEffects(stringBuilder.ToString(), Consts.DEBUGGER_TIMEOUT_MILISEC);

                ThrowExceptionIfLoadFailed(result);
            }
            catch (SolvaVexException ex)
            {
                // Logged without UI and rethrown, so the caller still decides how to present the
                // failure.
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error during shim-load", ex);
                throw;
            }
        }

        private static void ThrowExceptionIfLoadFailed(IDataValue result)
        {
            var invalidDataValue = result as InvalidDataValue;
            // Timeout is checked first so callers get the distinct FuncEvalTimedOutException;
            // otherwise a timed-out invalid value would fall into the generic failure below.
            if (invalidDataValue != null && invalidDataValue.HasTimedOut)
            {
                throw new FuncEvalTimedOutException();
            }

            // A result typed as Exception or a subclass means LoadFrom threw in the debuggee; any
            // other invalid value also counts as failure, and the result's text goes into the
            // message.
            if (result.GetConcreteType().IsOrDerivesFrom(typeof(Exception))
                || invalidDataValue != null)
            {
                throw new SolvaVexException(string.Format("Unable to load the shim into the debuggee. The error was: {0}", result), null, SolvaVexException.ReportingSettingEnum.Normal);
            }
        }

        /// <summary>
        /// Why CanLoadShim refused; None is set only when every check passed.
        /// </summary>
        public enum CantLoadShimReason : int
        {
            None,
            DumpDebugging,
            WinPhoneAppNotSupported,
            MetroAppNotSupported,
            SilverlightNotSupport,
            NotInDebugMode
        }

        public static bool CanLoadShim()
        {
            CantLoadShimReason reason;
            // Overload that discards the reason.
            return CanLoadShim(out reason);
        }

        public static bool CanLoadShim(out CantLoadShimReason reason)
        {
            var debugger = VisualStudioServices.DteDebugger;

            var processId = debugger.CurrentProcess.ProcessID;
            // Process ID 0 is taken as dump debugging, where there is no live process to evaluate
            // in.
            if (processId == 0)
            {
                reason = CantLoadShimReason.DumpDebugging;
                return false;
            }

            if (IsMetroApp(processId))
            {
                reason = CantLoadShimReason.MetroAppNotSupported;
                return false;
            }
            
            var debuggedProcess = DebugController.FindDebuggedProcess(processId);
            if (debuggedProcess == null)
            {
                // A debugged process that cannot be found is an error, not a refusal reason.
                throw new InvalidOperationException("Unable to get the debugged process");
            }

            // WP8 - this evaluation method blows out 
            if (debuggedProcess.UsesDebugEngine(Consts.DebugEngineGuids.WindowsPhone7) || 
                debuggedProcess.UsesDebugEngine(Consts.DebugEngineGuids.WindowsPhone8))
            {
                reason = CantLoadShimReason.WinPhoneAppNotSupported;
                return false;
            }

            if (debuggedProcess.UsesDebugEngine(Consts.DebugEngineGuids.Silverlight))
            {
                reason = CantLoadShimReason.SilverlightNotSupport;
                return false;
            }

            // Checks run in order and the first failing one sets the reason, so NotInDebugMode is
            // reported only after all engine checks pass.
            if (debugger.CurrentMode != EnvDTE.dbgDebugMode.dbgBreakMode)
            {
                reason = CantLoadShimReason.NotInDebugMode;
                return false;
            }

            reason = CantLoadShimReason.None;
            return true;
        }

        private static bool IsMetroApp(int processId)
        {
            var processHandle = IntPtr.Zero;

            try
            {
                // Query-information access is enough for the immersive check; a zero handle skips
                // the check and falls through to false.
                processHandle = NativeMethods.OpenProcess(NativeMethods.ProcessAccessFlags.QueryInformation, false,
                    processId);

                if (processHandle != IntPtr.Zero)
                {
                    return NativeMethods.IsImmersiveProcess(processHandle);
                }
            }
            catch (Exception ex)
            {
                // Any failure is logged at debug level and the process is treated as not Metro, so
                // CanLoadShim goes on with its other checks.
                Logger.SolvaVex.Debug("Unable to determine if process is a Metro app. Exception:\n" + ex, ex);
            }
            finally
            {
                if (processHandle != IntPtr.Zero)
                {
                    // The handle is closed even when the immersive query throws.
                    NativeMethods.CloseHandle(processHandle);
                }
            }

            return false;
        }
    }
}
