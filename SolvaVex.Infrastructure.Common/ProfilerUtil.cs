/*
 * Prepares the environment for starting a program with this add-on's CLR profiler attached. The
 * static constructor checks once whether the process may create kernel objects in the Global\
 * namespace, and from that result and the current process id it fixes the message-queue and
 * shared-memory names that every launch passes on. CreateProfilerLaunchEnvironmentVariables fills
 * a dictionary with the CLR profiling switches, the profiler CLSID, a per-session log path and the
 * SP_ settings, and CreateEnvironmentVariablesString flattens such a dictionary into text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Diagnostics;
using SolvaVex.Infrastructure.Common.Extensions;
using SolvaVex.Infrastructure.Common.Interop;

namespace SolvaVex.Infrastructure.Common
{
    public static class ProfilerUtil
    {
        /// <summary>
        /// Constants for this profiler.
        /// DO NOT MODIFY, UNLESS ASKED OTHERWISE!!!
        /// </summary>
        public static readonly string MessageQueueName;     // Name of message queue for outbound communications with profiler
        public static readonly string SharedDataName;       // Name of shared memory block for outbound communications with profiler

        /// <summary>
        /// Resolves to the same Logs folder as Consts.LogFolder, since Consts.ProductName is also
        /// SolvaVex, but it is built separately, so renaming the folder means changing both.
        /// </summary>
        private static readonly string _tempFolder = Path.Combine(Path.GetTempPath(), "SolvaVex");
        private static readonly string _logFolder = Path.Combine(_tempFolder, "Logs\\");

        /// <summary>
        /// Same value as Consts.ProfilerGuid; this is the CLSID written to COR_PROFILER or
        /// CORECLR_PROFILER below.
        /// </summary>
        public static readonly Guid SolvaVexProfilerGuid = new Guid("c9326b03-e51d-43a3-9394-9b8eccdbad9b");

        public static readonly bool IsUsingGloballyAccessiblySharedMemory;

        static ProfilerUtil()
        {
            // The flag is computed first because both names take their prefix from it.
            IsUsingGloballyAccessiblySharedMemory = CanCreateGlobalObject();

            var globalPrefix = IsUsingGloballyAccessiblySharedMemory ? @"Global\" : string.Empty;

            var procId = Process.GetCurrentProcess().Id;
            MessageQueueName = globalPrefix + "ElviRioMessageQueuePID" + procId;
            SharedDataName = globalPrefix + "ElviRioSharedDataPID" + procId;
        }

        private static bool CanCreateGlobalObject()
        {
            try
            {
                // A fresh GUID in the name keeps the check from opening an existing mapping; one
                // page is requested and the handle is closed at once, so nothing outlives the
                // check.
                string GlobalMappingName = @"Global\" + Guid.NewGuid();
                uint MAPPINGSIZE = 4096; //  allocate one page

                // A file handle of -1 makes the mapping backed by the paging file; creating it
                // under Global\ needs the SeCreateGlobalPrivilege right, so a non-zero handle
                // shows that global names are usable.
                IntPtr MappingHandle = NativeMethods.CreateFileMapping(
                    new IntPtr(-1),
                    IntPtr.Zero,
                    0x04000004u, // PAGE_READWRITE | SEC_RESERVE
                    0,
                    MAPPINGSIZE,
                    GlobalMappingName);

                bool result = MappingHandle.ToInt32() != 0;
                if (result)
                {
                    NativeMethods.CloseHandle(MappingHandle);
                }

                return result;
            }
            catch
            {
                // SecurityException is thrown if the current user’s permissions are 
                // not sufficient for creating global objects.
                // http://msdn.microsoft.com/en-us/library/dd405506%28v=VS.100%29.aspx - Reported W10 "InvalidOperationException" exception on a new object.
                return false;
            }
        }

        public static string CreateEnvironmentVariablesString(Dictionary<string, string> environmentVariables)
        {
            // Each pair becomes Key=Value, the pairs are passed to ToDelimitedString with a
            // null-character delimiter, and one more null is appended; order follows dictionary
            // enumeration, and a null dictionary makes Select throw ArgumentNullException.
            return environmentVariables.Select(kvp => kvp.Key + "=" + kvp.Value).ToDelimitedString("\0") + "\0";
        }

        public static Dictionary<string, string> CreateProfilerLaunchEnvironmentVariables(
            Guid sessionGuid,
            string profilerSignaledEventName,
            string runnerSignaledEventName,
            bool syncOnStartup,
            bool profileSilverlightRuntime = false,
            bool profileChildProcesses = false)
        {
            var environmentVariables = new Dictionary<string, string>();

            // Indicate profiler is loaded to runtime
            environmentVariables[profileSilverlightRuntime ? "CORECLR_ENABLE_PROFILING" : "COR_ENABLE_PROFILING"] = "0x1";

            // Specify profiler's CLSID 
            environmentVariables[profileSilverlightRuntime ? "CORECLR_PROFILER" : "COR_PROFILER"] = SolvaVexProfilerGuid.ToString("B");

            // One log per host process and session: host 4321 gets a file named Profiler[VS_4321]_
            // followed by the session GUID in its default hyphenated form, inside the temp Logs
            // folder.
            var logPath = Path.Combine(_logFolder, string.Format("Profiler[VS_{0}]_{1}", Process.GetCurrentProcess().Id, sessionGuid));

            // Indicate logging file name
            environmentVariables["SP_LOG_PATH"] = logPath;

            // Indicate if profiler should wait for commands on startup rather than load normally
            environmentVariables["SP_SYNC_ON_STARTUP"] = syncOnStartup ? "1" : "0";

            // Indicate whether to profile child processes too
            environmentVariables["SP_PROFILE_CHILD_PROCESSES"] = profileChildProcesses ? "1" : "0";

            // Indicate whether to "Include non-user code" by default
            environmentVariables["SP_INCLUDE_SYSTEM"] = "0";

            // Indicate whether to trace method parameters or not
            environmentVariables["SP_TRACE_PARAMETER"] = "1";

            // Indicate whether to trace tracepoint events or not
            environmentVariables["SP_TRACE_EVENT"] = "0";

            // Pass the name of the OUTBOUND named event to listen on
            environmentVariables["SP_PROFILER_SIGNALED_EVENT_NAME"] = profilerSignaledEventName;

            // Pass the name of the INBOUND named event to signal on
            environmentVariables["SP_RUNNER_SIGNALED_EVENT_NAME"] = runnerSignaledEventName;

            // Pass name of message queue for outbound communications with profiler
            environmentVariables["SP_MESSAGE_QUEUE_NAME"] = MessageQueueName;

            // Pass name of shared memory block for outbound communications with profiler
            environmentVariables["SP_SHARED_DATA_NAME"] = SharedDataName;

            // Indicate whether to break in profiled process on launch
            environmentVariables["SP_BREAK_ON_STARTUP"] = "0";

            // Always 0, like SP_INCLUDE_SYSTEM and SP_BREAK_ON_STARTUP; only the sync,
            // child-process and event-name values and the CLR switch prefix vary with the
            // arguments.
            environmentVariables["SP_TRACE_FOREACH_DATA"] = "0";

            return environmentVariables;
        }
    }
}
